/*
 * Builds a modal page for editing one form field: a subclass supplies the editing view, and this
 * base puts it under a header bar inside a FieldContentPage. The layout and the page are both
 * built lazily on first access and cached. Header buttons go either to the bindable Save or Clear
 * commands when these are set, or to default handling. The default handling writes or clears the
 * model, refreshes validation, clears dynamic child fields through ParentFormPage and pops the
 * modal. Saving, clearing and validation all use FieldModel, which only Initialise sets, and
 * ForcePageRefresh drops both cached views so that later access rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;

using Roam.Services;
using Roam.View.Controls;

using Xamarin.Forms;

using Roam.Data.Model;
using Roam.Utils;

namespace Roam.View.Pages.Fields
{
    /// <summary>
    /// Base class for pages which provide editing capability for FormField values.
    /// </summary>
    public abstract class BaseFieldPage<TModel> : BindableObject,
        IBaseFieldPage,
        IParentElementPage where TModel : BaseFieldModel
    {

        /// <summary>
        /// When bound, this command replaces the default save-and-close handling of the OK button.
        /// </summary>
        public static BindableProperty SaveCommandProperty = BindableProperty.Create(propertyName: nameof(SaveCommand),
                                                                           returnType: typeof(ICommand),
                                                                           declaringType: typeof(BaseFieldPage<TModel>),
                                                                           defaultValue: default(ICommand),
                                                                           defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty ClearCommandProperty = BindableProperty.Create(propertyName: nameof(ClearCommand),
                                                                                   returnType: typeof(ICommand),
                                                                                   declaringType: typeof(BaseFieldPage<TModel>),
                                                                                   defaultValue: default(ICommand),
                                                                                   defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Extra header buttons, read only while the header is built, so a later change shows only
        /// after ForcePageRefresh.
        /// </summary>
        public static BindableProperty ActionButtonsProperty = BindableProperty.Create(nameof(ActionButtons),
                                                                                  typeof(IEnumerable<ActionButton>),
                                                                                       typeof(BaseFieldPage<TModel>),
                                                                                  default(IEnumerable<ActionButton>),
                                                                                  BindingMode.TwoWay);

        protected readonly INavigationService NavigationService;
        private readonly AlvovexFormField _formField;
        /// <summary>
        /// Chooses the header layout: the clear and OK pair when true, a single OK-style button
        /// when false.
        /// </summary>
        private readonly bool _isElementEditable;
        protected readonly string FormName;

        private Layout _content;
        private ContentPage _contentPage;

        public abstract Xamarin.Forms.View FormElementPageElementView();

        public ICommand SaveCommand
        {
            get { return (ICommand)GetValue(SaveCommandProperty); }
            set { SetValue(SaveCommandProperty, value); }
        }

        public ICommand ClearCommand
        {
            get { return (ICommand)GetValue(ClearCommandProperty); }
            set { SetValue(ClearCommandProperty, value); }
        }

        public IEnumerable<ActionButton> ActionButtons
        {
            get { return (IEnumerable<ActionButton>)GetValue(ActionButtonsProperty); }
            set { SetValue(ActionButtonsProperty, value); }
        }

        protected virtual string FieldClearConfirmationMessage => AppResources.FieldClearConfirmation;

        public FormPage ParentFormPage { get; set; }

        /// <summary>
        /// Gets or sets a cached copy of the FormModel used by the parent FormPage
        /// This is needed so that we can manipulate the field values
        /// </summary>
        protected TModel FieldModel { get; private set; }

        /// <summary>
        /// When no navigation service is passed, one is resolved from the application container.
        /// </summary>
        protected BaseFieldPage(string formName, AlvovexFormField formField, bool isElementEditable, INavigationService navigationService = null)
        {
            FormName = formName;
            _formField = formField;
            _isElementEditable = isElementEditable;
            NavigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
        }
        
        /// <summary>
        /// Passes no navigation service to the main constructor, so the service always comes from
        /// the container.
        /// </summary>
        protected BaseFieldPage(string formName, AlvovexRecordValue recordValue, bool isElementEditable)
            : this(formName, recordValue.Field, isElementEditable)
        {

        }

        /// <summary>
        /// Initialise with the form model to provide Data Context for providing and changes
        /// </summary>
        /// <param name="fieldModel">ValueObject containing Property changed events</param>
        public void Initialise(TModel fieldModel)
        {
            // Sets both the cached model and the binding context, so bindings in the subclass view
            // resolve against the same object that save and clear act on.
            FieldModel = fieldModel;
            BindingContext = fieldModel;
        }

        protected Layout ElementContent
        {
            get
            {
                // Builds the layout on first read; assigning null makes the next read build it
                // again.
                return _content ?? (_content = PrepareContent());
            }
            set { _content = value; }
        }

        private Layout PrepareContent()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Star }
                }
            };

            // The header takes row 0 by default, which sizes to its content, while the subclass
            // view in row 1 fills the remaining height.
            grid.Children.Add(Header());
            grid.Children.Add(FormElementPageElementView().SetGridRow(1));

            return grid;
        }

        public Layout ElementIntro => new StackLayout();

        private Xamarin.Forms.View Header()
        {
            var isEditable = ElementEditable();
            // When editable, the left button clears; otherwise the left button confirms and
            // closes, and no right button is added.
            var tapCommand = isEditable ? new DebouncedCommand( async tcs => await ClearButtonClicked(tcs))
                                        : new DebouncedCommand( async tcs => await OkButtonClicked(tcs));
            var icon = isEditable ? "\uE912" : "\uE900";

            var header = new NavBar(_formField.Name,
                                    icon,
                                    tapCommand,
                                    Color.White,
                                    12);

            if (ActionButtons != null)
            {
                foreach (var actionButton in ActionButtons)
                {
                    header.AddActionButton(actionButton.Icon, actionButton.Command, actionButton.IconSize);
                }
            }

            // Editable pages get a confirm button on the right, after any ActionButtons.
            if (isEditable)
            {
                var rightTapCommand = new DebouncedCommand( async tcs => await OkButtonClicked(tcs));
                header.AddActionButton("\uE925", rightTapCommand, 32);
            }

            return header;
        }

        public ContentPage ElementContentPage
        {
            get
            {
                if (_contentPage == null)
                {
                    // The page reuses ElementContent, so both caches must be reset together, as
                    // ForcePageRefresh does.
                    _contentPage = new FieldContentPage(async () => await OnBackButtonPressed())
                    {
                        Title = FormName,
                        Content = ElementContent
                    };

                    // Each appearance of the page calls OnShow, which forwards to the model if one
                    // is set.
                    _contentPage.Appearing += (sender, e) => OnShow();

                    _contentPage.SetUseIosSafeArea(true);
                }

                return _contentPage;
            }
            protected set { _contentPage = value; }
        }

        protected virtual async Task OnBackButtonPressed()
        {
            await NavigationService.PopModalAsync(true);
        }

        /// <summary>
        /// The tcs handed in by DebouncedCommand is completed once the work is done.
        /// </summary>
        protected async Task OkButtonClicked(TaskCompletionSource<bool> tcs)
        {
            // With a SaveCommand the page stays open, and closing it is left to the command.
            if (SaveCommand != null)
            {
                SaveCommand.Execute(null);
                tcs.SetResult(true);
            }
            else
            {
                // A read-only field is not saved, but its validation is still refreshed before the
                // modal is popped.
                if (ElementEditable())
                {
                    SaveFieldValue();
                }
                UpdateModelValidationState();

                await NavigationService.PopModalAsync(true);
                tcs.SetResult(true);
            }
        }

        /// <summary>
        /// With no ClearCommand, the user confirms through an alert shown on ParentFormPage, so
        /// that property must be set first.
        /// </summary>
        protected async Task ClearButtonClicked(TaskCompletionSource<bool> tcs)
        {
            if (ClearCommand != null)
            {
                ClearCommand.Execute(null);
                tcs.SetResult(true);
            }
            else
            {
                if (await ParentFormPage.DisplayAlert(AppResources.Clear, FieldClearConfirmationMessage, AppResources.Yes, AppResources.No))
                {
                    ClearElementValue();
                    UpdateModelValidationState();

                    await NavigationService.PopModalAsync(true);
                }

                // The tcs is completed whether or not the user confirmed, so the button becomes
                // usable again after a cancel.
                tcs.SetResult(true);
            }
        }

        /// <summary>
        /// Every dynamic child field of this field is cleared on the parent form by its UniqueId,
        /// and this runs after each default save or clear.
        /// </summary>
        protected void ClearDynamicChildFields()
        {
            var childFields = _formField.GetDynamicChildFields();

            foreach (var childField in childFields)
            {
                ParentFormPage.ClearFormField(childField.UniqueId);
            }
        }

        public bool ElementEditable()
        {
            return _isElementEditable;
        }

        protected void UpdateModelValidationState()
        {
            // Passes false to the model's validation update, in the same way for both the save
            // path and the clear path.
            FieldModel.UpdateValidationStateAndDisplayErrors(false);
        }

        protected virtual void ClearElementValue()
        {
            FieldModel.ClearFieldValue();
            // The view is rebuilt after clearing, so a later display shows the cleared value
            // rather than the cached layout.
            ForcePageRefresh();
            ClearDynamicChildFields();
        }

        /// <summary>
        /// Drops the cached layout and page; the next read of ElementContentPage creates a new
        /// FieldContentPage with a new header and editing view.
        /// </summary>
        public void ForcePageRefresh()
        {
            ElementContent = null;
            ElementContentPage = null;
        }

        protected virtual void OnShow()
        {
            FieldModel?.OnShow();
        }

        /// <summary>
        /// Public so callers can save without the OK button; it saves even when the field is not
        /// editable, unlike the OK path.
        /// </summary>
        public void SaveFieldValue()
        {
            FieldModel.SaveFieldValue();
            ClearDynamicChildFields();
        }
    }

    /// <summary>
    /// A content page that hands the hardware back button to a supplied action.
    /// </summary>
    public class FieldContentPage : ContentPage
    {
        public Action OnBackButtonPressedAction { get; }

        public FieldContentPage(Action onBackButtonPressedAction)
        {
            // A null action throws at once, because OnBackButtonPressed invokes it without a
            // check.
            OnBackButtonPressedAction = onBackButtonPressedAction ?? throw new ArgumentNullException(nameof(OnBackButtonPressedAction));
        }

        protected override bool OnBackButtonPressed()
        {
            OnBackButtonPressedAction.Invoke();
            // Returning true marks the back press as handled, so the platform skips its own back
            // navigation and the action decides what happens.
            return true;
        }
    }
}
