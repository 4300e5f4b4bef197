/*
 * Routes a tapped notification, or one chosen from a list, to the right screen.
 * HandleNotificationTap reads the tap's extra data. An offline validation error leads to the My
 * Tasks tab. A push notification leads to the linked form record when the form is known locally,
 * and otherwise to the notification details and list pages. Navigation only happens when no modal
 * page is open; otherwise an info alert is shown. Paths that open a notification also ask the
 * server to mark it read, without waiting for the reply.
 */
using System;
using System.Threading.Tasks;
using Roam.Data.Model;
using Roam.Data;
using Roam.Notifications;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Utils;
using Roam.View.Navigation;
using Roam.View.Pages;
using Roam.View.Pages.Notifications;
using Serilog;

namespace Roam.Services
{
    public class NotificationNavigationService : INotificationNavigationService
    {
        private readonly INavigationService _navigationService;
        private readonly ITransientRecordService _transientRecordService;
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamApiService;
        
        public NotificationNavigationService(INavigationService navigationService, 
            ITransientRecordService transientRecordService,
            IRepository repository,
            IRoamApiService roamApiService)
        {
            _navigationService = navigationService;
            _transientRecordService = transientRecordService;
            _repository = repository;
            _roamApiService = roamApiService;
        }

        public async Task HandleNotificationTap(ExtraNotificationData notificationData)
        {
            // A null payload carries nothing to act on, so the tap is ignored.
            if(notificationData == null)
                return;

            // Read once here and passed down as the canNavigate flag. When a modal is already
            // open, both handlers show an alert instead of pushing another page.
            var isModalStackEmpty = _navigationService.IsModalStackEmpty();

            // The validation flag is checked first, so a payload with both flags set goes to My
            // Tasks and is not handled as a push notification.
            if (notificationData.IsOfflineValidationError)
            {
                await HandleValidationNotification(isModalStackEmpty);
                return;
            }

            // Payloads with neither flag set are ignored.
            if (notificationData.IsPushNotification)
                await HandleSystemNotification(notificationData, isModalStackEmpty);
        }

        public async Task NavigateToRecord(NotificationDto notification)
        {
            await NavigateToRecord(notification.FormId, notification.RecordId);
            // The DTO is flagged read locally at once. The server call runs without being awaited
            // and a failure there is only logged, so the local flag and the server can differ.
            if (!notification.IsRead)
            {
                MarkNotificationAsRead(notification.NotificationId);
                notification.IsRead = true;
            }
        }

        public async Task NavigateToDetails(NotificationDto notification)
        {
            // The details page is built from the DTO already in hand. The read mark is sent only
            // after the push completes.
            await _navigationService.PushModalAsync<NotificationDetailsPageModel>(
                m => m.Initialise(notification), null, false);
            
            if (!notification.IsRead)
            {
                MarkNotificationAsRead(notification.NotificationId);
                notification.IsRead = true;
            }
        }

        private async Task HandleSystemNotification(ExtraNotificationData notificationData, bool canNavigate)
        {
            if (!canNavigate)
            {
                await _navigationService.DisplayAlert(AppResources.Info, AppResources.NotificationNavigationMessage, AppResources.OK);
                return;
            }

            // Sent before the form check, so the notification is marked read whichever page opens.
            // A blank id is skipped inside MarkNotificationAsRead.
            MarkNotificationAsRead(notificationData.NotificationId);

            // Falls back to the notification screens when there is no form id or the repository
            // returns no form for it.
            if (!notificationData.FormId.HasValue() || _repository.GetForm(notificationData.FormId, true) == null)
            {
                // Without a notification id only the list is pushed. With one, the details page is
                // pushed first and the list after it, so the list ends up on top.
                if (notificationData.NotificationId.HasValue())
                {
                    await _navigationService.PushModalAsync<NotificationDetailsPageModel>(
                        m => m.Initialise(notificationData.NotificationId), null, true);
                }
                   
                var notificationPage = new CustomNavigationPageWithLogo(new NotificationsPage(), true);
                await _navigationService.PushModalAsync(notificationPage, true);
                return;
            }

            // A form id is known here, but a missing record id still ends in the private
            // NavigateToRecord's early return with only a debug log.
            await NavigateToRecord(notificationData.FormId, notificationData.RecordId);
        }
        
        private async Task NavigateToRecord(string formId, string recordId)
        {
            // Both ids are needed to load a record. Without either, the user sees nothing and only
            // a debug line is written.
            if (!formId.HasValue() || !recordId.HasValue())
            {
                Log.Debug("Didn't receive both FormId and RecordId");
                return;
            }

            try
            {
                // Any failure loading the record or opening FormPage is caught below and shown as
                // a generic alert instead of reaching the tap handler.
                var transientRecord = _transientRecordService.GetRecord(formId, recordId);

                await _navigationService.PushModalAsync(
                    new FormPage(transientRecord.Form, transientRecord, false, null), false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                await _navigationService.DisplayAlert(
                    AppResources.Info,
                    AppResources.NotificationNavigationError,
                    AppResources.OK);
            }
        }

        private async Task HandleValidationNotification(bool canNavigate)
        {
            if (!canNavigate)
            {
                await _navigationService.DisplayAlert(AppResources.Info, AppResources.ValidationNavigationMessage, AppResources.OK);
                return;
            }

            // Only reached when no modal page is open.
            _navigationService.GoToMyTasksTab();
        }

        /// <summary>
        /// Marks notification with specified id as read
        /// </summary>
        /// <param name="notificationId">Notification id</param>
        private async void MarkNotificationAsRead(string notificationId)
        {
            // Blank ids are skipped, so no API call is made. Because this is async void, callers
            // cannot await it, and any API error is caught and logged at debug level only.
            if (notificationId.IsNullOrWhiteSpace())
                return;

            try
            {
                await _roamApiService.MarkNotificationAsRead(notificationId);
            }
            catch (Exception ex)
            {
                Log.Debug(ex, ex.Message);
            }
        }
    }
}
