/*
 * Builds a grid for one question whose sections all bind by property name to a BaseQuestionModel
 * of the same data model type, set as the BindingContext. Each section's IsVisible follows its own
 * model flag, so the model decides which parts show. Commands for the information link, comments,
 * related records and attachments are passed on to the model. The base constructor creates the
 * answer holder before any subclass constructor runs, so a subclass can call SetQuestionView
 * straight away.
 */
using Roam.Data.Model.Templates;
using Roam.View.Controls;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.Effects;
using Xamarin.Forms;
using XLabs;

namespace Roam.View.Pages.Questions
{
    /// <summary>
    /// Lays out one question in six auto-height rows: title, information, options, comments, the
    /// question view and a divider. The Children.Add order does not matter, as each child sets its
    /// own row.
    /// </summary>
    public abstract class BaseQuestionContent<TDataModel> : Grid
        where TDataModel : TemplateBasedDataModel, new()
    {
        /// <summary>
        /// Assigned once in the constructor; SetQuestionView only changes its Content, so its row
        /// and IsApplicable binding are never lost.
        /// </summary>
        readonly ContentView _questionView;

        /// <summary>
        /// Protected, so only subclasses build this grid. The base constructor runs first, so
        /// _questionView already exists when a derived constructor supplies its answer control.
        /// </summary>
        protected BaseQuestionContent()
        {
            // Each Auto row sizes to its child, so hiding a section through its IsVisible binding
            // shrinks that row instead of leaving a fixed gap.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height = GridLength.Auto},
                new RowDefinition{Height = GridLength.Auto},
                new RowDefinition{Height = GridLength.Auto},
                new RowDefinition{Height = GridLength.Auto},
                new RowDefinition{Height = GridLength.Auto},
                new RowDefinition{Height = GridLength.Auto},
            };

            // One star column gives every section the full width, so layout runs only down the
            // rows.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Star}
            };
            // All bindings resolve against a BaseQuestionModel of the same data model set as
            // the BindingContext.
            this.Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.IsVisible));

            // The title has no SetGridRow, so it stays in the default row 0.
            var titleLabel = new Label
            {
                FontFamily = RobotoFont.Light,
                FontSize = 20
            }.Bind(Label.TextProperty, nameof(BaseQuestionModel<TDataModel>.Title));
            
            // Information row 1: the icon sits in the Auto column 0, sized to its glyph, and the
            // text fills the star column 1. ShowInformation hides the whole row at once.
            var informationLayout = new Grid
            {
                Padding = new Thickness(0, 5, 0, 5),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children =
                {
                    new IconLabel
                    {
                        // With no SetGridColumn the icon stays in column 0, next to the text in
                        // column 1.
                        Text = Symbols.ic_notifications,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 18,
                    },
                    new Label
                    {
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = RobotoFont.Light,
                        FontSize = 18
                    }
                    .SetGridColumn(1)
                    .Bind(Label.TextProperty, nameof(BaseQuestionModel<TDataModel>.InformationText)),
                }
            }
            .SetGridRow(1)
            .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.ShowInformation));

            // Tapping anywhere on the information row opens its link, not only the text.
            informationLayout.GestureRecognizers.Add(new TapGestureRecognizer()
                .Bind(TapGestureRecognizer.CommandProperty, nameof(BaseQuestionModel<TDataModel>.OpenInformationLinkCommand)));

            // Options bar in row 2: a one-cell grid with the icon buttons and the applicability
            // switch in the same cell. Each button hides by its own Allow flag, so the visible
            // ones pack to the left of the horizontal stack. The switch and the question view in
            // row 3 both bind IsApplicable, so switching it off hides the answer control. AllowNa
            // decides whether the switch shows, and CanToggleNa whether it can be changed.
            var optionsLayout = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Palette.Common.OffWhite,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children =
                {
                    new StackLayout
                    {
                        // The icon buttons share the single cell with the switch; the switch is
                        // end-aligned so both fit in one row.
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(2),
                        Children =
                        {
                            new IconButton
                            {
                                // Each button has a fixed width of 55 and a transparent
                                // background, so only the glyph shows on the OffWhite bar. Three
                                // visible buttons take 165 units plus 2 of padding on each side.
                                TextColor = Palette.Common.TextColor,
                                WidthRequest = 55,
                                BackgroundColor = Color.Transparent,
                                Text = Symbols.ic_comment,
                                FontSize = 27,
                            }
                            .Bind(Button.CommandProperty, nameof(BaseQuestionModel<TDataModel>.ForceShowCommentsCommand))
                            .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.AllowComments)),
                            new IconButton
                            {
                                TextColor = Palette.Common.TextColor,
                                WidthRequest = 55,
                                BackgroundColor = Color.Transparent,
                                Text = Symbols.ic_open_with,
                                FontSize = 27,
                            }
                            .Bind(Button.CommandProperty, nameof(BaseQuestionModel<TDataModel>.OpenRelatedRecordsCommand))
                            .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.AllowRelatedRecords)),
                            new IconButton
                            {
                                TextColor = Palette.Common.TextColor,
                                WidthRequest = 55,
                                BackgroundColor = Color.Transparent,
                                Text = Symbols.ic_attach_file,
                                FontSize = 27,
                            }
                            .Bind(Button.CommandProperty, nameof(BaseQuestionModel<TDataModel>.OpenAttachmentsCommand))
                            .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.AllowAttachments))
                        }
                    },
                    new Switch
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        OnColor = Palette.Common.Accent200,
                        Margin = new Thickness(0,12,5,12)
                    }.SetGridRow(0)
                    .Bind(Switch.IsToggledProperty, nameof(BaseQuestionModel<TDataModel>.IsApplicable))
                    .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.AllowNa))
                    .Bind(IsEnabledProperty, nameof(BaseQuestionModel<TDataModel>.CanToggleNa)),
                }
            }
            .SetGridRow(2)
            .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.ShowOptions));

            // The holder is created here so SetQuestionView can swap its content later; it keeps
            // its row and applicability binding.
            _questionView = new ContentView
            {
                Padding = new Thickness(0, 10, 0, 10)
            }.SetGridRow(3)
              .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.IsApplicable));

            // Comments row 4: the editor inside a rounded frame. Editor.Text binds two-way by
            // default, so typed text is written back to Comments. IsEditable only disables the
            // editor, while ShowComments decides whether the frame shows at all.
            var commentSection = new Frame
            {
                Padding = 15,
                HasShadow = false,
                CornerRadius = 5,
                BackgroundColor = Palette.Common.OffWhite,
                Content = new PlaceholderEditor
                {
                    PlaceholderColor = Color.Gray,
                    FontSize = 17,
                    IsMultiline = true,
                    FontFamily = RobotoFont.Light,
                    Effects =
                    {
                        new EntryEffect(),
                    }
                }
                .Bind(Editor.TextProperty, nameof(BaseQuestionModel<TDataModel>.Comments))
                .Bind(PlaceholderEditor.PlaceholderProperty, nameof(BaseQuestionModel<TDataModel>.CommentsPlaceholder))
                .Bind(IsEnabledProperty, nameof(BaseQuestionModel<TDataModel>.IsEditable))
            }
            .SetGridRow(4)
            .Bind(IsVisibleProperty, nameof(BaseQuestionModel<TDataModel>.ShowComments));

            // Divider row 5 has no binding, so it shows whenever the grid does. Its negative
            // horizontal margins push it 20 units past each side: a grid 300 wide gives a divider
            // 340 wide. Aspect.Fill stretches the image to that width and to 17 high, whatever its
            // own proportions.
            var bottomDividerImage = new Image
            {
                BackgroundColor = Palette.Common.OffWhite,
                Source = "divider",
                HeightRequest = 17,
                Aspect = Aspect.Fill,
                Margin = new Thickness(-20, 20, -20, 20),
            }.SetGridRow(5);

            Children.Add(titleLabel);
            Children.Add(informationLayout);
            Children.Add(optionsLayout);
            Children.Add(commentSection);
            // The answer holder is added after the comments but sits above them, because its place
            // comes from its row 3, not from the add order.
            Children.Add(_questionView);
            Children.Add(bottomDividerImage);
        }

        /// <summary>
        /// Subclasses call this to supply their answer control; it appears in row 3 and hides
        /// whenever the question is marked not applicable.
        /// </summary>
        protected void SetQuestionView(Xamarin.Forms.View questionView)
        {
            // Each call replaces the previous control, and the holder's padding and bindings stay
            // as the constructor set them. The new control takes the holder's BindingContext, so
            // it can bind to the same question model.
            _questionView.Content = questionView;
        }
    }
}
