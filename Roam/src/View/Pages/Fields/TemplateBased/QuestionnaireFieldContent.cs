/*
 * Builds the view for a questionnaire field. It stacks a header, an optional validation label and
 * a list of section views. The header parts bind by property name to the inherited binding
 * context, using names taken from QuestionnaireFieldModel. The section list and its tap command
 * bind instead to two bindable properties on this content itself. When the template cannot be
 * changed, the header frame's border colour follows the invalid state and a validation label is
 * added. Tapping a section runs SectionSelectedCommand with that section's model.
 */
using Roam.Data.Model;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Roam.View.Pages.Fields.TemplateBased.Views;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ViewModel = Roam.View.Pages.Fields.TemplateBased.QuestionnaireFieldModel<Roam.Data.Model.AlvovexQuestionnaireTemplate>;

namespace Roam.View.Pages.Fields.TemplateBased
{
    public class QuestionnaireFieldContent : TemplateBasedFieldContent<AlvovexQuestionnaireTemplate>
    {
        /// <summary>
        /// Declared with new, hiding same-named properties on the base content type.
        /// </summary>
        public static new BindableProperty QuestionnaireSectionsProperty = BindableProperty.Create(nameof(QuestionnaireSections), typeof(IEnumerable), typeof(QuestionnaireFieldContent));
        /// <summary>
        /// This property hides its base counterpart in the same way. GetValue and SetValue here use
        /// this new key, so values stored under the base key are not seen through these accessors.
        /// </summary>
        public static new BindableProperty SectionSelectedCommandProperty = BindableProperty.Create(nameof(SectionSelectedCommand), typeof(ICommand), typeof(QuestionnaireFieldContent));

        /// <summary>
        /// This is the item source for the section repeater, which binds to this property by name
        /// with this content as its source.
        /// </summary>
        public IEnumerable QuestionnaireSections
        {
            get { return (IEnumerable)GetValue(QuestionnaireSectionsProperty); }
            set { SetValue(QuestionnaireSectionsProperty, value); }
        }

        /// <summary>
        /// Each section's tap recognizer binds its Command to this property by name, so replacing
        /// the command later also updates taps on views that already exist.
        /// </summary>
        public ICommand SectionSelectedCommand
        {
            get { return (ICommand)GetValue(SectionSelectedCommandProperty); }
            set { SetValue(SectionSelectedCommandProperty, value); }
        }

        public QuestionnaireFieldContent(bool isElementEditable, bool canChangeTemplate) : base(isElementEditable, canChangeTemplate)
        {
        }

        /// <summary>
        /// The order of adding sets the vertical order: header frame first, then the validation
        /// label when present, then the sections.
        /// </summary>
        protected override Xamarin.Forms.View GetFieldContentView()
        {
            var container = new StackLayout();
            container.Children.Add(GetQuestionnaireHeaderWithValidationBorder());

            // The validation label and the red border appear only when the template is fixed.
            if (!CanChangeTemplate)
            {
                container.Children.Add(GetValidationLabel());
            }

            container.Children.Add(GetQuestionnaireSections());
            return container;
        }

        /// <summary>
        /// A padding of 1 leaves a one-unit band between the frame edge and the header, where the
        /// bound border colour shows.
        /// </summary>
        private Frame GetQuestionnaireHeaderWithValidationBorder()
        {
            var validationFrame = new Frame
            {
                Padding = 1,
                Content = GetQuestionnaireHeader(),
                Margin = new Thickness(20, 5, 0, 0),
                HasShadow = false
            };

            // Hidden while there is no questionnaire data.
            validationFrame.Bind(IsVisibleProperty, nameof(ViewModel.QuestionnaireData), converter: new IsNotNullConverter());


            // When the template can be changed, no border colour is bound, so the frame keeps its
            // default border.
            if (!CanChangeTemplate)
            {
                // The border colour reflects whether the value should display as invalid.
                validationFrame.Bind(Frame.BorderColorProperty, nameof(ViewModel.ShouldDisplayAsInvalid), converter: new ValidationColorConverter());
            }
            return validationFrame;
        }

        private Xamarin.Forms.View GetQuestionnaireHeader()
        {
            // Two auto rows: name above summary, with a 4-wide result-colour bar spanning both
            // rows on the left.
            var questionnaireHeader = new Grid
            {
                RowSpacing = 2,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                Children =
                {
                    new BoxView{WidthRequest = 4,HorizontalOptions = LayoutOptions.Start}
                        .Bind(BackgroundColorProperty, nameof(ViewModel.ResultColor))
                        .SetGridRowSpan(2),
                    new Label
                    {
                        FontFamily = RobotoFont.Light,
                        FontSize = 20,
                        TextColor = Palette.Common.TextColor,
                        Margin = new Thickness(15,0,0,0)
                    }.Bind(Label.TextProperty, nameof(ViewModel.QuestionnaireName)),
                    new Label
                    {
                        FontFamily = RobotoFont.Light,
                        FontSize = 17,
                        TextColor = Palette.Common.TextColor,
                        Margin = new Thickness(15,0,0,0)
                    }.Bind(Label.TextProperty, nameof(ViewModel.ResultSummary)).SetGridRow(1)
                }
            };

            // The grid is hidden by the same null check as its wrapping frame, so both hide
            // together while QuestionnaireData is null.
            return questionnaireHeader.Bind(IsVisibleProperty, nameof(ViewModel.QuestionnaireData), converter: new IsNotNullConverter());
        }

        /// <summary>
        /// Left padding of 20 matches the header frame's left margin of 20, so the sections line up
        /// under it.
        /// </summary>
        private RepeaterView GetQuestionnaireSections()
        {
            // Bound to this content rather than the view model, so its items come from
            // QuestionnaireSections.
            var repeater = new RepeaterView
            {
                Spacing = 10,
                BindingContext = this,
                Padding = new Thickness(20, 0, 0, 0),
                ItemTemplate = new DataTemplate(typeof(QuestionnaireSectionContent<AlvovexQuestionnaireTemplate>))
            }.Bind(RepeaterView.ItemsSourceProperty, nameof(QuestionnaireSections));

            // Each created section view gets a tap that runs SectionSelectedCommand with that
            // section's model as the parameter.
            repeater.ItemCreated += (sender, args) =>
            {
                // The binding context is this content so that the Command binding resolves
                // SectionSelectedCommand here. CommandParameter is set once from the item's model
                // when the view is created and is not bound, so it does not follow later changes
                // to that item.
                var tapRecognizer = new TapGestureRecognizer()
                {
                    BindingContext = this,
                    CommandParameter = args.Model
                }.Bind(TapGestureRecognizer.CommandProperty, nameof(SectionSelectedCommand));
                // Each created view gets its own recognizer, added next to any recognizers already
                // on it.
                args.View.GestureRecognizers.Add(tapRecognizer);
            };
            return repeater;
        }
    }
}
