/*
 * Holds one notification for the details page and exposes its Title and Body for binding.
 * Initialise takes either a notification object or an id; with an id it fetches the notification
 * from the API, raising IsBusy during the call, and on any exception it logs, shows an alert and
 * closes the modal. Once a notification is set, an open-record action button is added only when
 * the notification carries a form id, a form name and a record id. The back and open-record
 * commands receive a TaskCompletionSource that they complete when their navigation finishes.
 */
using System;
using System.Windows.Input;
using Roam.Infrastructure;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Services;
using Roam.Utils;
using Roam.View.Pages.Fields;
using Serilog;

namespace Roam.View.Pages.Notifications
{
    [Page(typeof(NotificationDetailsPage))]
    public class NotificationDetailsPageModel : BaseNavigationModel
    {
        private readonly INavigationService _navigationService;
        private readonly INotificationNavigationService _notificationNavigationService;
        private readonly IRoamApiService _roamApiService;

        private ICommand openRecordCommand;
        private NotificationDto notification;
        private bool isBusy;

        public ICommand OpenRecordCommand
        {
            get => openRecordCommand;
            set
            {
                if (Equals(openRecordCommand, value)) return;
                openRecordCommand = value;
                OnPropertyChanged(nameof(OpenRecordCommand));
            }
        }

        public NotificationDto Notification
        {
            get =>  notification;
            set
            {
                // Title and Body are computed from Notification, so their change events are raised
                // here as well; otherwise bound labels would keep showing the old text.
                if (Equals(Notification, value)) return;
                notification = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Body));
                OnPropertyChanged(nameof(Notification));
            }
        }

        public string Title => Notification?.Title;
        public string Body => Notification?.Body;
        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                if (isBusy == value) return;
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public NotificationDetailsPageModel(INavigationService navigationService, 
            INotificationNavigationService notificationNavigationService, 
            IRoamApiService roamApiService)
        {
            _navigationService = navigationService;
            _notificationNavigationService = notificationNavigationService;
            _roamApiService = roamApiService;
            BackButton = new ActionButton
            {
                Icon = "\uE900",
                Command = new DebouncedCommand(async tcs =>
                {
                    await _navigationService.PopModalAsync();
                    tcs.SetResult(true);
                })
            };
            PageTitle = AppResources.NotificationDetails;

            OpenRecordCommand = new DebouncedCommand(OpenRecord);
        }

        /// <summary>
        /// Completes tcs after the navigation has been awaited, so the DebouncedCommand learns when
        /// the work is finished; tcs is also completed when there is no notification.
        /// </summary>
        private async void OpenRecord(System.Threading.Tasks.TaskCompletionSource<bool> tcs)
        {
            if(Notification != null)            
                await _notificationNavigationService.NavigateToRecord(Notification);
            tcs.SetResult(true);
        }

        public void Initialise(NotificationDto notification)
        {
            Notification = notification;
            SetupActionButtons();
        }

        /// <summary>
        /// async void, so callers cannot await the load; the page learns of progress only through
        /// IsBusy and the Notification change events.
        /// </summary>
        public async void Initialise(string notificationId)
        {
            try
            {
                IsBusy = true;
                var notification = await _roamApiService.GetNotification(notificationId);
                IsBusy = false;

                // This call sits inside the try, so an exception while setting up the action
                // buttons also ends in the alert and the closed modal.
                Initialise(notification);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                await _navigationService.DisplayAlert(AppResources.Info, AppResources.NotificationLoadError, AppResources.OK);
                await _navigationService.PopModalAsync(false);
            }

        }


        /// <summary>
        /// The record link needs FormId, FormName and RecordId to all have values; if any is
        /// missing, ActionButtons is left unchanged and no open-record button appears.
        /// </summary>
        private void SetupActionButtons()
        {
            if (Notification.FormId.HasValue() && Notification.FormName.HasValue() &&
                Notification.RecordId.HasValue())
            {
                ActionButtons = new[]
             {
                    new ActionButton
                    {
                        Icon = "\uE928",
                        Command = OpenRecordCommand,
                        IconSize = 27
                    }
                };
            }
        }
    }
}
