/*
 * Builds the view for a lookup question: a picker with a clear button, shown inside a
 * QuestionFieldWrapper with an icon. The picker lists the model's QuestionAnswers by their Label,
 * tracks SelectedQuestionAnswer, and is enabled only while IsEditable is true.
 */
namespace Roam.View.Pages.Questions.LookupQuestion
{
    using Data.Model.Templates;
    using View.Controls;
    using Xamarin.Forms;
    using Utils;
    using Font;

    public class LookupQuestionContent<TDataModel> : BaseQuestionContent<TDataModel>
        where  TDataModel : TemplateBasedDataModel, new()
    {
        public LookupQuestionContent()
        {

            var picker = new CustomPicker
            {
                PlaceholderColor = Color.Gray,
                ItemDisplayBinding = new Binding(nameof(QuestionAnswer.Label)),
                ShowClearButton = true,
                FontFamily = RobotoFont.Light,
                FontSize = 17,
            };

            var view = new QuestionFieldWrapper(picker) { Icon = "\uE915" };

            // Picker.SelectedItem binds two-way by default, so a choice made in the picker, or a
            // clear, is written back to SelectedQuestionAnswer.
            picker.Bind(Picker.ItemsSourceProperty, nameof(LookupQuestionModel<TDataModel>.QuestionAnswers))
                .Bind(Picker.SelectedItemProperty, nameof(LookupQuestionModel<TDataModel>.SelectedQuestionAnswer))
                .Bind(VisualElement.IsEnabledProperty, nameof(LookupQuestionModel<TDataModel>.IsEditable));
            SetQuestionView(view);
        }
    }
}
