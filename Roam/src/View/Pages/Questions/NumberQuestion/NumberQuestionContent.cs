/*
 * Builds the view for a number question: a numeric entry inside a QuestionFieldWrapper. The
 * entry's text is bound to NumberValue and its enabled state to IsEditable. Its focus state is
 * bound to IsFocused, which lets the model save the typed number when the entry loses focus.
 */
namespace Roam.View.Pages.Questions.NumberQuestion
{
    using Data.Model.Templates;
    using Xamarin.Forms;
    using View.Controls;
    using Utils;
    using Effects;
    using Font;

    public class NumberQuestionContent<TDataModel> : BaseQuestionContent<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        public NumberQuestionContent()
        {
            var entry = new Entry()
            {
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.Transparent,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                Effects = { new EntryEffect() },
            };
            
            // Entry.Text binds two-way by default. IsFocused is a read-only view property, so
            // changes in focus flow only from the view into the model's setter-only IsFocused.
            entry.Bind(Entry.TextProperty, nameof(NumberQuestionModel<TDataModel>.NumberValue))
                .Bind(VisualElement.IsFocusedProperty, nameof(NumberQuestionModel<TDataModel>.IsFocused))
                .Bind(VisualElement.IsEnabledProperty, nameof(NumberQuestionModel<TDataModel>.IsEditable));
            
            var view = new QuestionFieldWrapper(entry);
            SetQuestionView(view);
        }
    }
}
