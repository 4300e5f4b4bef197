/*
 * Lists the related records with a SubformViewCell for each row. The rows are bound to the page
 * model's Records, and the selected row is bound two-way to SelectedRecord, so a tap updates the
 * model and a model change highlights a row.
 */
using Roam.Data.Model.Templates;
using Roam.Font;
using Roam.Utils;
using Roam.View.Cells;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Questions.RelatedRecords
{
    public class RelatedRecordsPage<TDataModel> : BaseNavigationPage where TDataModel : TemplateBasedDataModel, new()
    {
        protected override Xamarin.Forms.View PageView()
        {
            BackgroundColor = Color.White;

            return new CustomListView
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = new DataTemplate(typeof(SubformViewCell)),
                    Footer = GetFooterView()
                }
                .Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(RelatedRecordsPageModel<TDataModel>.Records))
                .Bind(ListView.SelectedItemProperty, nameof(RelatedRecordsPageModel<TDataModel>.SelectedRecord), BindingMode.TwoWay);
        }

        Xamarin.Forms.View GetFooterView()
        {
            // The no-records label sits below the list and shows only while the model's
            // DisplayFooter is true, so it appears alongside an empty list instead of under real
            // rows.
            return new Label
            {
                Margin = new Thickness(20, 10, 0, 0),
                FontSize = 16,
                FontFamily = RobotoFont.Light,
                Text = AppResources.NoRecordsToDisplay
            }.Bind(VisualElement.IsVisibleProperty, nameof(RelatedRecordsPageModel<TDataModel>.DisplayFooter));
        }
    }
}
