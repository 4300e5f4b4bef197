/*
 * Shows the field model's templates as a list and lets the user switch the selected template by
 * tapping a row, but only when the element is editable. The list is built lazily on the first
 * request for the page's element view and then reused. When a switch would replace existing data,
 * the user confirms once per showing of the page, and `OnShow` clears that confirmation. A
 * confirmed switch deletes the old questionnaire's photos, sets `RefreshSelection` on the old and
 * new templates, and re-parses the questionnaire data from the new template's JSON.
 */
using Roam.Data;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Services;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBased
{
    public class TemplateSelectFieldPage<TDataModel> : BaseFieldPage<QuestionnaireFieldModel<TDataModel>>
        where TDataModel : TemplateBasedDataModel, new()
    {
        private ListView _listView;
        /// <summary>
        /// Set only when the user accepts the replace prompt, so later taps in the same showing
        /// switch templates without asking again; a "No" leaves it false and the next tap asks
        /// again.
        /// </summary>
        private bool _alreadyPrompted = false;

        public TemplateSelectFieldPage(string formName, AlvovexRecordValue value, bool isElementEditable)
            : base(formName, value, isElementEditable)
        { }

        private void InitialiseLayout()
        {
            // Each row's data is one of `FieldModel.Templates`, and the whole list is bound to the
            // field model.
            _listView = new CustomListView { BindingContext = FieldModel, HasUnevenRows = true, Margin = new Thickness(20, 0) }
                               .Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(FieldModel.Templates));

            _listView.ItemTemplate = new DataTemplate(() =>
            {
                var imageSelected = new Image();
                // The converter receives the field model as well as the row's `UniqueId`, so the
                // image can depend on which template the model currently holds.
                imageSelected.SetBinding(Image.SourceProperty, 
                                         nameof(TemplateBasedDataModel.UniqueId), 
                                         converter: new SelectedListItemConverter(FieldModel));
                
                var labelName = new Label { VerticalTextAlignment = TextAlignment.Center };
                labelName.SetBinding(Label.TextProperty, nameof(TemplateBasedDataModel.Name));

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(0, 5),
                        Orientation = StackOrientation.Horizontal,
                        Children = { imageSelected, labelName }
                    }
                };
            });
            
            //Item selected event handler
            _listView.ItemTapped += async (sender, e) =>
            {
                // Check if the questionnaire is editable and then continue with the selection
                if (ElementEditable())
                {
                    var selectedValue = (TDataModel)e.Item;

                    // Tapping the template that is already selected changes nothing.
                    if (!selectedValue.Equals(FieldModel.SelectedTemplate))
                    {
                        // Kept before `SelectedTemplate` is overwritten so the previous template
                        // can still be flagged afterwards.
                        var oldValue = FieldModel.SelectedTemplate;

                        var confirmed = true;
                        // Prompt only if data would be lost and the user has not already accepted
                        // during this showing; with no existing value, `confirmed` stays true and
                        // the switch goes ahead.
                        if (FieldModel.HasValue() && !_alreadyPrompted)
                        {
                            var fieldName = FieldModel.RecordValue.Field.Name;
                            confirmed = await ParentFormPage.DisplayAlert(title: fieldName,
                                                                          message: AppResources.QuestionnaireReplaceConfirmation,
                                                                          accept: AppResources.Yes,
                                                                          cancel: AppResources.No);
                            if (confirmed)
                            {
                                _alreadyPrompted = true;
                            }
                        }

                        if (confirmed)
                        {
                            FieldModel.SelectedTemplate = selectedValue;

                            if (null != oldValue)
                            {
                                // Must run before `QuestionnaireData` is replaced below, because
                                // it reads the old questionnaire's data to find the photos to
                                // delete.
                                App.DB.DeleteQuestionnairePhotos(FieldModel.QuestionnaireData);
                                oldValue.RefreshSelection = true;
                            }

                            // A fresh parse of the template JSON, so any answers held in the
                            // previous data are discarded.
                            FieldModel.QuestionnaireData = JObject.Parse(selectedValue.Template);
                            FieldModel.SelectedTemplate.RefreshSelection = true;
                        }
                    }
                }

                ((ListView)sender).SelectedItem = null;
            };
        }

        /// <summary>
        /// The first call builds the list; every later call returns that same instance.
        /// </summary>
        public override Xamarin.Forms.View FormElementPageElementView()
        {
            if (_listView == null)
                InitialiseLayout();

            return _listView;
        }

        protected override void OnShow()
        {
            base.OnShow();
            // `FieldModel` may be null here, hence the conditional call.
            FieldModel?.OnShow();

            //resetting the bool prompt, so that the user gets prompted again when the taps the entire view.
            _alreadyPrompted = false;
        }
    }
}
