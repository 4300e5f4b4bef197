/*
 * Extension queries on a sqlite-net connection that read profile values, record ancestry, form
 * fields and reference-data rows. Each query returns null or an empty result when nothing matches.
 * GetTopmostParentRecord walks up the ParentId chain recursively.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Roam.Data.Model;

namespace Roam.Data
{
    public static class RoamDBQueries
    {
        public static string GetProfileValue(this SQLiteConnection connection, string profileField)
        {
            return connection.Table<AlvovexProfileData>()
                .FirstOrDefault(x => x.Name == profileField)?.Value;
        }

        public static AlvovexRecord GetTopmostParentRecord(this SQLiteConnection connection, string recordId)
        {
            var parentRecord = connection.Table<AlvovexRecord>()
                .FirstOrDefault(x => x.Id == recordId);

            // A record id with no row makes parentRecord null, so null is returned.
            if (!string.IsNullOrWhiteSpace(parentRecord?.ParentId))
            {
                // Each call moves one level up until it reaches a record with a blank ParentId.
                // For example, a chain C to B to A returns A, and the recursion depth equals the
                // length of the chain.
                return GetTopmostParentRecord(connection, parentRecord.ParentId);
            }

            return parentRecord;
        }

        public static List<string> GetQrCodeTargetAttribs(this SQLiteConnection connection, string listId)
        {
            // Only the qrCodeTarget column is selected, so sqlite-net fills just that property of
            // each AlvovexFormField, and DISTINCT returns each target once.
            const string query = "select distinct qrCodeTarget from AlvovexFormField where qrCodeTarget is not null and Reference = ?";
            return connection.Query<AlvovexFormField>(query, listId)?.Select(r => r.QrCodeTarget).ToList() ?? new List<string>();
        }

        public static IEnumerable<string> GetRollupValues(this SQLiteConnection connection, string componentRecordId)
        {
            // This is a prefix match: the given record's HierarchyIdPath with % appended. It
            // returns the record itself and every row whose path starts with that path. An unknown
            // id makes the pattern NULL, which yields no rows.
            const string query = @"
                SELECT * FROM AlvovexRefDataRecord
                WHERE HierarchyIdPath Like (
                    SELECT HierarchyIdPath || '%'
                    FROM AlvovexRefDataRecord
                    WHERE UniqueId = ?)
            ";

            return connection.Query<AlvovexRefDataRecord>(query, componentRecordId).Select(r => r.UniqueId);
        }

        public static IEnumerable<AlvovexRefDataRecord> GetRefDataRecords(this SQLiteConnection connection, string recordId, string listId, IEnumerable<string> ids)
        {
            // Collects rows in the list whose UniqueId or BmsId is among ids, first from list-wide
            // reference data, then from the record's own copies.
            var transientListItems = connection.Table<AlvovexRefDataRecord>()
                .Where(r =>
                    r.ListId == listId &&
                    (ids.Contains(r.UniqueId) || ids.Contains(r.BmsId))).ToList();
            var recordListItems = connection.Table<AlvovexRecordRefData>()
                .Where(r =>
                    r.RecordId == recordId &&
                    r.ListId == listId &&
                    (ids.Contains(r.UniqueId) || ids.Contains(r.BmsId)))
                .Select(r => r.ToRefDataRecord())
                .ToList();

            // Union yields the list-wide rows first and drops any later row that the comparer
            // treats as equal, so a record copy matching a list-wide row is dropped.
            var items = transientListItems.Union(recordListItems, new AlvovexRefDataRecord.UniqueIdComparer());
            return items.ToArray();
        }

        public static AlvovexFormField GetFormField(this SQLiteConnection connection, string fieldIdentifier)
        {
            // A field matches on either identifier, and the first match is returned.
            return connection.Table<AlvovexFormField>()
                .FirstOrDefault(f => f.UniqueId == fieldIdentifier || f.ComponentFieldId == fieldIdentifier);
        }
    }
}
