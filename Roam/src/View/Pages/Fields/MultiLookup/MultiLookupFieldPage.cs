/*
 * Shows the field's choices in a list with a checkmark column. The page binds its ItemsSource to
 * the model's LookupValues, and the list, whose binding context is the page, binds to ItemsSource.
 * Whatever sets ItemsSource directly therefore feeds the same list. A tap clears the list
 * selection, then changes the tapped value's selection if the page is editable.
 */
using System.Collections.Generic;
using Roam.Data.Model;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.MultiLookup
{
    /// <summary>
    /// List page of lookup values with a tick on each chosen one; a tap picks or drops a value.
    /// Search binds its own items and save and clear commands; the form uses a field model.
    /// </summary>
    public class MultiLookupFieldPage : BaseFieldPage<MultiLookupFieldModel>
    {
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable<AlvovexLookupValue>), typeof(MultiLookupFieldPage));

        public IEnumerable<AlvovexLookupValue> ItemsSource
        {
            get { return (IEnumerable<AlvovexLookupValue>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public MultiLookupFieldPage(string formName, AlvovexFormField field, bool isElementEditable = true)
            : base(formName, field, isElementEditable)
        {
            // This binding resolves against the page's own binding context, normally the field
            // model.
            this.Bind(ItemsSourceProperty, nameof(MultiLookupFieldModel.LookupValues));
        }

        public override Xamarin.Forms.View FormElementPageElementView()
        {
            // The checkmark keeps its 24-unit width and only its opacity follows IsSelected, 1
            // when selected and 0 when not, so the labels stay aligned.
            var listView = new CustomListView
            {
                BindingContext = this,
                HasUnevenRows = true,
                Margin = new Thickness(20, 0),
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() => new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(0, 10),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new IconLabel { Text = Icons.Checkmark, TextColor = Palette.Common.Accent500, FontSize = 18, WidthRequest = 24 }
                                .Bind(VisualElement.OpacityProperty, nameof(AlvovexLookupValue.IsSelected), converter: new BoolConverter<double>(1, 0)),
                            new Label { FontFamily = RobotoFont.Light, FontSize = 17, VerticalTextAlignment = TextAlignment.Center }
                                .Bind(Label.TextProperty, nameof(AlvovexLookupValue.Label))
                        }
                    }
                })
            }.Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(ItemsSource));

            // The selected item is reset first, even on a read-only page, so a tapped row does not
            // stay highlighted.
            listView.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
                if (!ElementEditable() || !(e.Item is AlvovexLookupValue value)) return;

                // With a model, the tap goes through ToggleValue and its single-choice rule.
                // Without one, the value is flipped directly and no such rule applies.
                if (FieldModel != null)
                {
                    FieldModel.ToggleValue(value);
                }
                else
                {
                    value.IsSelected = !value.IsSelected;
                }
            };

            return listView;
        }
    }
}
