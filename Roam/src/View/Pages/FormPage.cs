/*
 * Builds a FormModel from its arguments and renders every section and field once, hidden ones
 * included. The result is a grid with a fixed header, a scrolling body and a submit button. Render
 * maps each section and field model to its view, and later visibility changes only flip IsVisible
 * through these maps instead of rebuilding. FormModel.UpdateVisibility raises VisibilityChanged,
 * and this page applies it. When values of a record from the server arrive, the model builds new
 * field models, so the page renders again. Fields with a page of their own get a command that
 * creates that page on first use and pushes it modally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Roam.Data.Model;
using Roam.Font;
using Roam.Services;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Attachments;
using Roam.View.Pages.Fields.Date;
using Roam.View.Pages.Fields.Default;
using Roam.View.Pages.Fields.DisplayText;
using Roam.View.Pages.Fields.File;
using Roam.View.Pages.Fields.Location;
using Roam.View.Pages.Fields.Lookup;
using Roam.View.Pages.Fields.Matrix;
using Roam.View.Pages.Fields.MultiLookup;
using Roam.View.Pages.Fields.Number;
using Roam.View.Pages.Fields.Signature;
using Roam.View.Pages.Fields.Subform;
using Roam.View.Pages.Fields.TemplateBased;
using Roam.View.Pages.Fields.TemplateBasedTemplate;
using Roam.View.Pages.Fields.Text;
using Roam.View.Pages.Fields.Time;
using Serilog;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// Shows a record of a form section by section, one view per field, and saves, submits or
    /// discards it. Fields with a page of their own open it modally.
    /// </summary>
    public class FormPage : BaseContentPage
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Filled by Render for every field model of every section. UpdateVisibility walks it to
        /// show or hide each field view.
        /// </summary>
        private readonly Dictionary<BaseFieldModel, Xamarin.Forms.View> _fieldViews = new Dictionary<BaseFieldModel, Xamarin.Forms.View>();
        /// <summary>
        /// Its keys are the Model.Sections of the last Render, and ScrollToAsync looks up the
        /// target view here.
        /// </summary>
        private readonly Dictionary<FormSectionModel, Xamarin.Forms.View> _sectionViews = new Dictionary<FormSectionModel, Xamarin.Forms.View>();
        /// <summary>
        /// Replaced on every Render. ScrollToAsync uses the one currently shown.
        /// </summary>
        private ScrollView _scrollView;

        public FormModel Model { get; }

        public FormPage(AlvovexForm form, AlvovexRecord record, bool isNewRecord = false,
            IEnumerable<AlvovexRecordValidationError> validationErrors = null, bool isReadOnly = false)
        {
            _navigationService = App.IocContainer.Resolve<INavigationService>();
            // The model's constructor already calls its own UpdateVisibility before the handler
            // below exists. So the page applies visibility itself after rendering.
            Model = new FormModel(form, record, isNewRecord, validationErrors, isReadOnly);
            BindingContext = Model;
            // Every later show or hide in the model, such as after a saved value, is mirrored onto
            // the views through this handler.
            Model.VisibilityChanged += (sender, args) => UpdateVisibility();

            // Render creates every view visible, so UpdateVisibility must follow to hide the
            // sections and fields the model filtered out.
            Render();
            UpdateVisibility();
            // Not awaited. The page shows what it has now and redraws when the values arrive.
            LoadRecordValues();
        }

        /// <summary>
        /// A record opened from the server is drawn again once its values have arrived.
        /// </summary>
        private async void LoadRecordValues()
        {
            try
            {
                // False for a record that is not transient or already has values, and then nothing
                // is redrawn. True means the model replaced its sections and field models, and the
                // old views point at the old models.
                if (await Model.LoadRecordValues())
                {
                    // Render again because the views are bound to the field models that were just
                    // replaced.
                    Render();
                    UpdateVisibility();
                }
            }
            catch (Exception ex)
            {
                // A failed load is only logged, and the page keeps the render it already has.
                Log.Error(ex, ex.Message);
            }
        }

        private void Render()
        {
            // Cleared because a second Render comes after new field models were built. Old keys
            // would otherwise stay, and UpdateVisibility would keep touching views no longer
            // shown.
            _fieldViews.Clear();
            _sectionViews.Clear();
            BackgroundColor = Palette.Common.OffWhite;
            Title = Model.Name;

            // Close asks before discarding when the record can be saved. The page pops only if the
            // user agrees or there is nothing to discard.
            var header = new NavBar(Model.Name, Icons.Close, new DebouncedCommand(async tcs => await Model.Close(tcs)), Palette.Common.OffWhite, 10);
            if (Model.CanSave)
            {
                // Saving as a draft skips validation and closes the page. It is offered only when
                // the record can be saved.
                header.AddActionButton(Icons.Save, new DebouncedCommand(async tcs => await Model.SaveForm(tcs, true)), 24);
            }
            header.AddActionButton(Icons.Navigator, new DebouncedCommand(async tcs =>
            {
                // NavigatorPage gets both this page and the model, so it can work with this page's
                // sections and fields.
                await Navigation.PushModalAsync(new NavigatorPage(this, Model));
                tcs.SetResult(true);
            }), 24);

            var sections = new StackLayout { Padding = new Thickness(20, 0, 20, 20), Spacing = 10 };
            // Every section gets a view, even one hidden now, so that a later visibility change
            // only toggles it.
            foreach (var section in Model.Sections)
            {
                var sectionView = new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        new Label
                        {
                            Text = section.Name,
                            FontFamily = RobotoFont.Regular,
                            FontSize = 20,
                            TextColor = Palette.Common.TitleColor,
                            Margin = new Thickness(0, 15, 0, 5)
                        }
                    }
                };

                foreach (var fieldModel in section.Fields)
                {
                    // Each field decides for itself whether it can be edited, and that choice is
                    // fixed until the next Render.
                    var fieldView = CreateFieldView(fieldModel, fieldModel.ElementEditable());
                    _fieldViews[fieldModel] = fieldView;
                    sectionView.Children.Add(fieldView);
                }

                _sectionViews[section] = sectionView;
                sections.Children.Add(sectionView);
            }

            // Only the sections scroll. The header and submit rows are Auto-sized and the scroll
            // view takes the Star row between them.
            _scrollView = new ScrollView { Content = sections };

            var submitButton = new Button
            {
                Text = AppResources.Submit,
                TextColor = Color.White,
                BackgroundColor = Palette.Common.Accent500,
                FontSize = 17,
                HeightRequest = 56,
                CornerRadius = 5,
                Margin = new Thickness(20, 10),
                IsVisible = Model.CanSave,
                Command = new DebouncedCommand(async tcs => await Model.SaveForm(tcs, false))
            };

            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            grid.Children.Add(header, 0, 0);
            grid.Children.Add(_scrollView, 0, 1);
            grid.Children.Add(submitButton, 0, 2);

            Content = grid;
            // Keeps the header clear of the notch and the bottom bar on iOS.
            this.SetUseIosSafeArea(true);
        }

        private void UpdateVisibility()
        {
            foreach (var section in _sectionViews)
            {
                // The model sets IsVisible on each section from the section's visibility rule for
                // the current record.
                section.Value.IsVisible = section.Key.IsVisible;
            }

            foreach (var field in _fieldViews)
            {
                // A field inside a visible section can still be hidden, when its dynamic layout is
                // not named by any chosen lookup value.
                field.Value.IsVisible = Model.IsFieldVisible(field.Key);
            }
        }

        public Task ScrollToAsync(FormSectionModel section, bool animated)
        {
            // ScrollToPosition.Start puts the section's title label at the top of the visible
            // area.
            return _scrollView.ScrollToAsync(_sectionViews[section], ScrollToPosition.Start, animated);
        }

        public void ClearFormField(string fieldUniqueId)
        {
            Model.ClearFormField(fieldUniqueId);
        }

        protected override bool OnBackButtonPressed()
        {
            // Passing null is fine because FormModel completes tcs only through null-conditional
            // calls. Returning true stops the platform from popping the page; Close pops it itself
            // once the user agrees, or at once when nothing can be discarded.
            Model.Close(null);
            return true;
        }

        /// <summary>
        /// Builds the view of a field type, bound to its model. Values are written back when the
        /// control loses focus; fields with a page of their own open it when tapped.
        /// </summary>
        private Xamarin.Forms.View CreateFieldView(BaseFieldModel model, bool editable)
        {
            // Cases are tried from top to bottom, so a model type matching two cases gets the view
            // of the earlier one. Any field model that matches none gets a plain text view bound
            // to DefaultFieldModel.Value.
            switch (model)
            {
                case TextFieldModel text:
                    // IsMemo makes the text view multi-line. The value is bound two-way, so edits
                    // flow back into TextValue.
                    return Bind(new TextFieldContent(editable, true, text.IsMemo), model)
                        .Bind(TextFieldContent.TextValueProperty, nameof(TextFieldModel.TextValue), BindingMode.TwoWay);
                case DateFieldModel _:
                    return Bind(new DateFieldContent(editable), model)
                        .Bind(DateFieldContent.DateValueProperty, nameof(DateFieldModel.DateValue), BindingMode.TwoWay);
                case TimeFieldModel _:
                    return Bind(new TimeFieldContent(editable), model)
                        .Bind(TimeFieldContent.TimeValueProperty, nameof(TimeFieldModel.TimeValue), BindingMode.TwoWay);
                case NumberFieldModel _:
                    return Bind(new NumberFieldContent(editable), model)
                        .Bind(NumberFieldContent.NumberValueProperty, nameof(NumberFieldModel.NumberValue), BindingMode.TwoWay);
                case LookupFieldModel _:
                    // The list shows each lookup value's Label, and the selection is written back
                    // two-way to SelectedValue. FocusCommand runs when the control gets focus.
                    return Bind(new LookupFieldContent<AlvovexLookupValue>(editable, nameof(AlvovexLookupValue.Label)), model)
                        .Bind(LookupFieldContent<AlvovexLookupValue>.ItemsSourceProperty, nameof(LookupFieldModel.LookupValues))
                        .Bind(LookupFieldContent<AlvovexLookupValue>.SelectedValueProperty, nameof(LookupFieldModel.SelectedValue), BindingMode.TwoWay)
                        .Bind(BaseFieldContent.FocusedCommandProperty, nameof(LookupFieldModel.FocusCommand));
                case LocationFieldModel _:
                    // The location view only shows the address and pin. Changes go through
                    // TappedCommand, not a two-way binding.
                    return Bind(new LocationFieldContent(editable), model)
                        .Bind(LocationFieldContent.AddressProperty, nameof(LocationFieldModel.Address))
                        .Bind(LocationFieldContent.PinPositionProperty, nameof(LocationFieldModel.PinPosition))
                        .Bind(BaseFieldContent.TappedCommandProperty, nameof(LocationFieldModel.TappedCommand));
                case AttachmentsFieldModel _:
                    return Bind(new AttachmentsFieldContent(editable), model)
                        .Bind(AttachmentsFieldContent.DisplayValueProperty, nameof(AttachmentsFieldModel.DisplayValue))
                        .Bind(AttachmentsFieldContent.AttachmentsProperty, nameof(AttachmentsFieldModel.Attachments))
                        .Bind(AttachmentsFieldContent.AttachmentSelectedCommandProperty, nameof(AttachmentsFieldModel.AttachmentSelectedCommand))
                        .Bind(AttachmentsFieldContent.DeleteAttachmentCommandProperty, nameof(AttachmentsFieldModel.DeleteAttachmentCommand))
                        .Bind(AttachmentsFieldContent.TakePhotoCommandProperty, nameof(AttachmentsFieldModel.TakePhotoCommand))
                        .Bind(AttachmentsFieldContent.PickPhotosCommandProperty, nameof(AttachmentsFieldModel.PickPhotosCommand))
                        .Bind(AttachmentsFieldContent.PickFilesCommandProperty, nameof(AttachmentsFieldModel.PickFilesCommand))
                        .Bind(AttachmentsFieldContent.ShowNoAttachmentsMessageProperty, nameof(AttachmentsFieldModel.ShowNoAttachmentsMessage))
                        .Bind(AttachmentsFieldContent.AttachmentMaxReachedProperty, nameof(AttachmentsFieldModel.AttachmentMaxReached))
                        .Bind(AttachmentsFieldContent.IsBusyProperty, nameof(AttachmentsFieldModel.IsBusy));
                case FileFieldModel _:
                    // The display value is the nested path Attachment.FileName, so it follows when
                    // the model replaces its Attachment. Tapping runs the model's
                    // PickPhotosCommand.
                    return Bind(new FormFieldContent(false, editable), model)
                        .Bind(FormFieldContent.DisplayValueProperty, $"{nameof(FileFieldModel.Attachment)}.{nameof(FileAttachment.FileName)}")
                        .Bind(BaseFieldContent.TappedCommandProperty, nameof(FileFieldModel.PickPhotosCommand));
                case SignatureFieldModel signature:
                    // Not passed through Bind. The signature view does its own binding in
                    // BindToModel and has no UnfocusedCommand.
                    var signatureContent = new SignatureFieldContent(editable);
                    signatureContent.BindToModel(signature);
                    return signatureContent;
                case DisplayTextFieldModel _:
                    // A Header field gets the header styling. The label is set once from FieldName
                    // and not bound, so it does not follow later changes.
                    return new DisplayTextFieldContent(model.RecordValue.Field.FieldType == RoamFormFieldType.Header) { LabelText = model.FieldName };
                case MatrixFieldModel _:
                    // Only the binding context is set. The matrix view binds its own properties to
                    // the model.
                    return new MatrixFieldContent(editable) { BindingContext = model };
                case SubformFieldModel subform:
                    // Subform, multi-lookup and the two template field types show a display value
                    // and open their own page through PageRow.
                    return PageRow(model, editable, () => new SubformFieldPage(Model.Name, model.RecordValue, editable), subform);
                case MultiLookupFieldModel multiLookup:
                    return PageRow(model, editable, () => new MultiLookupFieldPage(Model.Name, model.RecordValue.Field, editable), multiLookup);
                case QuestionnaireTemplateFieldModel questionnaireTemplate:
                    return PageRow(model, editable, () => new QuestionnaireTemplateFieldPage(Model.Name, model.RecordValue, editable), questionnaireTemplate);
                case WalkthroughTemplateFieldModel walkthroughTemplate:
                    return PageRow(model, editable, () => new WalkthroughTemplateFieldPage(Model.Name, model.RecordValue, editable), walkthroughTemplate);
                case WalkthroughFieldModel walkthrough:
                    // Tapping opens the template picker rather than a PageRow page.
                    // CanChangeQuestionnaire tells the view whether another walkthrough may be
                    // picked.
                    return Bind(new WalkthroughFieldContent(editable, walkthrough.CanChangeQuestionnaire()), model)
                        .Bind(TemplateBasedFieldContent<AlvovexWalkthroughTemplate>.DisplayValueProperty, nameof(BaseFieldModel.FormDisplayValue))
                        .Apply(c => c.TappedCommand = OpenPageCommand(() => new TemplateSelectFieldPage<AlvovexWalkthroughTemplate>(Model.Name, model.RecordValue, editable), walkthrough));
                case QuestionnaireFieldModel<AlvovexQuestionnaireTemplate> questionnaire:
                    // Besides the picker on tap, the questionnaire view lists the model's sections
                    // and passes a tapped one to SectionSelectedCommand.
                    return Bind(new QuestionnaireFieldContent(editable, questionnaire.CanChangeQuestionnaire()), model)
                        .Bind(TemplateBasedFieldContent<AlvovexQuestionnaireTemplate>.DisplayValueProperty, nameof(BaseFieldModel.FormDisplayValue))
                        .Bind(QuestionnaireFieldContent.QuestionnaireSectionsProperty, nameof(QuestionnaireFieldModel<AlvovexQuestionnaireTemplate>.QuestionnaireSections))
                        .Bind(QuestionnaireFieldContent.SectionSelectedCommandProperty, nameof(QuestionnaireFieldModel<AlvovexQuestionnaireTemplate>.SectionSelectedCommand))
                        .Apply(c => c.TappedCommand = OpenPageCommand(() => new TemplateSelectFieldPage<AlvovexQuestionnaireTemplate>(Model.Name, model.RecordValue, editable), questionnaire));
                default:
                    return Bind(new TextFieldContent(editable), model)
                        .Bind(TextFieldContent.TextValueProperty, nameof(DefaultFieldModel.Value), BindingMode.TwoWay);
            }
        }

        /// <summary>
        /// Binds what every field view shows: label, required and validation state, the
        /// read-only value and the icon.
        /// </summary>
        private static TContent Bind<TContent>(TContent content, BaseFieldModel model) where TContent : BaseFieldContent
        {
            // All bindings below resolve against the field model, and each content type adds its
            // own value bindings after this.
            content.BindingContext = model;
            content.IsActiveInReadOnlyMode = model.ActiveInReadOnlyMode();
            // Writes the field's value back to the model whenever the control loses focus.
            content.UnfocusedCommand = new Command(model.Save);
            return content
                .Bind(BaseFieldContent.LabelTextProperty, nameof(BaseFieldModel.FieldName))
                .Bind(BaseFieldContent.ShowRequiredIndicatorProperty, nameof(BaseFieldModel.IsInvalid))
                .Bind(BaseFieldContent.ShowValidationErrorProperty, nameof(BaseFieldModel.ShouldDisplayAsInvalid))
                .Bind(BaseFieldContent.ValidationErrorMessageProperty, nameof(BaseFieldModel.ValidationMessage))
                .Bind(BaseFieldContent.ReadOnlyValueProperty, nameof(BaseFieldModel.FormDisplayValue))
                .Bind(BaseFieldContent.IconProperty, nameof(BaseFieldModel.FieldIcon))
                .Bind(BaseFieldContent.IconSizeProperty, nameof(BaseFieldModel.FieldIconSize));
        }

        /// <summary>
        /// A row showing the display value that opens the field's page; in read-only mode only a
        /// field active in that mode opens it.
        /// </summary>
        private Xamarin.Forms.View PageRow<TModel>(BaseFieldModel model, bool editable, Func<BaseFieldPage<TModel>> createPage, TModel fieldModel)
            where TModel : BaseFieldModel
        {
            var command = OpenPageCommand(createPage, fieldModel);
            // FormFieldContent is built with the same flags as the file field row and shows only
            // the bound display value.
            return Bind(new FormFieldContent(false, editable), model)
                .Bind(FormFieldContent.DisplayValueProperty, nameof(BaseFieldModel.FormDisplayValue))
                .Apply(c =>
                {
                    // The same command serves both states, so a read-only field opens the same
                    // page instance as an editable one.
                    c.TappedCommand = command;
                    c.ReadOnlyTappedCommand = command;
                });
        }

        private ICommand OpenPageCommand<TModel>(Func<BaseFieldPage<TModel>> createPage, TModel fieldModel)
            where TModel : BaseFieldModel
        {
            // Captured by the command, so the field page is created on the first tap and reused on
            // later taps, keeping its state. A new Render makes new commands and so new pages.
            BaseFieldPage<TModel> page = null;
            return new DebouncedCommand(async tcs =>
            {
                if (page == null)
                {
                    page = createPage();
                    // Initialise and ParentFormPage are set only once, when the page is created,
                    // which lets the field page reach back to this form page.
                    page.Initialise(fieldModel);
                    page.ParentFormPage = this;
                }

                // The page pushed is the field page's ElementContentPage, not the BaseFieldPage
                // object itself.
                await _navigationService.PushModalAsync(page.ElementContentPage);
                // Completed only after the push has finished.
                tcs.SetResult(true);
            });
        }
    }
}
