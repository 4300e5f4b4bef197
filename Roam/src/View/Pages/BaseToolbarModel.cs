/*
 * Keeps a title and three badge counts for tab pages, each raising PropertyChanged only on a real
 * change. Every OnAppearing starts an unawaited refresh. It reads the tasks count and, only for
 * enabled features, the location-aware count and the unread notification count from the link count
 * service.
 */
using System;
using System.Threading.Tasks;
using Roam.Features;
using Roam.Services;
using Serilog;

namespace Roam.View.Pages
{
    /// <summary>
    /// Base of the tab page models: the header title and the badge counts of the tabs, which are
    /// read again each time the page appears.
    /// </summary>
    public abstract class BaseToolbarModel : BaseModel
    {
        /// <summary>
        /// The source of all three counts.
        /// </summary>
        private readonly ILinkCountService _linkCountService;
        private string _title;
        private int _myTasksCount;
        private int _locationAwareCount;
        private int _unreadNotificationCount;

        protected BaseToolbarModel(ILinkCountService linkCountService)
        {
            _linkCountService = linkCountService;
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Counts are set only inside this class, by UpdateLinkCounts; they start at zero.
        /// </summary>
        public int MyTasksCount
        {
            get => _myTasksCount;
            private set
            {
                if (_myTasksCount == value) return;
                _myTasksCount = value;
                OnPropertyChanged();
            }
        }

        public int LocationAwareCount
        {
            get => _locationAwareCount;
            private set
            {
                if (_locationAwareCount == value) return;
                _locationAwareCount = value;
                OnPropertyChanged();
            }
        }

        public int UnreadNotificationCount
        {
            get => _unreadNotificationCount;
            private set
            {
                if (_unreadNotificationCount == value) return;
                _unreadNotificationCount = value;
                OnPropertyChanged();
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited: OnAppearing returns before the counts arrive, and each property
            // notifies when its value lands.
            UpdateLinkCounts();
        }

        /// <summary>
        /// Called when the page's tab is selected.
        /// </summary>
        public virtual void OnTabSelected()
        {
        }

        /// <summary>
        /// The location-aware and notification counts are read only while their tabs are on.
        /// </summary>
        private async void UpdateLinkCounts()
        {
            // As an async void method this has no caller to pass errors to, so every failure must
            // stop here.
            try
            {
                MyTasksCount = await _linkCountService.GetMyTasksCount();
                // A disabled feature's count is not read and keeps its last value, which is zero
                // until first set.
                if (Feature.IsEnabled<LocationAwareFeature>())
                {
                    LocationAwareCount = await _linkCountService.GetLocationAwareCount();
                }
                if (Feature.IsEnabled<NotificationsPageFeature>())
                {
                    UnreadNotificationCount = await _linkCountService.GetUnreadNotificationCount();
                }
            }
            catch (Exception e)
            {
                // A failed read is logged; the counts after it in this run are skipped and keep
                // their previous values.
                Log.Error(e, "Error updating the link counts");
            }
        }
    }
}
