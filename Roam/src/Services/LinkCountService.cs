/*
 * Returns badge counts for my tasks, location-aware records and unread notifications from link
 * counts cached in the repository. GetLinkCount calls the server only when online and the cached
 * entry is missing or expired. After that call it reads the count back from the repository,
 * because the refresh function itself returns no count. Failures are logged instead of thrown, so
 * callers always get a number, which is 0 when nothing is cached.
 */
using System;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Data.Model;
using Roam.RestApi;
using Roam.View.Pages.LocationAware;
using Serilog;

namespace Roam.Services
{
    public class LinkCountService : ILinkCountService
    {
        private readonly string _languageId;
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamApiService;

        public LinkCountService(IRoamApiService roamApiService, IRepository repository)
        {
            _roamApiService = roamApiService;
            _repository = repository;
            // The language id is read once here and reused by every later request.
            _languageId = _repository.GetProfileValue("languageUid");
        }

        public async Task<int> GetMyTasksCount()
        {
            var connected = await App.ConnectivityOn();
            return await GetLinkCount(LinkCountType.MyTasks, connected, AppResources.ErrorLoadingOnlineTasks, 
                                        () => _roamApiService.GetMyTasks(_languageId));
        }

        private async Task<int> GetLinkCount(LinkCountType linkType, bool isOnline, string errorMessage, Func<Task> refreshRecordCountFunction)
        {
            var linkCount = _repository.GetLinkCount(linkType);
            // A missing cache entry counts as expired, so it is refreshed whenever the device is
            // online.
            var isExpired = linkCount?.IsExpired ?? true;

            if (isOnline && isExpired)
            {
                try
                {
                    await refreshRecordCountFunction.Invoke();
                }
                catch (Exception e)
                {
                    Log.Error(e, errorMessage);
                }

                // The entry is read again even after a failed refresh, so an older cached value
                // can still be returned.
                linkCount = _repository.GetLinkCount(linkType);
            }

            // Without a cached entry the count is 0.
            return linkCount?.Count ?? 0;
        }

        public async Task<int> GetLocationAwareCount()
        {
            var connected = await App.ConnectivityOn();
            var currentLocation = await LocationAwarePageModel.TryGetCurrentLocation();
            // Both connectivity and a location are needed to refresh. Otherwise the lambda below,
            // which dereferences currentLocation, is never invoked.
            var isOnline = connected && currentLocation != null;
            return await GetLinkCount(LinkCountType.LocationAware, isOnline, AppResources.ErrorLoadingLocationAwareRecords,
                                        () => _roamApiService.GetLocationAwareRecords(_languageId, currentLocation.Latitude, currentLocation.Longitude));
        }

        public async Task<int> GetUnreadNotificationCount()
        {
            var connected = await App.ConnectivityOn();
            // The fetched notifications are not used here; only the cached count read afterwards
            // is returned.
            return await GetLinkCount(LinkCountType.UnreadNotifications, connected, AppResources.NotificationsDownloadError, () => _roamApiService.GetNotifications(0, 1));
        }
    }
}
