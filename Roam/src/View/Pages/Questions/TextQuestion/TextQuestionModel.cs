/*
 * Keeps a text question's typed text separate from its saved result. Text changes with each edit
 * and is capped at 50 characters, while the result is written only when the editor loses focus.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Roam.Data.Model.Templates;
using Roam.Utils;

namespace Roam.View.Pages.Questions.TextQuestion
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class TextQuestionModel<TDataModel> : BaseQuestionModel<TDataModel> where TDataModel : TemplateBasedDataModel, new()
    {
        const int MaxLength = 50;

        string _text;

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Example: a 60-character paste keeps only its first 50 characters.
                if (value?.Length > MaxLength)
                {
                    value = value.Substring(0, MaxLength);
                }

                _text = value;
                OnPropertyChanged();
            }
        }

        public bool IsFocused
        {
            set
            {
                // Saves only when focus is lost and the text differs from the saved result, so
                // typing alone never writes the answer.
                if (!value && Result != Text)
                {
                    SetResult(Text);
                }
            }
        }

        public TextQuestionModel(JToken questionData, QuestionType questionType, QuestionnaireSectionModel<TDataModel> section, int questionIndex)
            : base(questionData, questionType, section, questionIndex)
        {
            // Assigned to the field directly, so a loaded result is neither truncated nor
            // announced.
            _text = Result;
        }

        protected override void ClearAnswer()
        {
            base.ClearAnswer();
            Text = null;
        }
    }
}
