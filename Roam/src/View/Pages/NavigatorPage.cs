/*
 * Shows a modal overview of a form's sections. Tapping a section jumps the underlying form page to
 * it, and footer buttons submit or close. The page holds the form page and its model. It builds
 * one grid with a header, a list of section cards bound to the model's filtered sections, and a
 * footer. The Submit button's colour and command bind to this page's CanSave. CanSave is read from
 * the model, and the model's change notifications are relayed so the binding updates. Both
 * commands close the modal first and then finish their work.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Font;
using Roam.Infrastructure;
using Roam.Utils;
using Roam.View.Controls;
using Roam.ValueConverters;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    public class NavigatorPage : BaseContentPage
    {
        private readonly FormPage _formPage;
        private readonly FormModel _formModel;

        /// <summary>
        /// Reports false when there is no form model.
        /// </summary>
        public bool CanSave => _formModel?.CanSave ?? false;
        public ICommand CloseCommand { get; }
        public ICommand SaveCommand { get; }

        public NavigatorPage(FormPage formPage, FormModel formModel)
        {
            _formPage = formPage;
            _formModel = formModel;

            // Pops this modal before saving. The command's task source goes to SaveForm, so
            // finishing the debounced command is left to it. The second lambda lets the command
            // execute only while CanSave is true.
            SaveCommand = new DebouncedCommand(async tcs =>
            {
                await Navigation.PopModalAsync();
                await _formModel.SaveForm(tcs, false);
            }, () => CanSave);

            // Closes the modal and completes the debounced command's task right away.
            CloseCommand = new DebouncedCommand(async tcs =>
            {
                await Navigation.PopModalAsync();
                tcs.SetResult(true);
            });

            // Re-raises the model's CanSave change under this page's own property name. Bindings
            // on this page, such as the Submit button colour, can only observe this page's
            // notifications.
            _formModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(CanSave))
                    OnPropertyChanged(nameof(CanSave));
            };

            Render();
        }

        void Render()
        {
            BackgroundColor = Color.White;

            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto}
                },
                RowSpacing = 0
            };

            var header = new StackLayout
            {
                Margin = new Thickness(20, 17.5),
                Children =
                {
                    new Label
                    {
                        Text = AppResources.NavigatorPageTitle,
                        FontSize = 28,
                        FontFamily = RobotoFont.Regular,
                        TextColor = Styles.Palette.Common.TitleColor
                    },
                    new Label
                    {
                        Text = _formModel.Name,
                        FontSize = 14,
                        FontFamily = RobotoFont.Regular,
                        TextColor = Styles.Palette.Common.TitleColor
                    }
                }
            };

            // Debounced so that rapid repeated taps on the list do not start overlapping
            // scroll-and-close runs.
            var itemTappedHandler = new DebouncedEventHandler<ItemTappedEventArgs>(async (sender, args) =>
            {
                // Clears the selection so the tapped row does not stay highlighted.
                if (sender is ListView view)
                    view.SelectedItem = null;

                if (args.Item is FormSectionModel item)
                {
                    // Scrolls the form page to the chosen section and closes this modal at the
                    // same time, then waits for both to finish.
                    await Task.WhenAll(
                        _formPage.ScrollToAsync(item, true),
                        Navigation.PopModalAsync());
                }
            });

            // The list has separators turned off, so each card's 6-unit bottom margin provides the
            // spacing between sections.
            var list = new ListView
                {
                    BackgroundColor = Color.Transparent,
                    ItemsSource = _formModel.FilteredSections,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var nameLabel = new Label
                        {
                            FontFamily = RobotoFont.Regular,
                            FontSize = 17,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center
                        };

                        // Binds to each FormSectionModel's Name. The indicator below binds to its
                        // ValidationState, so each card shows the section's validation status
                        // beside its name.
                        nameLabel.SetBinding(Label.TextProperty, nameof(FormSectionModel.Name));

                        return new ViewCell
                        {
                            View = new ContentView
                            {
                                Content = new Frame
                                {
                                    BackgroundColor = Color.White,
                                    Padding = new Thickness(14),
                                    Margin = new Thickness(0, 0, 0, 6),
                                    CornerRadius = 8,
                                    HasShadow = false,
                                    Content = new Grid
                                    {
                                        ColumnSpacing = 10d,
                                        ColumnDefinitions = new ColumnDefinitionCollection
                                        {
                                            new ColumnDefinition
                                            {
                                                // The auto-sized first column holds the validation
                                                // indicator. The star column gives the name label
                                                // the remaining width.
                                                Width = GridLength.Auto
                                            },
                                            new ColumnDefinition
                                            {
                                                Width = GridLength.Star
                                            }
                                        },
                                        Children =
                                        {
                                            new ValidationIndicator
                                            {
                                                VerticalOptions = LayoutOptions.Center
                                            }.Bind(ValidationIndicator.ValidationStateProperty, nameof(FormSectionModel.ValidationState)),

                                            nameLabel.SetGridColumn(1)
                                        }
                                    }
                                }
                            }
                        };
                    }),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.None
                }
                .Apply(e => e.ItemTapped += itemTappedHandler.Handle);

            var body = new ContentView
            {
                BackgroundColor = Styles.Palette.Common.OffWhite,
                Padding = new Thickness(20, 9),
                Content = list
            };

            var footer = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                BackgroundColor = Styles.Palette.Common.OffWhite,
                ColumnSpacing = 23,
                Padding = new Thickness(20),
                Children =
                {
                    new Button
                        {
                            // Set per button so the bindings below resolve against this page and
                            // not the page's inherited context.
                            BindingContext = this,
                            Text = AppResources.Submit,
                            TextColor = Color.White,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            FontSize = 17,
                            HeightRequest = 56,
                            CornerRadius = 5
                        }
                        .Bind(Button.BackgroundColorProperty, nameof(CanSave), converter: new BoolConverter<Color>(Styles.Palette.Common.Accent500, Color.LightGray))
                        .Bind(Button.CommandProperty, nameof(SaveCommand)),

                    new IconButton
                    {
                        BindingContext = this,
                        Text = "\ue912",
                        BackgroundColor = Color.White,
                        TextColor = Styles.Palette.Common.Accent500,
                        FontSize = 24,
                        WidthRequest = 56,
                        HeightRequest = 56,
                        CornerRadius = 28
                    }.Bind(Button.CommandProperty, nameof(CloseCommand)).SetGridColumn(1)
                }
            };

            // Uses the three rows defined above: an auto header, a star body that takes the
            // remaining height, and an auto footer.
            grid.Children.Add(header, 0, 0);
            grid.Children.Add(body, 0, 1);
            grid.Children.Add(footer, 0, 2);

            Title = AppResources.NavigatorPageTitle;
            Content = grid;
        }
    }
}
