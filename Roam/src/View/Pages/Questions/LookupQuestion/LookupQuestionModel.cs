/*
 * Models a single-choice question whose options come from AnswerConfig.Answers. The chosen option
 * is saved through SetResult as its label and value. It also decides whether comments are allowed
 * or required and what placeholder they show. On construction, a saved Result is matched back to
 * an option by label.
 */
namespace Roam.View.Pages.Questions.LookupQuestion
{
    using System.Collections.Generic;
    using System.Linq;
    using Data.Model.Templates;
    using Newtonsoft.Json.Linq;
    using Roam.Utils;

    public class LookupQuestionModel<TDataModel> : BaseQuestionModel<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        private QuestionAnswer _selectedQuestionAnswer;

        public IList<QuestionAnswer> QuestionAnswers { get; }

        public QuestionAnswer SelectedQuestionAnswer
        {
            get => _selectedQuestionAnswer;
            set
            {
                if (Equals(_selectedQuestionAnswer, value))
                {
                    return;
                }

                _selectedQuestionAnswer = value;
                // AllowComments depends on the selection, so it is raised together with the
                // selection itself.
                OnPropertyChanged(nameof(AllowComments));
                OnPropertyChanged();
                // Saving the result and refreshing the comment settings happen only when the
                // selection really changes.
                SetAnswer();
            }
        }

        public override bool AllowComments
        {
            get
            {
                if (IsApplicable)
                {
                    return SelectedQuestionAnswer?.AllowComments ?? false;
                }

                return false;
            }
        }

        public LookupQuestionModel(JToken questionData, QuestionType questionType, QuestionnaireSectionModel<TDataModel> section, int questionIndex) : base(questionData, questionType, section, questionIndex)
        {
            // Takes a fixed copy of the configured options, so the list bound to the picker does
            // not change afterwards.
            QuestionAnswers = AnswerConfig.Answers.ToArray();

            if (Result.HasValue())
            {
                // Matches by label: if several options share a label, the first wins; if none
                // matches, nothing is selected.
                _selectedQuestionAnswer = QuestionAnswers.FirstOrDefault(item => item.Label == Result);
            }

            SetCommentsState();
        }

        private void SetCommentsState()
        {
            CommentsRequired = SelectedQuestionAnswer?.CommentsRequired ?? false;
            CommentsPlaceholder = SelectedQuestionAnswer?.CommentsLabel;
        }

        private void SetAnswer()
        {
            // When nothing is selected, both the label and the value are passed as null.
            SetResult(SelectedQuestionAnswer?.Label, SelectedQuestionAnswer?.Value);
            SetCommentsState();
        }

        protected override void ClearAnswer()
        {
            base.ClearAnswer();
            // Sets the field directly rather than the property, so SetAnswer does not run and
            // write a result again after the base class has cleared it.
            _selectedQuestionAnswer = null;
            OnPropertyChanged(nameof(SelectedQuestionAnswer));
        }
    }
}
