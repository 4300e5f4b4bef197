/*
 * Runs the forms-and-data update either awaited or in the background, where failures go to the
 * given handler. Also reports whether updates are due or already running.
 */
using System;
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IFormDataService
    {
        Task RunUpdateFormsAndData(bool forceFullUpdate = false);
        Task RunUpdateFormsAndDataInBackground(Func<Exception, Task> exceptionHandler);
        bool UpdateIsRequired();
        bool IsDaysWithoutDataUpdateExpired();
        bool IsDaysWithoutFormUpdateExpired();
        bool IsBackgroundDeltaDataUpdateRunning();
        void CancelBackgroundDeltaDataUpdate(Func<Task> cancellationCallback);
    }
}
