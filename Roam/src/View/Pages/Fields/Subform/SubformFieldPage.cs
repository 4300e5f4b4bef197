/*
 * Field page for a subform: it lists the SubformFieldModel's Records, shows a no-records footer
 * when the list is empty, and binds the page's action buttons to the model's add button. Tapping a
 * row sets SelectedRecord, which opens that record. Clearing the field asks a discard-changes
 * question and then deletes or restores every child record.
 */
using Roam.Data.Model;
using Roam.Utils;
using Roam.View.Cells;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Subform
{
    public class SubformFieldPage : BaseFieldPage<SubformFieldModel>
    {
        protected override string FieldClearConfirmationMessage => AppResources.DiscardChangesQuestion;

        public SubformFieldPage(string formName, AlvovexRecordValue value, bool isElementEditable) : base(formName, value, isElementEditable)
        {
            // The path string must match the model's ActionButtons property, or the add button
            // never appears.
            this.Bind(ActionButtonsProperty, "ActionButtons");
        }

        protected override void ClearElementValue()
        {
            FieldModel.DeleteRecords();
        }

        /// <summary>
        /// SelectedItem is bound two-way so the model's always-null getter resets the selection
        /// after each tap.
        /// </summary>
        public override Xamarin.Forms.View FormElementPageElementView()
        {
            return new CustomListView
            {
                BindingContext = BindingContext,
                Margin = new Thickness(0, 18, 0, 0),
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(SubformViewCell)),
                Footer = GetFooterView()
            }
                .Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(SubformFieldModel.Records))
                .Bind(ListView.SelectedItemProperty, nameof(SubformFieldModel.SelectedRecord), BindingMode.TwoWay);
        }

        /// <summary>
        /// The label is visible only while DisplayFooter is true, which means a loaded but empty
        /// list.
        /// </summary>
        private Xamarin.Forms.View GetFooterView()
        {
            return new Label
            {
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 16,
                FontFamily = Font.RobotoFont.Light,
                Text = AppResources.NoRecordsToDisplay
            }.Bind(VisualElement.IsVisibleProperty, nameof(SubformFieldModel.DisplayFooter));
        }
    }
}
