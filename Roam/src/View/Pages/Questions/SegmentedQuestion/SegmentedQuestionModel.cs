using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Roam.Data.Model.Templates;
using Roam.Utils;

namespace Roam.View.Pages.Questions.SegmentedQuestion
{
    /// <summary>
    /// Holds the state for question that uses the segmented control.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class SegmentedQuestionModel<TDataModel> : BaseQuestionModel<TDataModel> where TDataModel : TemplateBasedDataModel, new()
    {
        QuestionAnswer _selectedSegment;

        /// <summary>
        /// The list of all possilbe segments to be selected from.
        /// </summary>
        /// <value>The segments.</value>
        public IList<QuestionAnswer> Segments { get; }

        /// <summary>
        /// The currently selected segment.
        /// </summary>
        public QuestionAnswer SelectedSegment
        {
            get => _selectedSegment;
            set
            {
                if (Equals(_selectedSegment, value))
                {
                    return;
                }
                
                _selectedSegment = value;
                // AllowComments depends on the selected segment, so bindings must refresh it on
                // every change.
                OnPropertyChanged(nameof(AllowComments));
                OnPropertyChanged();
                // Only a non-null selection is saved as the result; clearing the selection keeps
                // the last result but still resets the comment state.
                SetAnswer();
            }
        }

        public override bool AllowComments => (SelectedSegment?.AllowComments ?? false) && IsApplicable;

        public SegmentedQuestionModel(JToken questionData, QuestionType questionType, QuestionnaireSectionModel<TDataModel> section, int questionIndex)
            : base(questionData, questionType, section, questionIndex)
        {
            Segments = AnswerConfig.Answers.ToArray();

            if (Result.HasValue())
            {
                // The stored result is matched to a segment by label; if no label matches, nothing
                // is selected.
                _selectedSegment = Segments.FirstOrDefault(s => s.Label == Result);
            }

            SetCommentsState();
        }
        
        void SetCommentsState()
        {
            CommentsRequired = SelectedSegment?.CommentsRequired ?? false;
            CommentsPlaceholder = SelectedSegment?.CommentsLabel;
        }

        // Sets the Answer state of the question using the Answer entity based the current segment state
        void SetAnswer()
        {
            if (SelectedSegment != null)
            {
                SetResult(SelectedSegment.Label, SelectedSegment.Value);
            }

            SetCommentsState();
        }

        protected override void ClearAnswer()
        {
            base.ClearAnswer();
            // The field is set directly so the setter does not save a result again while the
            // answer is being cleared.
            _selectedSegment = null;
            OnPropertyChanged(nameof(SelectedSegment));
        }
    }
}
