/*
 * Builds the view for a date question: a nullable date picker inside a QuestionFieldWrapper with
 * an icon. The picker is bound two-way to the model's DateValue and is enabled only while the
 * model's IsEditable is true.
 */
namespace Roam.View.Pages.Questions.DateQuestion
{
    using Data.Model.Templates;
    using Xamarin.Forms;
    using View.Controls;
    using Effects;
    using Utils;
    using Font;

    public class DateQuestionContent<TDataModel> : BaseQuestionContent<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        public DateQuestionContent()
        {
            // Format "d" shows the current culture's short date, while the model stores its value
            // in a separate fixed format.
            var datePicker = new NullableDatePicker
            {
                Format = "d",
                BackgroundColor = Color.Transparent,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                Effects = { new EntryEffect() },
            };

            var wrapper = new QuestionFieldWrapper(datePicker) { Icon = "\uE90E" };

            datePicker.Bind(NullableDatePicker.NullableDateProperty, nameof(DateQuestionModel<TDataModel>.DateValue), BindingMode.TwoWay)
                .Bind(VisualElement.IsEnabledProperty, nameof(DateQuestionModel<TDataModel>.IsEditable));
            SetQuestionView(wrapper);
        }
    }
}
