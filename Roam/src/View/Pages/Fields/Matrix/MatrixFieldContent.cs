/*
 * Builds the view for a matrix field whose binding context is a MatrixFieldModel: a caption, one
 * axis view each for the column and the row, and a label for ResultInfo, all inside a
 * MultiControlFieldContainer. The container's error display, error text and required indicator are
 * bound to the model's ShouldDisplayAsInvalid, ValidationMessage and IsInvalid. AxisView builds
 * both axes from the property names it is given, so the two axes differ only in those names.
 */
using Roam.Data.Model;
using Roam.Font;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Matrix
{
    /// <summary>
    /// Matrix field: a picker for the column value and one for the row value, and the result they
    /// give below. Read-only fields show the two chosen labels instead of the pickers.
    /// </summary>
    public class MatrixFieldContent : ContentView
    {
        public MatrixFieldContent(bool isElementEditable)
        {
            var label = new Label { FontFamily = RobotoFont.Regular, FontSize = 14 }
                .Bind(Label.TextProperty, nameof(BaseFieldModel.FieldName));

            // The stack's binding context is bound to this view's own, so its bindings resolve
            // against the field model even if the container gives its children a different
            // context.
            var content = new StackLayout
            {
                Spacing = 5,
                Children =
                {
                    AxisView(isElementEditable, nameof(MatrixFieldModel.ColumnLabel), nameof(MatrixFieldModel.ColumnValues),
                        nameof(MatrixFieldModel.SelectedColumnValue), nameof(MatrixFieldModel.ReadOnlyColumnValue)),
                    AxisView(isElementEditable, nameof(MatrixFieldModel.RowLabel), nameof(MatrixFieldModel.RowValues),
                        nameof(MatrixFieldModel.SelectedRowValue), nameof(MatrixFieldModel.ReadOnlyRowValue)),
                    new Label { FontFamily = RobotoFont.Light, FontSize = 17 }
                        .Bind(Label.TextProperty, nameof(MatrixFieldModel.ResultInfo))
                }
            }.Bind(BindingContextProperty, nameof(BindingContext), source: this);

            Content = new MultiControlFieldContainer(label, content, isElementEditable)
                .Bind(MultiControlFieldContainer.ShowValidationErrorProperty, nameof(BaseFieldModel.ShouldDisplayAsInvalid))
                .Bind(MultiControlFieldContainer.ValidationErrorMessageProperty, nameof(BaseFieldModel.ValidationMessage))
                .Bind(MultiControlFieldContainer.ShowRequiredIndicatorProperty, nameof(BaseFieldModel.IsInvalid));
        }

        /// <summary>
        /// A pick is written back at once, since it sets the result.
        /// </summary>
        private Xamarin.Forms.View AxisView(bool isElementEditable, string labelPath, string valuesPath, string selectedPath, string readOnlyPath)
        {
            var axisLabel = new Label { FontFamily = RobotoFont.Regular, FontSize = 12 }.Bind(Label.TextProperty, labelPath);
            // Read-only fields get the axis caption above a plain label bound to the read-only
            // text, with no picker.
            if (!isElementEditable)
            {
                return new StackLayout
                {
                    Spacing = 0,
                    Children = { axisLabel, new Label { FontFamily = RobotoFont.Light, FontSize = 17 }.Bind(Label.TextProperty, readOnlyPath) }
                };
            }

            // Items show their Label. The selected item is bound two-way so that a pick reaches
            // the model, and the axis caption is passed as the placeholder. Every index change
            // calls Save on the binding context when it is a BaseFieldModel, and does nothing
            // otherwise.
            var picker = new CustomPicker
            {
                FontFamily = RobotoFont.Light,
                FontSize = 17,
                ItemDisplayBinding = new Binding(nameof(AlvovexMatrixValue.Label))
            }.Bind(Picker.ItemsSourceProperty, valuesPath)
             .Bind(Picker.SelectedItemProperty, selectedPath, BindingMode.TwoWay)
             .Bind(CustomPicker.PlaceholderProperty, labelPath)
             .Apply(p => p.SelectedIndexChanged += (sender, args) => (BindingContext as BaseFieldModel)?.Save());

            return new StackLayout { Spacing = 0, Children = { axisLabel, picker } };
        }
    }
}
