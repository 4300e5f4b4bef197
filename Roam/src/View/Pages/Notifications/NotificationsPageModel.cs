/*
 * Drives the Notifications page. It checks connectivity, then pages notifications from the API 20
 * at a time through an infinite-scroll collection. Before display, each notification's FormName is
 * filled in from the local repository. Four flags (checking connectivity, online, loading,
 * refreshing) feed the derived ShowLoading, ShowOffline and DisplayNoNotificationsMessage
 * properties. Each setter that changes a flag also raises change events for those derived values.
 * LoadNotifications returns at once while a load or connectivity check is already running.
 * Commands complete the debounce TaskCompletionSource they are handed.
 */
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Extended;
using Serilog;
using Roam.Data;
using Roam.Utils;
using Roam.Services;

namespace Roam.View.Pages.Notifications
{
    public class NotificationsPageModel : BaseToolbarModel
    {
        /// <summary>
        /// The number of notifications requested per call; the offset is the count already loaded.
        /// </summary>
        private const int PageSize = 20;

        private readonly IRoamApiService _roamApiService;
        private readonly IRepository _repository;
        private readonly INotificationNavigationService _notificationNavigationService;
        private readonly ILinkCountService _linkCountService;
        /// <summary>
        /// The server-reported total; while it is null, OnCanLoadMore treats it as 0 and allows no
        /// further pages.
        /// </summary>
        private int? _totalNotifications;
        private bool _isCheckingConnectivity;
        private bool _isOnline;
        private bool _isLoading;
        private bool _isRefreshing;

        /// <summary>
        /// Changing this flag alters the three derived properties, so each one is raised along with
        /// it.
        /// </summary>
        public bool IsCheckingConnectivity
        {
            get => _isCheckingConnectivity;
            private set
            {
                if (_isCheckingConnectivity == value)
                {
                    return;
                }

                _isCheckingConnectivity = value;
                OnPropertyChanged(nameof(ShowLoading));
                OnPropertyChanged(nameof(ShowOffline));
                OnPropertyChanged(nameof(DisplayNoNotificationsMessage));
                OnPropertyChanged(nameof(IsCheckingConnectivity));
            }
        }

        public bool IsOnline
        {
            get => _isOnline;
            private set
            {
                if (_isOnline == value)
                {
                    return;
                }

                _isOnline = value;
                OnPropertyChanged(nameof(ShowLoading));
                OnPropertyChanged(nameof(ShowOffline));
                OnPropertyChanged(nameof(DisplayNoNotificationsMessage));
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                OnPropertyChanged(nameof(ShowLoading));
                OnPropertyChanged(nameof(ShowOffline));
                OnPropertyChanged(nameof(DisplayNoNotificationsMessage));
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool ShowLoading
        {
            // A connectivity check shows the spinner only while the page still counts as online,
            // so an offline page stays on its offline message during a recheck.
            get => IsLoading || (IsOnline && IsCheckingConnectivity);
        }

        public bool ShowOffline
        {
            get => !ShowLoading && !IsOnline;
        }

        public InfiniteScrollCollection<NotificationDto> Notifications { get; }

        public ICommand ShowNotificationDetailsCommand { get; }

        public ICommand RefreshCommand { get; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool DisplayNoNotificationsMessage
        {
            // Recomputed after each page load through OnAfterLoadMore, and whenever a flag setter
            // changes a flag.
            get => !Notifications.Any() && !ShowLoading;
        }

        public NotificationsPageModel(IRoamApiService roamApiService, IRepository repository,
            INotificationNavigationService notificationNavigationService, ILinkCountService linkCountService) : base(linkCountService)
        {
            _roamApiService = roamApiService;
            _repository = repository;
            _notificationNavigationService = notificationNavigationService;
            _linkCountService = linkCountService;

            // Starting online means the first connectivity check shows the spinner instead of the
            // offline message.
            IsOnline = true;

            Title = AppResources.Notifications;
            // Each load asks for the current count as its offset. For example, after 20 items the
            // next request is offset 20, size 20. More pages load while count < total.
            Notifications = new InfiniteScrollCollection<NotificationDto>
            {
                OnLoadMore = async () => await GetNotifications(Notifications.Count),
                OnCanLoadMore = () => Notifications.Count < (_totalNotifications ?? 0),
                OnAfterLoadMore = () => OnPropertyChanged(nameof(DisplayNoNotificationsMessage))
            };
            // Debounced commands are given a TaskCompletionSource, and each handler must set its
            // result when done.
            ShowNotificationDetailsCommand = new DebouncedCommand(ShowNotificationDetails);
            RefreshCommand = new DebouncedCommand(RefreshNotifications);
        }

        private async void RefreshNotifications(TaskCompletionSource<bool> tcs)
        {
            IsRefreshing = true;
            await LoadNotifications();
            IsRefreshing = false;
            // Completes the debounce only after the load has finished, including when the load
            // returned early from its guard.
            tcs.SetResult(true);
        }

        private async void ShowNotificationDetails(object obj, TaskCompletionSource<bool> tcs)
        {
            if (obj is NotificationDto notification)
            {
                await _notificationNavigationService.NavigateToDetails(notification);
            }
            tcs.SetResult(true);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadNotifications();
        }

        private async Task LoadNotifications()
        {
            // Prevents overlapping loads from refresh and OnAppearing.
            if (IsCheckingConnectivity || IsLoading)
            {
                return;
            }

            IsCheckingConnectivity = true;
            IsOnline = await App.ConnectivityOn();
            IsCheckingConnectivity = false;
            try
            {
                IsLoading = true;
                if (IsOnline)
                {
                    // Clearing resets the offset to 0, so the first page is fetched again.
                    Notifications.Clear();
                    await Notifications.LoadMoreAsync();
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; the flags are still reset in finally.
                Log.Error(e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Returns an empty page unless the API response was read. The total is updated from every
        /// response.
        /// </summary>
        private async Task<IEnumerable<NotificationDto>> GetNotifications(int offset)
        {
            var results = Enumerable.Empty<NotificationDto>();
            await ExceptionHandler.Run(async () =>
            {
                var notificationResultsDto = await _roamApiService.GetNotifications(offset, PageSize);
                _totalNotifications = notificationResultsDto.TotalNotifications;
                results = notificationResultsDto.Notifications;
                SetFormNames(results);
            });
            return results;
        }

        private void SetFormNames(IEnumerable<NotificationDto> results)
        {
            // The cache is local to this call, so each distinct FormId is looked up once per page.
            // An unknown form gives a null name.
            var formNames = new Dictionary<string, string>();
            foreach (var notification in results)
            {
                if (notification.FormId.IsNullOrWhiteSpace()) continue;

                notification.FormName = formNames.GetValueOrAdd(notification.FormId,
                    formId => _repository.GetForm(formId, true)?.Name);
            }
        }

        /// <summary>
        /// Notifications without a form name open their details, and the rest open the linked
        /// record.
        /// </summary>
        private async void NotificationSelected(NotificationDto notification)
        {
            if (notification == null)
            {
                return;
            }

            if (notification.FormName.IsNullOrWhiteSpace())
            {
                await _notificationNavigationService.NavigateToDetails(notification);
            }
            else
            {
                await _notificationNavigationService.NavigateToRecord(notification);
            }
        }

        public NotificationDto SelectedNotification
        {
            // Always reads back as null, so a bound list sees no selection after each pick and the
            // same item can be chosen again.
            get => null;
            set
            {
                NotificationSelected(value);
                OnPropertyChanged(nameof(SelectedNotification));
            }
        }
    }
}
