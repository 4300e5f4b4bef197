/*
 * Builds the walkthrough widget as a bordered tile with an icon glyph, the questionnaire name, the
 * first unfinished task and a coloured percentage. Tapping the tile runs
 * `WalkthroughSelectedCommand`. The tile's bindings set no binding context of their own, so they
 * resolve against the context the view inherits; the `nameof(WalkthroughFieldModel...)` arguments
 * only supply property-name strings. When the template cannot be changed, a validation label is
 * added below the tile and the tile's border colour follows `ShouldDisplayAsInvalid`. Otherwise
 * the base class supplies the label and field container above it.
 */
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Font;
using Roam.Infrastructure;
using Roam.Styles;
using Roam.ValueConverters;
using Roam.View.Pages.Questions;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Roam.View.Cells;
using Roam.Utils;
using Roam.Services;
using Roam.View.Controls;

namespace Roam.View.Pages.Fields.TemplateBased
{
    public class WalkthroughFieldContent : TemplateBasedFieldContent<AlvovexWalkthroughTemplate>
    {
        public WalkthroughFieldContent(bool isElementEditable, bool canChangeTemplate) 
            : base(isElementEditable, canChangeTemplate)
        { }

        /// <summary>
        /// Called from the base constructor after `CanChangeTemplate` has been assigned, so reading
        /// that property here sees the value passed to the constructor.
        /// </summary>
        protected override Xamarin.Forms.View GetFieldContentView()
        {
            var fieldContentView = new StackLayout();

            // add in the tile
            fieldContentView.Children.Add(GetTile());

            // add in the validation layout only when the template cannot be changed
            if (!CanChangeTemplate)
            {
                // Shows `ValidationMessage` and is visible only while `ShouldDisplayAsInvalid` is
                // true.
                fieldContentView.Children.Add(GetValidationLabel());
            }

            return fieldContentView;
        }

        /// <summary>
        /// The grid has three columns: a fixed 50-unit icon column, a star column for the title
        /// that takes the remaining width, and an auto column sized to the percentage text.
        /// </summary>
        private Frame GetTile()
        {
            var gridLayout = new Grid { Padding = 9 };
            gridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // A glyph drawn from the FontAwesome Light font, sized to fill the 50-unit first
            // column.
            gridLayout.Children.Add(new Label
                {
                    FontFamily = FontAwesome.Light,
                    Text = "\uf889",
                    FontSize = 50,
                    TextColor = Palette.Common.Accent500,
                    BackgroundColor = Color.Transparent,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                }.SetGridColumn(0));

            // The title stack sits in the star column, so long names are squeezed and truncated
            // before the percentage is.
            gridLayout.Children.Add(GetTitleLabel().SetGridColumn(1));
            // Both the text and its colour come from the model, so the percentage is recoloured
            // whenever `ResultColor` changes.
            gridLayout.Children.Add(new Label
                {
                    FontFamily = RobotoFont.Bold,
                    FontSize = 40,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                }.Bind(Label.TextProperty, nameof(WalkthroughFieldModel.PercentageLabel))
                .Bind(Label.TextColorProperty, nameof(WalkthroughFieldModel.ResultColor))
                .SetGridColumn(column: 2)
                );

            // The tile is hidden while `QuestionnaireData` is null, so nothing shows until a
            // template's data exists.
            var walkthroughFrame = new Frame
                {
                    Padding = 1,
                    Margin = new Thickness(20, 5, 0, 0),
                    HasShadow = false,
                    CornerRadius = 5,
                    Content = gridLayout,
                    BorderColor = Color.LightGray,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer()
                            .Bind(TapGestureRecognizer.CommandProperty, nameof(WalkthroughFieldModel.WalkthroughSelectedCommand))
                    }
                }.Bind(IsVisibleProperty, nameof(WalkthroughFieldModel.QuestionnaireData), converter: new IsNotNullConverter());

            // Only the read-only reuse of the widget shows validation state on the border; the
            // border otherwise stays the fixed `LightGray` set above.
            if (!CanChangeTemplate)
            {
                // `LightGray` is passed to the converter, the same colour the border starts with.
                walkthroughFrame.Bind(Frame.BorderColorProperty,
                                          nameof(IValidatableModel.ShouldDisplayAsInvalid),
                                          converter: new ValidationColorConverter(Color.LightGray));
            }

            return walkthroughFrame;
        }

        /// <summary>
        /// Stacks the questionnaire name (20 pt) over the first unfinished task (14 pt), each
        /// limited to one line with tail truncation.
        /// </summary>
        private Layout GetTitleLabel()
        {
            var templateNameLayout = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    new Label
                    {
                        FontFamily = RobotoFont.Bold,
                        FontSize = 20,
                        TextColor = Color.Gray,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    }.Bind(Label.TextProperty, nameof(WalkthroughFieldModel.QuestionnaireName))
                }
            };

            // The task line is hidden when `FirstIncompleteTaskName` is null, which happens when
            // every section's `Score` equals its `MaxScore` or when there are no sections.
            templateNameLayout.Children.Add(
                new Label
                {
                    FontFamily = RobotoFont.Bold,
                    FontSize = 14,
                    TextColor = Color.Gray,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }.Bind(Label.TextProperty, nameof(WalkthroughFieldModel.FirstIncompleteTaskName))
                .Bind(IsVisibleProperty, nameof(WalkthroughFieldModel.FirstIncompleteTaskName), converter: new IsNotNullConverter()));

            return templateNameLayout;
        }
    }
}
