/*
 * Exposes a question's string Result as a nullable DateTime for the date picker, storing the value
 * as invariant "yyyy-MM-dd" text. A null date clears the result to an empty string, and clearing
 * the answer raises DateValue so the picker refreshes.
 */
namespace Roam.View.Pages.Questions.DateQuestion
{
    using Data.Model.Templates;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Globalization;

    public class DateQuestionModel<TDataModel> : BaseQuestionModel<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        public const string DateQuestionFormat = "yyyy-MM-dd";

        // The date picker view uses a nullable date value for binding.
        public DateTime? DateValue
        {
            get
            {
                // Any Result that is not exactly in the stored format, including null or empty,
                // reads back as no date.
                if (DateTime.TryParseExact(Result, DateQuestionFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    return date;
                }

                return null;
            }

            set
            {
                if (Equals(DateValue, value))
                {
                    return;
                }

                // A null date is saved as an empty string rather than null.
                var resultValue = value?.ToString(DateQuestionFormat, CultureInfo.InvariantCulture) ?? string.Empty;
                SetResult(resultValue);
                OnPropertyChanged();
            }
        }

        public DateQuestionModel(JToken questionData, QuestionType questionType, QuestionnaireSectionModel<TDataModel> section, int questionIndex) : base(questionData, questionType, section, questionIndex)
        {
        }

        protected override void ClearAnswer()
        {
            base.ClearAnswer();
            // DateValue is derived from Result, so it must be raised here for the picker to show
            // the cleared state.
            OnPropertyChanged(nameof(DateValue));
        }
    }
}
