/*
 * Builds a text question's input as a multiline editor inside a QuestionFieldWrapper. The editor's
 * text is bound to the model's Text and its enabled state to IsEditable. Its focus is bound to
 * IsFocused, so the model learns when editing ends and can then save the typed text as the
 * question's result.
 */
using Roam.Data.Model.Templates;
using Roam.Effects;
using Roam.Font;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Questions.TextQuestion
{
    public class TextQuestionContent<TDataModel> : BaseQuestionContent<TDataModel> where TDataModel : TemplateBasedDataModel, new()
    {
        public TextQuestionContent()
        {
            var editor = new PlaceholderEditor
            {
                IsMultiline = true,
                PlaceholderColor = Color.Gray,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                Effects = {new EntryEffect()}
            }
                .Bind(Editor.TextProperty, nameof(TextQuestionModel<TDataModel>.Text))
                .Bind(VisualElement.IsFocusedProperty, nameof(TextQuestionModel<TDataModel>.IsFocused))
                .Bind(VisualElement.IsEnabledProperty, nameof(TextQuestionModel<TDataModel>.IsEditable));

            var questionFieldWrapper = new QuestionFieldWrapper(editor);

            SetQuestionView(questionFieldWrapper);
        }
    }
}
