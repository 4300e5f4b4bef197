/*
 * Builds the cell's whole view tree once in the constructor; every changing value arrives through
 * bindings to the row's binding context, which must supply Created, SummaryInfo and
 * HasValidationErrors. A frame holds a two-column grid: the text stack fills the star column and
 * the warning badge sits top-aligned in the auto column, shown only while HasValidationErrors is
 * true.
 */
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages;
using Xamarin.Forms;

namespace Roam.View.Cells
{
    /// <summary>
    /// A list cell for a subform record: when it was created and its summary, in a bordered tile
    /// with a warning badge while the record has validation errors.
    /// </summary>
    public class SubformViewCell : CustomViewCell
    {
        public SubformViewCell()
        {
            // Built apart from the tree because its binding needs a string format, which the Bind
            // helper does not take.
            var created = new Label
            {
                FontFamily = RobotoFont.Bold,
                FontSize = CellStyles.FieldLabelFontSize,
                TextColor = CellStyles.FieldLabelTextColor
            };
            // "g" is the current culture's short date plus short time, so seconds are not shown.
            created.SetBinding(Label.TextProperty, new Binding("Created", stringFormat: "{0:g}"));

            // No top margin and 10 below, so neighbouring tiles sit 10 apart, each 20 in from the
            // sides.
            View = new Frame
            {
                Margin = new Thickness(20, 0, 20, 10),
                Padding = 15,
                HasShadow = false,
                CornerRadius = 5,
                BorderColor = CellStyles.BorderColor,
                BackgroundColor = CellStyles.BackgroundColor,
                Content = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Children =
                    {
                        new StackLayout
                        {
                            // The summary below is cut after three lines with a trailing ellipsis,
                            // keeping tile heights bounded.
                            Spacing = 5,
                            Children =
                            {
                                created,
                                new Label
                                {
                                    FontFamily = RobotoFont.Light,
                                    FontSize = CellStyles.FieldValueFontSize,
                                    TextColor = CellStyles.FieldValueTextColor,
                                    MaxLines = 3,
                                    LineBreakMode = LineBreakMode.TailTruncation
                                }.Bind(Label.TextProperty, "SummaryInfo")
                            }
                        },
                        new ValidationIndicator
                        {
                            ValidationState = ValidationState.Invalid,
                            VerticalOptions = LayoutOptions.Start
                        }.Bind(VisualElement.IsVisibleProperty, "HasValidationErrors")
                         .SetGridColumn(1)
                    }
                }
            };
        }
    }
}
