/*
 * Keeps the typed text and its parsed number apart from the saved Result. Text is accepted only if
 * it parses, lies between AnswerConfig.Min and Max, and has no more decimal places than
 * AnswerConfig.DecimalPlaces allows. The accepted values are written to Result only when the entry
 * loses focus.
 */
namespace Roam.View.Pages.Questions.NumberQuestion
{
    using Data.Model.Templates;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Globalization;
    using System.Linq;
    using Utils;

    public class NumberQuestionModel<TDataModel> : BaseQuestionModel<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        private string _numberValue;
        private double? _doubleValue;

        public string NumberValue
        {
            get => _numberValue;
            set
            {
                // Blank input clears both the text and the number. Result is left unchanged until
                // focus is lost.
                if (value.IsNullOrWhiteSpace())
                {
                    _numberValue = null;
                    _doubleValue = null;

                    OnPropertyChanged();
                    return;
                }

                // Parsing uses the current culture, while the decimal places are counted on the
                // invariant form of the parsed number.
                if (double.TryParse(value, out var number))
                {
                    // For example, "12.345" parses to 12.345, which splits into "12" and "345",
                    // giving 3 places; with DecimalPlaces set to 2 it is rejected.
                    var decimals = number.ToString(CultureInfo.InvariantCulture).Split('.');
                    var decimalPlaces = decimals.Length == 2 ? decimals[1].Length : 0;
                    var validRange = number >= AnswerConfig.Min && number <= AnswerConfig.Max;
                    // Rejected input keeps the previous value, and the change notification below
                    // makes the entry show the last accepted text again.
                    if (decimalPlaces <= AnswerConfig.DecimalPlaces && validRange)
                    {
                        _numberValue = value;
                        _doubleValue = number;
                    }
                }

                OnPropertyChanged();
            }
        }

        public bool IsFocused
        {
            set
            {
                // Saves only on losing focus, and only when the typed text differs from the saved
                // Result.
                if (!value && Result != _numberValue)
                {
                    SetResult(_numberValue, _doubleValue);
                }
            }
        }

        public override bool AllowComments
        {
            get
            {
                if (IsApplicable)
                {
                    // Whether comments are allowed depends on the first configured answer only;
                    // with no answers, comments are not allowed.
                    var firstAnswer = AnswerConfig.Answers.FirstOrDefault();
                    return firstAnswer?.AllowComments ?? false;
                }

                return false;
            }
        }

        public NumberQuestionModel(JToken questionData, QuestionType questionType, QuestionnaireSectionModel<TDataModel> section, int questionIndex) : base(questionData, questionType, section, questionIndex)
        {
            // Starts from the saved text and number, so reopening a question shows its previous
            // answer.
            _numberValue = Result;
            _doubleValue = Answer;
        }

        protected override void ClearAnswer()
        {
            base.ClearAnswer();
            // Going through the property clears both fields and notifies the entry.
            NumberValue = null;
        }
    }
}
