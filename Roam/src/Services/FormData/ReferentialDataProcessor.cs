/*
 * Writes downloaded referential component data into the local repository. ProcessComponents first
 * clears old data, either every referential table or only the lists of non-delta components, then
 * handles each component in turn. For each component it applies deletions, filter hashes, the type
 * row, the per-row records with their QR targets, filters and relationships, and finally hierarchy
 * paths. Many writes are built by the repository as deferred actions and run through the inherited
 * RunActions, with the background flag passed on as its batching switch. Cancellation is checked
 * between steps, so a cancelled sync can stop after some components are already written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Data.Model;
using Roam.RestApi.DataTransferObjects;
using Roam.Utils;
using Serilog;

namespace Roam.Services.FormData
{
    internal class ReferentialDataProcessor : FormDataProcessor
    {
        /// <summary>
        /// Pause inserted after each component, only when running in the background, and passed to
        /// the inherited ExecuteWait.
        /// </summary>
        private const int WaitBetweenComponentsInSeconds = 1;
        
        internal ReferentialDataProcessor(IRepository repository)
            : base(repository)
        {
        }

        /// <summary>
        /// Old data is cleared before any component is processed, which is why non-delta rows can
        /// later use plain inserts. refDataDtos is enumerated once for the delete step and again
        /// for the loop, and runningInBackground becomes the applyInBatches argument of every later
        /// step.
        /// </summary>
        internal async Task ProcessComponents(IEnumerable<ComponentDataDto> refDataDtos, bool truncateReferentialData, bool runningInBackground, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // With truncation every referential table is wiped, delta components included; without
            // it only the lists of non-delta components are cleared, and delta components remove
            // just the ids they carry inside ProcessComponentData.
            if (truncateReferentialData)
            {
                DeleteAllReferentialData();
            }
            else
            {
                DeleteReferentialDataForComponentData(refDataDtos, cancellationToken);
            }
            
            foreach (var c in refDataDtos)
            {
                await ProcessComponentData(c, runningInBackground, cancellationToken);
                
                // The wait follows every component, the last one included, so three components in
                // the background lead to three waits.
                if (runningInBackground)
                {
                    await ExecuteWait(WaitBetweenComponentsInSeconds);
                }
            }

        }

        private void DeleteAllReferentialData()
        {
            Log.Debug("Start Processing truncate referential data tables.");
            // The stopwatch covers only the repository call and feeds the log line.
            var sw = Stopwatch.StartNew();

            GetRepository().DeleteExistingReferentialData();

            sw.Stop();
            Log.Debug("Finished Processing truncate referential data tables." +
                      $" This took {sw.ElapsedMilliseconds} milliseconds.");

        }
        
        private void DeleteReferentialDataForComponentData(IEnumerable<ComponentDataDto> refDataDtos, CancellationToken cancellationToken)
        {
            // Maps each non-delta component's list id to the references cleared with it: its
            // normalized references, plus the many-to-many ones when IsManyToMany is set.
            // ToDictionary throws ArgumentException if two non-delta components share a
            // ListViewBpdId.
            var listViewBpdIdToRelationshipsDictionary = refDataDtos.Where(dto => !dto.IsDelta)
                .ToDictionary(dto => dto.ListViewBpdId, dto =>
                {
                    var normalizedReferences = dto.NormalizedReferences;
                    var normalizedManyToManyReferences = dto.NormalizedManyToManyReferences;
                    if (!dto.IsManyToMany)
                    {
                        return normalizedReferences;
                    }

                    return normalizedReferences.Concat(normalizedManyToManyReferences);
                });

            if (listViewBpdIdToRelationshipsDictionary != null && listViewBpdIdToRelationshipsDictionary.Any())
            {
                // Used only for logging: list ids A and B become 'A','B'.
                var listViewBpdQueryValue = string.Join(",", listViewBpdIdToRelationshipsDictionary.Keys.Select(i => $"'{i}'"));
                
                Log.Debug($"Start Processing delete Component Data for '{listViewBpdQueryValue}'");
                var sw = Stopwatch.StartNew();

                // Checked once before the single batched delete, which clears every listed list in
                // one repository call.
                cancellationToken.ThrowIfCancellationRequested();
                GetRepository().DeleteBatchedReferentialDataForList(listViewBpdIdToRelationshipsDictionary);

                sw.Stop();
                Log.Debug($"Finished Processing batch delete Component Data for '{listViewBpdQueryValue}'." +
                          $" This took {sw.ElapsedMilliseconds} milliseconds.");
            }
        }

        /// <summary>
        /// Order matters: ids named in Deleted go first, filter hashes are refreshed even when no
        /// rows came, and hierarchy paths are recomputed last because they are built from what the
        /// list holds after the other writes.
        /// </summary>
        private async Task ProcessComponentData(ComponentDataDto refDataDto, bool applyInBatches, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Rows may be null; the count is then 0 and is used only for logging.
            var numberOfRecords = refDataDto.Rows?.Count ?? 0;
            Log.Debug($"Start Processing {numberOfRecords} rows of Component Data for " +
                      "'" + refDataDto.ComponentId + "'");

            var stopwatch = Stopwatch.StartNew();

            var normalizedReferences = refDataDto.NormalizedReferences;
            var normalizedManyToManyReferences = refDataDto.NormalizedManyToManyReferences;
            // Same reference set as in DeleteReferentialDataForComponentData, so per-record
            // deletes cover the same references as whole-list deletes.
            var references = refDataDto.IsManyToMany
                ? normalizedReferences.Concat(normalizedManyToManyReferences)
                : normalizedReferences;

            // Ids in Deleted are passed with deleteRecord set to true; the delta clean-up below
            // passes false for the ids being downloaded again.
            if (!refDataDto.Deleted.IsNullOrEmpty())
            {
                await DeleteReferentialDataForRecordList(refDataDto.ListViewBpdId,
                    refDataDto.ComponentId,
                    refDataDto.Deleted,
                    references,
                    true,
                    applyInBatches,
                    cancellationToken);
            }
            
            await UpdateFilters(refDataDto,
                applyInBatches,
                cancellationToken);
            
            // With no rows there is nothing to insert; hierarchy paths need recomputing only if
            // deletions changed the list, otherwise the method returns after the filter update.
            if (refDataDto.Rows.IsNullOrEmpty())
            {
                if (!refDataDto.Deleted.IsNullOrEmpty())
                {
                    await SetHierarchyPaths(refDataDto, applyInBatches, cancellationToken);
                }
                stopwatch.Stop();
                Log.Debug("No referential data received for " + refDataDto.ListViewBpdId);
                Log.Debug("Finished Processing Component Data for " +
                          $"'{refDataDto.ComponentId}' " +
                          $"this took {stopwatch.ElapsedMilliseconds} milliseconds.");

                return;
            }

            var currentDownloadBmsIds = refDataDto
                .Rows
                .Select(r => r.Value.BmsId)
                .ToList();

            // Delta lists were not cleared up front, so existing data for each downloaded id is
            // removed here before the rows are written again; non-delta lists skip this because
            // ProcessComponents already cleared them.
            if (refDataDto.IsDelta)
            {
                await DeleteReferentialDataForRecordList(refDataDto.ListViewBpdId,
                    refDataDto.ComponentId,
                    currentDownloadBmsIds,
                    references,
                    false,
                    applyInBatches,
                    cancellationToken);
            }

            var alvovexRefDataType = AlvovexRefDataType.LoadFromDto(refDataDto, refDataDto.ListViewBpdId);

            cancellationToken.ThrowIfCancellationRequested();
            // The type row is written directly, not as a deferred action, before any row action
            // runs.
            GetRepository().InsertOrReplace(alvovexRefDataType);

            // Actions for all rows are built first and then run together under one label.
            var actions = GetRowUpdateActions(refDataDto, cancellationToken);
            await RunActions(actions, applyInBatches, "Record Update", cancellationToken);
            refDataDto.Rows = null; //allow garbage collection on rows 

            await SetHierarchyPaths(refDataDto, applyInBatches, cancellationToken);

            stopwatch.Stop();
            Log.Debug("Finished Processing Component Data for " +
                      $"'{refDataDto.ComponentId}' " +
                      $"this took {stopwatch.ElapsedMilliseconds} milliseconds.");
        }

        private async Task DeleteReferentialDataForRecordList(string listId, string componentId, IEnumerable<string> bmsIds, IEnumerable<string> relationships, bool deleteRecord, bool applyInBatches, CancellationToken cancellationToken)
        {
            Log.Debug($"Start Processing delete Component Data for '{componentId}'");
            var sw = Stopwatch.StartNew();
            // The stopwatch times only building the delete actions; running them happens
            // afterwards in RunActions.
            var actions = GetRepository().GetDeleteReferentialDataForRecordListActions(listId, bmsIds, relationships, deleteRecord);
            sw.Stop();
            Log.Debug($"Finished Processing delete Component Data for '{componentId}'." +
                      $" This took {sw.ElapsedMilliseconds} milliseconds.");
            await RunActions(actions, applyInBatches, "Delete List View Referential Data", cancellationToken, 1);
        }

        private async Task UpdateFilters(ComponentDataDto refDataDto, bool applyInBatches, CancellationToken cancellationToken)
        {
            // Runs for every component, even one with no rows.
            var filterHashes = AlvovexFilterHash.LoadFromDto(refDataDto);
            var actions = GetRepository().GetInsertOrReplaceAllActions(filterHashes);
            await RunActions(actions, applyInBatches, "Update Filter Hashes", cancellationToken);
        }

        private async Task SetHierarchyPaths(ComponentDataDto refDataDto, bool applyInBatches, CancellationToken cancellationToken)
        {
            // Non-hierarchical lists skip all hierarchy work, orphan promotion included.
            if (!GetRepository().IsHierarchicalListView(refDataDto.ListViewBpdId))
            {
                return;
            }

            Log.Debug($"Start Processing heirarchy set Component Data for '{refDataDto.ComponentId}'");
            var sw = Stopwatch.StartNew();

            cancellationToken.ThrowIfCancellationRequested();
            // Orphans are promoted before the list is read, so the path computation below sees the
            // promoted records.
            GetRepository().PromoteOrphanedHierarchicalReferentialData(refDataDto.ListViewBpdId);

            var data = GetRepository().GetReferentialDataForList(refDataDto.ListViewBpdId);
            
            cancellationToken.ThrowIfCancellationRequested();
            // Paths are computed in memory over the whole list, with the component name and the
            // repository's single-record lookup passed in; only the returned records become update
            // actions, which run after the timing ends.
            var updatedData = AlvovexRefDataRecord.SetHierarchyPaths(data, refDataDto.ComponentName, GetRepository().GetReferentialDataRecord);

            sw.Stop();
            Log.Debug($"Finished Processing heirarchy set Component Data for '{refDataDto.ComponentId}'. " +
                      $"This took {sw.ElapsedMilliseconds} milliseconds.");

            var actions = GetRepository().GetUpdateHierarchyPathActions(updatedData);
            await RunActions(actions, applyInBatches, "Update Hierarchy Paths", cancellationToken);
        }

        private List<Action> GetRowUpdateActions(ComponentDataDto refDataDto, CancellationToken cancellationToken)
        {
            var actions = new List<Action>();

            // Per-list lookups are done once, outside the row loop; the parent-child attribute is
            // the first value of ParentChild, or null when ParentChild is null or empty.
            var attributesInOrder = refDataDto.AttributesOrderAsArray;
            var parentChildAttribute = refDataDto.ParentChild?.Values.FirstOrDefault();
            var refAttributes = refDataDto.ReferencesAsArray;
            var refManyToManyAttributes = refDataDto.ManyToManyReferencesAsArray;
            var qrAttribsAsList = GetRepository().GetQRCodeTargetAttribs(refDataDto.ListViewBpdId);
            
            foreach (var kvp in refDataDto.Rows)
            {
                // Cancellation is checked per row, so a cancelled build throws before any of these
                // row actions has run.
                cancellationToken.ThrowIfCancellationRequested();

                var alvovexData = AlvovexRefDataRecord.LoadFromDto(kvp, refDataDto.ListViewBpdId, attributesInOrder, parentChildAttribute, refAttributes);

                // Delta rows may already exist, so they are inserted or updated; full lists were
                // cleared earlier, so a plain insert is used.
                if (refDataDto.IsDelta)
                {
                    actions.Add(GetRepository().GetInsertOrUpdateAction(alvovexData));
                }
                else
                {
                    actions.Add(GetRepository().GetInsertAction(alvovexData));
                }

                // Each row adds its actions in a fixed order: record, QR targets, filters,
                // relationships, then inverse many-to-many relationships, so the record action
                // comes before those of its related data.
                IEnumerable<AlvovexRefDataRecordQRTarget> qrCodeTargets = processQRCodeTargets(qrAttribsAsList, refDataDto, kvp);
                actions.AddRange(GetRepository().GetInsertOrReplaceAllActions(qrCodeTargets));

                var refDataRecordFilters = AlvovexRefDataRecordFilter.LoadFromDto(kvp).ToArray();
                actions.Add(GetRepository().GetInsertAllAction(refDataRecordFilters));

                var alvovexRelationships = AlvovexRelationship.LoadFromDto(refAttributes, kvp).ToArray();
                // Relationships are inserted with errors ignored, unlike the record and filter
                // inserts.
                actions.AddRange(GetRepository().GetInsertAllIgnoreErrorsActions(alvovexRelationships));

                if (refDataDto.IsManyToMany)
                {
                    var alvovexInverseRelationships = AlvovexRelationship.LoadFromDtoInverse(refManyToManyAttributes, kvp).ToArray();
                    actions.AddRange(GetRepository().GetInsertAllIgnoreErrorsActions(alvovexInverseRelationships));
                }
            }

            return actions;
        }

        private IEnumerable<AlvovexRefDataRecordQRTarget> processQRCodeTargets(List<string> qrAttribsAsList, ComponentDataDto refDataDto,
            KeyValuePair<string, Row> row)
        {
            // Keeps only non-empty attribute names present in this row, one target per name: with
            // names '', 'Code' and 'Tag' and a row holding only Code, one target is made from
            // Code's value. ToList materialises the result once.
            return qrAttribsAsList
                .Where(qrAttrib => !string.IsNullOrEmpty(qrAttrib) && row.Value.Attributes.ContainsKey(qrAttrib))
                .Select(qrAttrib => AlvovexRefDataRecordQRTarget.LoadFromDto(refDataDto.ListViewBpdId, row.Key, qrAttrib, row.Value.Attributes[qrAttrib]))
                .ToList();
        }
    }
}
