/*
 * Deletes reference-data records and the rows that hang off them for one list and a set of BmsIds,
 * and rewrites the hierarchy columns of one record. These are extension methods on a SQLite
 * connection. In each delete the ids are written into the SQL as quoted literals, while the list
 * id is bound to the single "?" from args. The filter, relationship and QR target deletes reach
 * their rows by joining to AlvovexRefDataRecord. They therefore find rows only while those records
 * still exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using SQLite;
using Xamarin.Forms;

namespace Roam.Data.FormDataUpdates
{
    static class ReferentialDataDBQueries
    {
        /// <summary>
        /// args must hold the list id, which fills the statement's one placeholder.
        /// </summary>
        internal static void DeleteAlvovexRefDataRecordFiltersList(this SQLiteConnection _database, IEnumerable<string> bmsIds, params object[] args)
        {
            // Each id is quoted and its single quotes are doubled, so O'Neil and 42 become
            // 'O''Neil','42'. A null id becomes ''. An empty sequence gives "in ()", which SQLite
            // reads as matching nothing, so nothing is deleted.
            var bmsIdList = string.Join(",", bmsIds.Select(r => $"'{r?.Replace("'", "''")}'"));

            string deleteStatement = @"
                    delete from AlvovexRefDataRecordFilter
                    where AlvovexRefDataRecordFilter.Id in (
	                    select
		                    AlvovexRefDataRecordFilter.Id
	                    from
		                    AlvovexRefDataRecordFilter
		                    join AlvovexRefDataRecord on AlvovexRefDataRecord.UniqueId = AlvovexRefDataRecordFilter.AlvovexRefDataRecordUniqueId
	                    where AlvovexRefDataRecord.ListId = ?
                        and AlvovexRefDataRecord.BmsId in (" + bmsIdList + @") 
                    );";

            _database.Execute(deleteStatement, args);
        }

        /// <summary>
        /// Removes relationships in which a matching record is on either side, primary key or
        /// foreign key. Only the listed relationship ids are affected, so an empty relationships
        /// sequence deletes nothing.
        /// </summary>
        internal static void DeleteAlvovexRelationshipsList(this SQLiteConnection _database, IEnumerable<string> relationships, IEnumerable<string> bmsIds, params object[] args)
        {
            var relationshipIdList = string.Join(",", relationships.Select(r => $"'{r?.Replace("'", "''")}'"));
            var bmsIdList = string.Join(",", bmsIds.Select(r => $"'{r?.Replace("'", "''")}'"));

            string deleteStatement = @"
                    delete from AlvovexRelationship
                    where AlvovexRelationship.Id in (
	                    select
		                    AlvovexRelationship.Id
	                    from
		                    AlvovexRelationship
		                    join AlvovexRefDataRecord on AlvovexRefDataRecord.UniqueId = AlvovexRelationship.ForeignKeyValue 
			                    or AlvovexRefDataRecord.UniqueId = AlvovexRelationship.PrimaryKeyValue
	                    where AlvovexRefDataRecord.ListId = ?
                        and AlvovexRefDataRecord.BmsId in (" + bmsIdList + @") 
                        and AlvovexRelationship.RelationshipId in (" + relationshipIdList + @")
                    );";

            _database.Execute(deleteStatement, args);
        }

        /// <summary>
        /// Deletes QR target rows whose RecordId equals the UniqueId of a matching record.
        /// </summary>
        internal static void DeleteAlvovexRefDataRecordQRTargetList(this SQLiteConnection _database, IEnumerable<string> bmsIds, params object[] args)
        {
            var bmsIdList = string.Join(",", bmsIds.Select(r => $"'{r?.Replace("'", "''")}'"));

            string deleteStatement = @"
                    delete from AlvovexRefDataRecordQRTarget
                    where AlvovexRefDataRecordQRTarget.RecordId in (
	                    select
		                    AlvovexRefDataRecordQRTarget.RecordId
	                    from
		                    AlvovexRefDataRecordQRTarget
		                    join AlvovexRefDataRecord on AlvovexRefDataRecord.UniqueId = AlvovexRefDataRecordQRTarget.RecordId
	                    where AlvovexRefDataRecord.ListId = ?
                        and AlvovexRefDataRecord.BmsId in (" + bmsIdList + @") 
                    );";

            //Check for UWP. Issue identified if Parameter is specified. 
            if (Device.RuntimePlatform == Device.UWP)
            {
                // On UWP the ListId is put into the statement as a quoted literal instead of being bound.
                _database.Execute(deleteStatement.Replace("ListId = ?", $"ListId = '{args[0]?.ToString()?.Replace("'", "''")}'"));
                // Returning here stops the bound form below from running as well.
                return;
            }
            // On every other platform the list id is bound to the placeholder.
            _database.Execute(deleteStatement, args);
        }

        /// <summary>
        /// Removes the records themselves. After this runs, the joins in the other deletes can no
        /// longer reach the rows tied to these records, so those deletes must run first.
        /// </summary>
        internal static void DeleteAlvovexRefDataRecordsList(this SQLiteConnection _database, IEnumerable<string> bmsIds, params object[] args)
        {
            var bmsIdList = string.Join(",", bmsIds.Select(r => $"'{r?.Replace("'", "''")}'"));

            string deleteStatement = @"
                    delete from AlvovexRefDataRecord
                    where AlvovexRefDataRecord.ListId = ?
                    and AlvovexRefDataRecord.BmsId in (" + bmsIdList + @") 
                    ;";

            _database.Execute(deleteStatement, args);
        }

        /// <summary>
        /// Writes the record's three hierarchy columns, matched by Id, with every value bound. If
        /// no row has that Id, nothing changes.
        /// </summary>
        internal static void UpdateHierarchyPaths(this SQLiteConnection _database, AlvovexRefDataRecord refDataRecord)
        {
            _database.Execute($@"
                                update AlvovexRefDataRecord 
                                set HierarchyValue = ?, HierarchyIdPath = ?, HierarchyLevel = ?
                                where Id = ?",
                                refDataRecord.HierarchyValue, refDataRecord.HierarchyIdPath, refDataRecord.HierarchyLevel, refDataRecord.Id);
        }
    }
}
