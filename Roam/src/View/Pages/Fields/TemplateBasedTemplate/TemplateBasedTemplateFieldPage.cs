/*
 * Builds the list from which a template field's value is picked, using the field model as the
 * binding context. Each row binds a label to the template's name property and an image to its id
 * property through a SelectedListItemConverter given the field model. Subclasses name these
 * properties through three strings, which must be set before FormElementPageElementView first
 * builds the list. A tap while the element is editable changes the model's selection, and each tap
 * then clears the list's own selected item.
 */
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.TemplateBasedTemplate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Roam.View.Pages.Fields.TemplateBasedTemplate
{
    public abstract class TemplateBasedTemplateFieldPage<TFieldModel, UDataModel> : BaseFieldPage<TFieldModel>
        where TFieldModel : TemplateBasedTemplateFieldModel<UDataModel> where UDataModel : TemplateBasedDataModel, new ()
    {
        public TemplateBasedTemplateFieldPage(string formName, AlvovexRecordValue value, bool isElementEditable) : base(formName,value,isElementEditable)
        {
        }

        /// <summary>
        /// Name of the data-model property shown in each row's label.
        /// </summary>
        protected string DataModelTemplateNameProp { get; set; }
        protected string DataModelTemplateIDProp { get; set; }
        /// <summary>
        /// Name of the field-model property bound as the list's items source.
        /// </summary>
        protected string FieldModelTemplateTemplatesProp{ get; set; }

        private ListView _listView;
        private void InitialiseLayout()
        {

            _listView = new CustomListView
            {
                BindingContext = FieldModel,
                HasUnevenRows = true,
                Margin = new Thickness(20, 0),
                ItemTemplate = new DataTemplate((() =>
                {
                    var label = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    // The template factory runs for each row, so the property name is read when
                    // rows are created.
                    label.SetBinding(Label.TextProperty, DataModelTemplateNameProp);

                    var image = new Image();
                    image.SetBinding(
                        Image.SourceProperty,
                        new Binding(DataModelTemplateIDProp,
                            converter: new SelectedListItemConverter(FieldModel)));

                    return new ViewCell
                    {
                        View = new StackLayout { Padding = new Thickness(0, 5), Orientation = StackOrientation.Horizontal, Children = { image, label } }
                    };
                }))
            };

            // ItemsSource is resolved against FieldModel, so replacing Templates in OnShow
            // refreshes the rows through the property-change notification.
            _listView.Bind(ItemsView<Cell>.ItemsSourceProperty, FieldModelTemplateTemplatesProp);

            _listView.ItemTapped += (sender, e) =>
            {
                if (ElementEditable())
                {
                    // The previous selection is kept so it can be flagged with RefreshSelection
                    // after the change.
                    var currentSelectedTemplate = FieldModel.SelectedTemplate;

                    var selectedTemplate = (UDataModel)e.Item;
                    FieldModel.SelectedTemplate = selectedTemplate;

                    // The previous template is skipped when nothing was selected before this tap.
                    if (currentSelectedTemplate != null)
                        currentSelectedTemplate.RefreshSelection = true;
                    FieldModel.SelectedTemplate.RefreshSelection = true;
                    
                }
                ((ListView)sender).SelectedItem = null;
            };
        }

        public override Xamarin.Forms.View FormElementPageElementView()
        {
            // The list is built on the first call, and later calls return the same instance.
            if (_listView == null)
                InitialiseLayout();
            return _listView;
        }

        protected override void OnShow()
        {
            base.OnShow();
            // Reloads the model's templates after the base page has shown.
            FieldModel?.OnShow();
        }
    }
}
