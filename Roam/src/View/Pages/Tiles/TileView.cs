/*
 * Lays out a record tile from the TileCellViewModel bound to it and rebuilds its labels whenever
 * the binding context changes. A location field, or the first date field when there is no
 * location, goes in a right-aligned header column. The form name and auto number form a title
 * block beside it, or on their own, followed by a separator. Remaining fields are added as label
 * and value pairs until four head elements are counted. An uploaded-on row is appended last when a
 * time or status exists.
 */
using System.Linq;
using Roam.Data.Model;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Tiles
{
    public class TileView : StackLayout
    {
        /// <summary>
        /// Shown for empty values and for an auto number that still reads "auto".
        /// </summary>
        private const string EmptyValuePlaceholder = "----";

        public TileView()
        {
            Spacing = 0;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other binding context leaves the existing children as they are.
            if (!(BindingContext is TileCellViewModel tileCellViewModel)) return;

            // Children are rebuilt from scratch so a new context never adds to the previous one's
            // labels.
            Children.Clear();

            // Counts the header grid, the title block and each field placed; the field loop stops
            // once this reaches 4.
            int cellHeadCount = 0;
            // A copy, so removing placed fields does not change the view model's list.
            var fieldsNotUsed = tileCellViewModel.TileFieldModels.ToList();

            var autonumberField = fieldsNotUsed.FirstOrDefault(f => f.IsAutoNumber);
            var formName = tileCellViewModel.FormName;

            var dateField = fieldsNotUsed.FirstOrDefault(f => f.IsDate);
            // Falls back to the first date field, which is then removed from the list and not
            // shown again.
            var locationField = fieldsNotUsed.FirstOrDefault(f => f.IsLocation) ?? dateField;

            Grid headerGrid = null;
            if (locationField != null)
            {
                fieldsNotUsed.Remove(locationField);

                headerGrid = new Grid();
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

                var locationLayout = new StackLayout() {Spacing = 0};
                locationLayout.Children.Add(CreateDisplayLabel(locationField, false, TextAlignment.End));
                locationLayout.Children.Add(CreateValueLabel(locationField.Value, false, TextAlignment.End));

                // Location sits in the auto-width column 1, leaving the star column 0 for the
                // title or the first field.
                headerGrid.Children.Add(locationLayout, 1, 0);
                Children.Add(headerGrid);
                cellHeadCount++;
            }

            var titleLayout = new StackLayout() {Spacing = 0};
            if (formName != null)
            {
                titleLayout.Children.Add(CreateFormTitleLabel(formName));
            }

            if (autonumberField != null)
            {
                // This writes to the shared field model, so the placeholder also replaces "auto"
                // in the view model's data.
                autonumberField.Value =
                    autonumberField.Value.CaseInsensitiveEquals("auto") ? EmptyValuePlaceholder : autonumberField.Value;
                fieldsNotUsed.Remove(autonumberField);
                titleLayout.Children.Add(CreateAutoNumberLabel(autonumberField.Value));
            }

            if (titleLayout.Children.Count > 0)
            {
                // The title fills column 0 of the header; clearing headerGrid stops the loop from
                // putting a field there as well.
                if (headerGrid != null)
                {
                    headerGrid.Children.Add(titleLayout);
                    headerGrid = null;
                }
                else
                {
                    Children.Add(titleLayout);
                }

                // The separator appears only when a title block exists.
                Children.Add(GetSeperator());
                cellHeadCount++;
            }

            foreach (var field in fieldsNotUsed)
            {
                if (cellHeadCount >= 4)
                {
                    break;
                }

                // With a header but no title, the first non-date field fills column 0 as a bare
                // value with no label.
                if (headerGrid != null && !field.IsDate)
                {
                    headerGrid.Children.Add(CreateValueLabel(field.Value, field.IsText, TextAlignment.Start));
                    headerGrid = null;
                    cellHeadCount++;
                }
                else
                {
                    // The label is left out only for the very first element of the tile, when no
                    // header or title came before it.
                    if (cellHeadCount > 0)
                    {
                        Children.Add(CreateDisplayLabel(field, true, TextAlignment.Start));
                    }

                    Children.Add(CreateValueLabel(field.Value, field.IsText));
                    cellHeadCount++;
                }
            }

            // Added after the loop, so the four-element limit does not apply to it.
            AddUploadedOnField(tileCellViewModel);
        }

        private BoxView GetSeperator()
        {
            return new BoxView
            {
                Color = CellStyles.BorderColor,
                Margin = new Thickness(-20, 15, -20, 10),
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1
            };
        }

        private void AddUploadedOnField(TileCellViewModel tileCellViewModel)
        {
            // Needs either an upload time or a non-empty status; when both exist, the time wins
            // and is formatted with the general short date and time pattern.
            if (!tileCellViewModel.UploadedOn.HasValue && !tileCellViewModel.UploadedStatus.HasValue()) return;

            var uploadedOnValue = tileCellViewModel.UploadedOn.HasValue
                ? tileCellViewModel.UploadedOn.Value.ToString("g")
                : tileCellViewModel.UploadedStatus;
            // A temporary date-typed field model, built so CreateDisplayLabel can be reused.
            var uploadedOnField = new TileFieldModel
            {
                FormFieldType = (int)RoamFormFieldType.Date,
                Label = AppResources.UploadedOn,
                Value = uploadedOnValue
            };
            Children.Add(CreateDisplayLabel(uploadedOnField));
            Children.Add(CreateValueLabel(uploadedOnField.Value, false));
        }

        private static Label CreateDisplayLabel(TileFieldModel fieldModel, bool addMargin = true, TextAlignment textAlignment = TextAlignment.Start)
        {
            var displayLabel = new Label
            {
                Text = fieldModel.Label,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = RobotoFont.Regular,
                FontSize = CellStyles.FieldLabelFontSize,
                HorizontalTextAlignment = textAlignment,
                TextColor = CellStyles.FieldLabelTextColor,
                TextTransform = TextTransform.Uppercase
            };
            // The top margin separates a label from the value above it; header labels skip it.
            if (addMargin)
                displayLabel.Margin = new Thickness(0, 10, 0, 0);

            return displayLabel;
        }

        private static Label CreateValueLabel(string textValue, bool isText = false,
            TextAlignment textAlignment = TextAlignment.Start)
        {
            var valueLabel = new CustomLabel()
            {
                Text = textValue.DefaultIfEmpty(EmptyValuePlaceholder),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = RobotoFont.Regular,
                FontSize = CellStyles.FieldValueFontSize,
                HorizontalTextAlignment = textAlignment,
                TextColor = CellStyles.FieldValueTextColor
            };

            // Text fields may wrap to two lines; other values stay on one truncated line.
            if (isText)
            {
                valueLabel.MaxLines = 2;
            }

            return valueLabel;
        }

        private Xamarin.Forms.View CreateFormTitleLabel(string formName)
        {
            return new Label
            {
                Text = formName,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = RobotoFont.Regular,
                FontSize = CellStyles.FieldLabelFontSize,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = CellStyles.FieldLabelTextColor,
                TextTransform = TextTransform.Uppercase
            };
        }

        private Xamarin.Forms.View CreateAutoNumberLabel(string autoNumberValue)
        {
            return new CustomLabel()
            {
                Text = autoNumberValue.DefaultIfEmpty(EmptyValuePlaceholder),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = RobotoFont.Bold,
                FontSize = CellStyles.FieldValueFontSize,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = CellStyles.TitleTextColor
            };
        }
    }
}
