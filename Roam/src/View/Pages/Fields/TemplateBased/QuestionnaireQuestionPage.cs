/*
 * Concrete question page for questionnaire templates. It lists the section's questions through a
 * repeater that picks a view per question, and adds an OK button below them. The button runs the
 * same close command as the nav bar, so pressing OK saves and closes the page.
 */
using Roam.Data.Model;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Questions;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBased
{
    class QuestionnaireQuestionPage : QuestionPage<AlvovexQuestionnaireTemplate>
    {
        protected override Xamarin.Forms.View GetContentView()
        {
            // The BindingContext is the page, so the ItemsSource binding resolves Questions on the
            // page itself.
            return new RepeaterView
            {
                BindingContext = this,
                ItemTemplate = new QuestionDataTemplateSelector<AlvovexQuestionnaireTemplate>(),
                Padding = new Thickness(20, 30, 20, 0),
                Spacing = 0
            }.Bind(RepeaterView.ItemsSourceProperty, nameof(Questions));
        }

        protected override Xamarin.Forms.View GetToolbar()
        {
            return new Button
            {
                HeightRequest = 56,
                Margin = new Thickness(20, 0, 20, 20),
                Text = AppResources.OK,
                BackgroundColor = Styles.Palette.Common.Accent500,
                TextColor = Color.White,
                CornerRadius = 5,
                FontSize = 17,
                Command = CloseCommand,
            };
        }
    }
}
