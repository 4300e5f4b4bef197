/*
 * Draws one section row whose bindings name properties of a QuestionnaireSectionModel of the same
 * data model, so it expects such a model as its binding context. The title and summary sit in the
 * middle column on two rows, and the colour bar and the switch each span both rows on either side.
 * The switch's IsToggled binds two-way by default, so flipping it writes IsApplicable back. Its
 * visibility follows AllowNa and its enabled state follows IsEditable.
 */
using Roam.Data.Model.Templates;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Pages.Questions;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBased.Views
{
    /// <summary>
    /// One section row of a template based field: a bar in the result colour, the title, the
    /// result summary and, where the section allows it, a switch that marks it not applicable.
    /// Hidden sections are not shown.
    /// </summary>
    public class QuestionnaireSectionContent<TDataModel> : ContentView
        where TDataModel : TemplateBasedDataModel, new()
    {
        /// <summary>
        /// TDataModel only serves to name the model's properties in the bindings; the view creates
        /// no data model itself.
        /// </summary>
        public QuestionnaireSectionContent()
        {
            // Column 0 fits the 4-wide bar, column 1 takes the remaining width for the two text
            // rows, and column 2 fits the switch; 2 units separate the rows.
            Content = new Grid
            {
                RowSpacing = 2,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children =
                {
                    new BoxView { WidthRequest = 4, HorizontalOptions = LayoutOptions.Start }
                        .Bind(BackgroundColorProperty, nameof(QuestionnaireSectionModel<TDataModel>.ResultColor))
                        .SetGridRowSpan(2),
                    new Label
                    {
                        FontFamily = RobotoFont.Regular,
                        FontSize = 17,
                        TextColor = Palette.Common.TextColor,
                        Margin = new Thickness(15, 0, 0, 0)
                    }.Bind(Label.TextProperty, nameof(QuestionnaireSectionModel<TDataModel>.Title))
                        .SetGridColumn(1),
                    new Label
                    {
                        FontFamily = RobotoFont.Light,
                        FontSize = 15,
                        TextColor = Palette.Common.TextColor,
                        Margin = new Thickness(15, 0, 0, 0)
                    }.Bind(Label.TextProperty, nameof(QuestionnaireSectionModel<TDataModel>.ResultSummary))
                        .SetGridRow(1)
                        .SetGridColumn(1),
                    new Switch
                    {
                        VerticalOptions = LayoutOptions.Center,
                        OnColor = Palette.Common.Accent200
                    }.Bind(Switch.IsToggledProperty, nameof(QuestionnaireSectionModel<TDataModel>.IsApplicable))
                        .Bind(IsVisibleProperty, nameof(QuestionnaireSectionModel<TDataModel>.AllowNa))
                        .Bind(IsEnabledProperty, nameof(QuestionnaireSectionModel<TDataModel>.IsEditable))
                        .SetGridRowSpan(2)
                        .SetGridColumn(2)
                }
            };

            // The whole row's visibility follows the model's IsVisible.
            this.Bind(IsVisibleProperty, nameof(QuestionnaireSectionModel<TDataModel>.IsVisible));
        }
    }
}
