/*
 * Syncs template definitions and their files from downloaded DTOs into the repository, one
 * template model type at a time. Both methods sort each dictionary entry into upserts and removals
 * keyed by the entry key. They queue the repository's deferred actions with upserts ahead of
 * removals, then run them through the inherited RunActions, using the background flag as the
 * batching switch. LoadFromDto picks the model factory for the generic type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.RestApi.DataTransferObjects;
using Serilog;

namespace Roam.Services.FormData
{
    internal class TemplateProcessor : FormDataProcessor
    {
        internal TemplateProcessor(IRepository repository) : base(repository)
        {
        }

        internal async Task ProcessTemplates<T>(Dictionary<string, TemplateDto> data, bool runningInBackground, CancellationToken cancellationToken) where T : TemplateBasedDataModel
        {
            // The type name is used only in log lines and in the action label.
            var typeName = typeof(T).Name;
            cancellationToken.ThrowIfCancellationRequested();
           
            Log.Debug($"Start Processing {data.Count} rows of {typeName}");
            var stopwatch = Stopwatch.StartNew();

            var actions = new List<Action>();
            
            //Upsert
            var enabled = data.Where(d => !d.Value.IsDeleted && d.Value.IsEnabled)
                .Select(d => LoadFromDto<T>(d.Key, d.Value))
                .ToArray();

            // The upsert and removal filters are exact complements, so every entry lands in one
            // list only: an entry that is enabled and not deleted is replaced, and any other is
            // deleted by key. LoadFromDto runs during ToArray above, so an unsupported T throws
            // before any action is queued or run.
            actions.AddRange(GetRepository().GetInsertOrReplaceAllActions(enabled));
            
            //Remove
            var deletedKeys = data.Where(d => d.Value.IsDeleted || !d.Value.IsEnabled).Select(d => d.Key).ToArray();
            actions.AddRange(GetRepository().GetDeleteActions<T>(deletedKeys));

            await RunActions(actions, runningInBackground, $"Update {typeName}", cancellationToken);
            
            stopwatch.Stop();
            
            Log.Debug($"Finished Processing {typeName} " +
                      $"this took {stopwatch.ElapsedMilliseconds} milliseconds.");
        }
        
        internal async Task ProcessTemplateFiles<T>(Dictionary<string, TemplateDto> data, bool runningInBackground, CancellationToken cancellationToken) where T : TemplateBasedDataModel
        {
            var typeName = $"{typeof(T).Name} Files";
            cancellationToken.ThrowIfCancellationRequested();
           
            Log.Debug($"Start Processing {data.Count} rows of {typeName}");
            var stopwatch = Stopwatch.StartNew();

            var actions = new List<Action>();
            
            //Upsert
            var enabled = data.Where(d => d.Value.FileUpdates != null).SelectMany(d => d.Value.FileUpdates, Tuple.Create).Select(d => AlvovexTemplateFile.LoadFromDto(d.Item1.Key, d.Item2)).ToArray();
            // Each pair of entry and file update becomes one file record tagged with the entry
            // key, so an entry with three updates yields three records; entries with null
            // FileUpdates add none.
            actions.AddRange(GetRepository().GetInsertOrUpdateTemplateFilesAction(enabled));
            
            //Remove 
            var deletedActions = data.Where(d => d.Value.FileUids != null).Select(d => GetRepository().GetRemoveDeletedTemplateFilesAction(d.Key, d.Value.FileUids)).ToArray() ;
            // Together with the step below, every entry gets exactly one removal action: with a
            // FileUids list the repository is given the key and that list, and with null FileUids
            // only the key.
            actions.AddRange(deletedActions);
            
            //Remove All 
            var deletedActionsAll = data.Where(d => d.Value.FileUids == null).Select(d => GetRepository().GetRemoveDeletedTemplateFilesAction(d.Key)) .ToArray();
            actions.AddRange(deletedActionsAll);

            await RunActions(actions, runningInBackground, $"Update {typeName}", cancellationToken);
            
            stopwatch.Stop();
            
            Log.Debug($"Finished Processing {typeName} " +
                      $"this took {stopwatch.ElapsedMilliseconds} milliseconds.");
        }
        
        /// <summary>
        /// Only AlvovexQuestionnaireTemplate and AlvovexWalkthroughTemplate are handled, and any
        /// other T throws NotSupportedException. The cast through object is needed because a
        /// concrete type cannot be converted to the type parameter T directly.
        /// </summary>
        private T LoadFromDto<T>(string uniqueId, TemplateDto templateDto) where T : TemplateBasedDataModel
        {
            if (typeof(T) == typeof(AlvovexQuestionnaireTemplate))
            {
                return (T)(object)AlvovexQuestionnaireTemplate.LoadFromDto(uniqueId, templateDto);
            }

            if (typeof(T) == typeof(AlvovexWalkthroughTemplate))
            {
                return (T)(object)AlvovexWalkthroughTemplate.LoadFromDto(uniqueId, templateDto);
            }

            throw new NotSupportedException();
        }
    }
}
