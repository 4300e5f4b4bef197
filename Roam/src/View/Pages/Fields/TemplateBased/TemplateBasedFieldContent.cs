using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Cells;
using Roam.View.Controls;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Roam.View.Pages.Questions;

namespace Roam.View.Pages.Fields.TemplateBased
{
    //The base class for all of the template based widgets
    public abstract class TemplateBasedFieldContent<TDataModel> : BaseFieldContent
        where TDataModel : TemplateBasedDataModel, new()
    {
        /// <summary>
        /// Defaults to null and flows one way, from the widget out to the bound label; the label
        /// converter turns a null or empty value into a single space.
        /// </summary>
        public static BindableProperty DisplayValueProperty = BindableProperty.Create(propertyName: "DisplayValue",
                                                                                      returnType: typeof(string),
                                                                                      declaringType: typeof(TemplateBasedFieldContent<TDataModel>),
                                                                                      defaultValue: default(string),
                                                                                      defaultBindingMode: BindingMode.OneWay);

        private bool _canChangeTemplate;

        /// <summary>
        /// Describes if the current widget is being used to select a template, or simply to display information.
        /// Because we can reuse a questionnaire module within another record, the widget when being re-used must
        /// simply display the questionnaire overview and not allow the re-selection of a questionnaire type.
        /// </summary>
        internal bool CanChangeTemplate
        {
            get => _canChangeTemplate;
            set
            {
                // Raises no change notification when the value is unchanged.
                if (_canChangeTemplate == value) return;

                _canChangeTemplate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The value displayed alongside the LabelText property. This displayed value is updated when a template is selected.
        /// </summary>
        public string DisplayValue
        {
            get => (string)GetValue(DisplayValueProperty);
            set => SetValue(DisplayValueProperty, value);
        }

        /// <summary>
        /// Method that returns the view associated with the widget.
        /// The method is implemented in the respective derived classes.
        /// </summary>
        /// <returns>The content view associated with a TemplateBasedFieldContent derived class</returns>
        protected abstract Xamarin.Forms.View GetFieldContentView();

        /// <summary>
        /// The layout is fixed at construction from canChangeTemplate, so changing
        /// CanChangeTemplate later does not rebuild it.
        /// </summary>
        public TemplateBasedFieldContent(bool isElementEditable, bool canChangeTemplate)
        {
            // Set first because GetFieldContentView in derived classes reads CanChangeTemplate
            // while the base constructor is still running.
            CanChangeTemplate = canChangeTemplate;

            // The negative spacing pulls the label, container and content view slightly closer
            // together than zero spacing would.
            var stack = new StackLayout { Spacing = -4 };

            var label = new Label { BindingContext = this, FontFamily = Font.RobotoFont.Regular, FontSize = 14 }.Bind(Label.TextProperty, nameof(LabelText));

            Xamarin.Forms.View templateBasedContentView;
            // In display-only reuse the bare label stands alone, and there is no FieldContainer
            // with a selectable value.
            if (!CanChangeTemplate)
            {
                label.Margin = new Thickness(20, 5);
                stack.Children.Add(label);
            }
            else
            {
                // If we can change the template, then on this page, we need the field label to appear
                // alongwith the template view. This is what the FieldContainer does
                var field = GetTemplateSelectFieldContainer(isElementEditable, label);
                SetFieldContainer(field);
                stack.Children.Add(field);
            }

            // This is a virtual call from the base constructor, so derived-class fields and
            // constructor bodies have not run yet.
            templateBasedContentView = GetFieldContentView();
            stack.Children.Add(templateBasedContentView);

            Content = stack;
        }

        private FieldContainer GetTemplateSelectFieldContainer(bool isElementEditable, Label nameLabel)
        {
            // Both bindings map null or empty to a single space, which keeps the label from
            // collapsing when nothing is chosen.
            var displayedValue = new PlaceholderLabel(LineBreakMode.TailTruncation){BindingContext = this}
                .Bind(Label.TextProperty, nameof(DisplayValue), converter: new NullOrEmptyStringConverter(" "))
                .Bind(PlaceholderLabel.PlaceholderProperty, nameof(LabelText), converter: new NullOrEmptyStringConverter(" "));

            // We set true to say that the view should be disabled when it is a non-editable field - since we're in the Template Selection page
            return new FieldContainer(nameLabel, displayedValue, isElementEditable, true) { BindingContext = this };
        }

        /// <summary>
        /// The label binds to the inherited binding context rather than to this widget, so it is
        /// only visible when that context exposes ShouldDisplayAsInvalid.
        /// </summary>
        internal Label GetValidationLabel()
        {
            return new Label
                {
                    TextColor = Styles.Palette.Common.DarkRed,
                    FontFamily = Font.RobotoFont.Regular,
                    FontSize = 14,
                    Margin = new Thickness(20, 0, 20, 0)
                }.Bind(IsVisibleProperty, nameof(IValidatableModel.ShouldDisplayAsInvalid))
                .Bind(Label.TextProperty, nameof(IValidatableModel.ValidationMessage));
        }
    }
}
