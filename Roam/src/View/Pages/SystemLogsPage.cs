/*
 * Shows the stored operation logs in a list, with a button to clear them and another to open the
 * send-logs page modally. OnAppearing reloads the logs from App.DB each time the page is shown,
 * and it enables the clear button only when at least one entry exists. The clear handler deletes
 * every log row after the user confirms and shows an empty list. Both buttons are built in the
 * constructor, before OnAppearing or the clear handler read _clearLogButton.
 */
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;
using Roam.View.Controls;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    public class SystemLogsPage : BaseContentPage
    {
        private readonly ListView _listView;
        private readonly Button _clearLogButton;
        private readonly Button _sendLogsButton;
        private readonly INavigationService _navigationService;

        ICommand _sendLogsPageCommand;
        /// <summary>
        /// The setter ignores a value equal to the current command, so OnPropertyChanged fires only
        /// on a real change.
        /// </summary>
        public ICommand SendLogsPageCommand
        {
            get { return _sendLogsPageCommand; }
            set
            {
                if (Equals(_sendLogsPageCommand, value))
                {
                    return;
                }
                _sendLogsPageCommand = value;
                OnPropertyChanged("SendLogsPageCommand");
            }
        }

        public SystemLogsPage(INavigationService navigationService)
        {
            BackgroundColor = Color.White;
            _navigationService = navigationService;

            _listView = new CustomListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var mainLabel = new Label();
                    mainLabel.SetBinding(Label.TextProperty, "Info");
                    mainLabel.SetBinding(Label.TextColorProperty, "TextColor");

                    var subLabel = new Label {FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray};
                    subLabel.SetBinding(Label.TextProperty, "TimestampInfo");

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Children = { mainLabel, subLabel },
                            Padding = new Thickness(20, 10),
                            VerticalOptions = LayoutOptions.Center,
                            Spacing = 0
                        }
                    };
                })
            };


            // Tapping a row only clears the selection, so no row stays highlighted.
            _listView.ItemTapped += (sender, e) => ((ListView)sender).SelectedItem = null;

            _clearLogButton = ClearLogButton();
            _sendLogsButton = SendLogsButton();


            // Pops the modal page, then completes the supplied task source with true once the pop
            // has finished.
            var closeCommand = new DebouncedCommand(async (tcs) =>
            {
                await _navigationService.PopModalAsync(animated: true);
                tcs.SetResult(true);
            });


            Title = AppResources.SystemLogs;

            var stackLayout = new StackLayout
            {
                Children =
                {
                    new NavBar(Title, "\uE912", closeCommand, Color.White, 20),
                    _listView,
                    _clearLogButton,
                    _sendLogsButton
                }
            };

            Content = stackLayout;

            ToolbarItems.Add(new Toolbar.DebouncedToolbarItem("close.png", () =>
            {
                return Navigation.PopModalAsync();
            }));
        }

        private Button ClearLogButton()
        {
            var button = new Button
            {
                Text = AppResources.ClearLog
            };

            button.HorizontalOptions = LayoutOptions.FillAndExpand;
            button.Clicked += async (sender, e) =>
            {
                var confirmation = await DisplayAlert(AppResources.ClearLog, AppResources.ClearLogConfirmation, AppResources.Yes, AppResources.No);
                // Nothing is deleted unless the user picks Yes; the list gets a new empty source
                // instead of a reload, and Clear is disabled because no rows remain.
                if (confirmation)
                {
                    App.DB.DeleteAll<AlvovexOperationLog>();
                    _listView.ItemsSource = new List<AlvovexOperationLog>();
                    _clearLogButton.IsEnabled = false;
                }
            };

            return button;
        }

        private Button SendLogsButton()
        {
            var button = new Button
            {
                Text = AppResources.SendLogs
            };

            button.HorizontalOptions = LayoutOptions.FillAndExpand;
            button.Clicked += async (sender, e) => 
            {
                // Pushes SendLogsPage modally with a null argument and animation.
                await _navigationService.PushModalPageAsync<SendLogsPage>(null, true);
            };

            return button;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so the list reflects the database after returning from
            // another page; for example, with 0 logs, Count > 0 is false and Clear stays disabled.
            var logs = App.DB.GetOperationLogs();
            _listView.ItemsSource = logs;
            _clearLogButton.IsEnabled = logs.Count > 0;
        }
    }
}
