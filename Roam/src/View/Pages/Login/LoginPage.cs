/*
 * Builds a login screen entirely in code and lets a bound view model decide which login path the
 * user sees. A custom nav bar sits in the top row, and four alternative panels share the second
 * row: a busy indicator, an OpenID Connect retry panel, a basic username/password form and a
 * dual-login chooser. Every panel has its IsVisible bound to a separate model flag, so switching
 * screens is done by changing flags rather than by navigation. Buttons and entries bind to
 * commands and properties by string path, so those names must match the model exactly.
 */
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Roam.View.Pages.Login
{
    public class LoginPage : BaseContentPage
    {
        public LoginPage()
        {
            // The system navigation bar is hidden because the page draws its own NavBar in the top
            // grid row.
            NavigationPage.SetHasNavigationBar(this, false);

            // All string paths bound below, such as "IsShowingBusy" or "LoginCommand", are
            // resolved against the page's binding context.
            this.BindModel<LoginPageModel>();
            BackgroundColor = Palette.Common.OffWhite;
            InitializeLayout();
        }

        private void InitializeLayout()
        {
            // The title is the localized login text followed by a period.
            NavBar navBar = new NavBar($"{AppResources.Login}.");
            // This flag is the opposite of the one the busy indicator uses, so the nav bar hides
            // while the "please wait" view is up.
            navBar.SetBinding(IsVisibleProperty, "IsNotShowingBusy");

            // main content
            // Checking config progress bar
            var connectingProgressBar = CheckingConfigView();

            // OpenIdConnect view
            var openIdConnectView = OpenIdConnectView();

            // The scroll view lets the form scroll when its content is taller than the available
            // space.
            var mainContent = new ScrollView();
            // The first four children (navBar aside) all sit in row 1 and overlap, so only the
            // flag-selected one should be visible at a time. The nav bar stays in row 0, which
            // takes its natural height, while row 1 fills the rest. BasicAuthView is given its row
            // here because, unlike the other builders, it does not set one itself.
            mainContent.Content = new Grid
            {
                Children = { navBar, connectingProgressBar, openIdConnectView, BasicAuthView().SetGridRow(1).Bind(IsVisibleProperty, "ShowBasicAuthView"), DualLoginView() },
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } },
                RowSpacing = 0,
            };

            Content = mainContent;
        }

        /// <summary>
        /// Builds the chooser shown when both OpenID Connect and basic login are possible. The top
        /// cell holds either an explanatory message or an inline basic form, and the bottom cell
        /// holds the two choice buttons.
        /// </summary>
        private Xamarin.Forms.View DualLoginView()
        {
            // The label stack and the inline BasicAuthView are both placed in row 0, the default,
            // and swap by their own flags. This is a second, separate form instance, but its
            // entries bind to the same Username and Password properties, so both forms share
            // values through the model.
            var dualLoginContainer = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } },
                Children =
                {
                    new StackLayout
                    {
                        Spacing = 0,
                        Padding = new Thickness(20),
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Label()
                            {
                                Text = AppResources.DualLoginQuestion,
                                FontSize = 17,
                                FontFamily = Font.RobotoFont.Medium
                            },
                            new Label
                            {
                                Text = AppResources.ContactAdministrator,
                                FontSize = 12,
                                FontFamily = Font.RobotoFont.Light
                            }
                        }
                    }.Bind(IsVisibleProperty, "ShowLoginInfoInsetView"),
                    BasicAuthView().Bind(IsVisibleProperty, "ShowBasicAuthInsetView")
                }
            };

            // The button panel goes in the auto-height row 1, which keeps it at the bottom below
            // the star-sized message area.
            dualLoginContainer.Children.Add(
                new Grid
                {
                    BackgroundColor = Color.White,
                    Children =
                    {
                        new StackLayout
                        {
                            Spacing = 15,
                            Padding = new Thickness(20, 40),
                            Children =
                            {
                                new Button
                                {
                                    // The OIDC button stays visible but is disabled when
                                    // IsUsingOpenIdConnect is false. The basic-auth button is
                                    // hidden by the same flag that shows the message labels, so it
                                    // disappears when that message is not shown.
                                    BackgroundColor = Palette.Common.Accent500,
                                    TextColor = Color.White,
                                    CornerRadius = 5,
                                    FontFamily = Font.RobotoFont.Bold,
                                    FontSize = 16,
                                }.Bind(Button.TextProperty, "OIDCButtonLabel")
                                .Bind(Button.CommandProperty, "OIDCLoginCommand")
                                .Bind(IsEnabledProperty, "IsUsingOpenIdConnect"),
                                new Button
                                {
                                    BackgroundColor = Palette.Common.Accent500,
                                    TextColor = Color.White,
                                    CornerRadius = 5,
                                    FontFamily = Font.RobotoFont.Bold,
                                    FontSize = 16,
                                }.Bind(Button.TextProperty, "BasicAuthButtonLabel")
                                .Bind(Button.CommandProperty, "BasicAuthLoginCommand")
                                .Bind(IsVisibleProperty, "ShowLoginInfoInsetView"),
                            }
                        },
                    }
                }.SetGridRow(1));

            // The row and visibility are set on the whole chooser, placing it in the page's shared
            // row 1.
            return dualLoginContainer.SetGridRow(1).Bind(IsVisibleProperty, "ShowDualLoginView");
        }

        /// <summary>
        /// This is the busy view that fills row 1 while IsShowingBusy is true.
        /// </summary>
        private Xamarin.Forms.View CheckingConfigView()
        {
            // Checking config progress bar
            return new ActivityViewControl(AppResources.PleaseWait)
                .SetGridRow(1)
                .Bind(IsVisibleProperty, "IsShowingBusy");

        }

        /// <summary>
        /// Shown after an OpenID Connect attempt, it offers a retry and, when
        /// IsAllowedUserAccountChange is true, a switch to the alternative login via
        /// ForceBasicAuthCommand.
        /// </summary>
        private Grid OpenIdConnectView()
        {
            return new Grid
            {
                BackgroundColor = Color.White,
                Children =
                {
                    new StackLayout
                    {
                        // EndAndExpand on the stack and its buttons pushes the buttons toward the
                        // bottom of the white panel.
                        Spacing = 15,
                        Padding = new Thickness(20,40),
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children =
                        {
                            new Button
                            {
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                Text = AppResources.LoginRetry,
                                BackgroundColor = Palette.Common.Accent500,
                                TextColor = Color.White,
                                CornerRadius = 5,
                                FontFamily = Font.RobotoFont.Bold,
                                FontSize = 16,
                            }
                            .Bind(Button.CommandProperty, "RetryOpenIdConnectCommand"),
                            new Button
                            {
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                Text = AppResources.LoginUseAlternativeMethod,
                                BackgroundColor = Palette.Common.Accent500,
                                TextColor = Color.White,
                                CornerRadius = 5,
                                FontFamily = Font.RobotoFont.Bold,
                                FontSize = 16,
                            }
                            .Bind(Button.CommandProperty, "ForceBasicAuthCommand")
                            .Bind(IsVisibleProperty, "IsAllowedUserAccountChange")
                        }
                    },
                }
            }.SetGridRow(1)
                .Bind(IsVisibleProperty, "ShowOpenIdConnectView");
        }

        /// <summary>
        /// Each call creates a new form. It is used both as the full-page basic view and inside the
        /// dual-login chooser.
        /// </summary>
        private Grid BasicAuthView()
        {
            // The three-argument Children entries are (view, column, row). They put the entries in
            // the star row 0 and the Login button in the auto row 1, so the button stays under the
            // fields.
            return new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Star },
                    new RowDefinition{Height = GridLength.Auto }
                },
                BackgroundColor = Color.White,
                Children =
                {
                    {
                        new StackLayout
                        {
                            // The padding order is left, top, right, bottom: 65 above the fields,
                            // 15 on the right and none on the left.
                            Spacing = 5,
                            Padding = new Thickness(0, 65, 15, 0),
                            Children =
                            {
                                new CustomEntry($"{AppResources.Username}", keyboard: Keyboard.Email ).Bind(CustomEntry.TextProperty, "Username")
                                    .Bind(CustomEntry.ValidationTextProperty, "UsernameValidationText"),
                                new CustomEntry($"{AppResources.Password}", "\uE90D", 16).Bind(CustomEntry.TextProperty, "Password")
                                    .Bind(CustomEntry.ValidationTextProperty, "PasswordValidationText")
                                    .Bind(CustomEntry.IsPasswordProperty, "MaskPassword")
                                    .Bind(CustomEntry.IconTappedCommandProperty, "TogglePasswordCommand"),
                            }
                        },
                        0, 0
                    },
                    {
                        new Button
                        {
                            // LoginCommand receives no parameter, so it reads the credentials from
                            // the model's Username and Password properties, which the entries
                            // above write through their bindings.
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            Text = AppResources.Login,
                            BackgroundColor = Palette.Common.Accent500,
                            TextColor = Color.White,
                            CornerRadius = 5,
                            FontFamily = Font.RobotoFont.Bold,
                            FontSize = 16,
                            Margin = new Thickness(20,40),

                        }.Bind(Button.CommandProperty, "LoginCommand")
                        ,
                        0,  1
                    }
                }
            };
        }
    }
}
