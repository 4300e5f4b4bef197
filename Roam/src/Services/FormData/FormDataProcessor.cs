using Roam.Data;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Roam.Services.FormData
{
    internal abstract class FormDataProcessor
    {
        // This value is used to limit the number of actions that are applied in one transaction.
        // If actions are delayed for > 5 minutes then matrix sync fails. This limit was set through testing.
        private const int RunActionsBatchSize = 2000;
        // Waiting between actions seems to allow for a more consistent duration.
        // It also allows us to control where we check for cancellation (matrix sync).
        private const int WaitBetweenActionBatchesInSeconds = 1;

        private readonly IRepository _repository;

        internal FormDataProcessor(IRepository repository)
            => _repository = repository;

        internal IRepository GetRepository()
            => _repository;

        /// <summary>
        /// Without batching, every action runs on the calling thread in one pass with no
        /// transaction and a single cancellation check before it starts.
        /// </summary>
        internal async Task RunActions(List<Action> actionsToRun, bool applyInBatches,
            string processDescription, CancellationToken cancellationToken,
            int batchSize = RunActionsBatchSize)
        {
            if (applyInBatches)
            {
                await RunActionsInTransactionBatches(actionsToRun, processDescription,
                        cancellationToken, batchSize);
            }
            else
            {
                cancellationToken.ThrowIfCancellationRequested();

                var stopwatch = Stopwatch.StartNew();
                Log.Debug($"Appyling {actionsToRun.Count} '{processDescription}' actions.");
                actionsToRun.ForEach(action => action.Invoke());
                stopwatch.Stop();

                Log.Debug($"Finished executing {actionsToRun.Count} " +
                    $"'{processDescription}' actions in {stopwatch.ElapsedMilliseconds} ms.");
            }
        }

        internal async Task RunActionsInTransactionBatches(List<Action> actionsToRun, string processDescription,
            CancellationToken cancellationToken, int batchSize)
        {
            var stopwatch = Stopwatch.StartNew();

            // With the default size, 4500 actions run as batches 1-2000, 2001-4000 and 4001-4500,
            // each in its own transaction.
            for (int batchStart = 0; batchStart < actionsToRun.Count; batchStart += batchSize)
            {
                // Cancellation is checked only between batches; a batch that has started always
                // runs to completion.
                cancellationToken.ThrowIfCancellationRequested();

                // Delay between batches to be sure lock is released. Allows for app shutdown in between.
                if (batchStart >= RunActionsBatchSize)
                    await ExecuteWait(WaitBetweenActionBatchesInSeconds);

                // The last batch may be short, for example 500 when 4500 actions are split by
                // 2000.
                var actionCount = Math.Min(batchSize, actionsToRun.Count - batchStart);
                Log.Debug($"Executing {batchStart + 1}-{batchStart + actionCount} " +
                    $"of {actionsToRun.Count} '{processDescription}' actions.");

                stopwatch.Restart();
                _repository.RunActionsInTransaction(actionsToRun.GetRange(batchStart, actionCount));
                stopwatch.Stop();

                Log.Debug($"Finished executing {batchStart + 1}-{batchStart + actionCount} " +
                        $"of {actionsToRun.Count} '{processDescription}' actions in {stopwatch.ElapsedMilliseconds} ms.");
            }
        }

        // Just a simple capsulation of delay to easy find code invoking a wait and to change the wait implementation if needed.
        internal async Task ExecuteWait(int waitTimeSeconds)
        {
            Log.Debug($"Waiting for {waitTimeSeconds.ToString()} seconds.");
            await Task.Delay(waitTimeSeconds * 1000);
        }
    }
}
