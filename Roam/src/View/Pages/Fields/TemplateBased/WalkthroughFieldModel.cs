/*
 * Field model for walkthrough questionnaires. It derives display values from `QuestionnaireData`
 * and `QuestionnaireSections` and opens modal pages: one overview page and one page per section.
 * Each opened page gets `Save` as its close callback. A section page also gets `OpenNextSection`,
 * which finds the following section by `SectionIndex` and opens it through the same
 * `SectionSelected` path.
 */
using System;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.View.Pages.Questions;
using System.Windows.Input;
using Roam.Utils;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Roam.Data.Model.Templates;

namespace Roam.View.Pages.Fields.TemplateBased
{
    internal class WalkthroughFieldModel : QuestionnaireFieldModel<AlvovexWalkthroughTemplate>
    {
        public ICommand WalkthroughSelectedCommand { get; }

        /// <summary>
        /// For sections scored 3/3, 1/2 and 0/4, this returns the second section's title; it
        /// returns null when all sections are complete or the sections are null.
        /// </summary>
        public string FirstIncompleteTaskName => QuestionnaireSections?.FirstOrDefault(t => t.Score != t.MaxScore)?.Title;

        /// <summary>
        /// Null when `QuestionnaireData` is null or has no `details` key.
        /// </summary>
        public string Details => (string)QuestionnaireData?["details"];

        /// <summary>
        /// Falls back to a new empty array when the data or its `photos` key is missing, so callers
        /// never receive null.
        /// </summary>
        public JArray Photos => (JArray)(QuestionnaireData?["photos"] ?? new JArray());

        public WalkthroughFieldModel(AlvovexRecordValue value, INavigationService navigationService = null, IRepository repository = null)
            : base(value, navigationService, repository)
        {
            // The command passes a `TaskCompletionSource` that `WalkthroughSelected` completes.
            WalkthroughSelectedCommand = new DebouncedCommand(WalkthroughSelected);
        }

        /// <summary>
        /// Raises the change after the base score update so the tile's task line reflects the newly
        /// recalculated scores.
        /// </summary>
        protected override void CalculateScore()
        {
            base.CalculateScore();
            OnPropertyChanged(nameof(FirstIncompleteTaskName));
        }

        /// <summary>
        /// Completes `tcs` right after starting the modal push; it does not wait for the page to
        /// appear or close.
        /// </summary>
        private void WalkthroughSelected(TaskCompletionSource<bool> tcs)
        {
            NavigationService.PushModalPageAsync<WalkthroughQuestionnairePage>(page =>
                {
                    page.Title = QuestionnaireName;
                    page.Details = Details;
                    page.Photos = Photos;
                    page.QuestionnaireSections = QuestionnaireSections;
                    page.SectionSelectedCommand = SectionSelectedCommand;
                    page.OnCloseCallback = Save;
                });

            tcs.SetResult(true);
        }

        protected override QuestionnaireSectionModel<AlvovexWalkthroughTemplate>[] GetSectionModels(bool isEditable)
        {
            // Counted once so each section's lambda can tell whether a section follows it.
            int sectionCount = QuestionnaireData["sections"].Count();
            return QuestionnaireData["sections"]
                                            .Select((data, index) =>
                                            {
                                                // True for every section except the final one. For
                                                // example, with 3 sections, indexes 0 and 1 get true
                                                // and index 2 gets false.
                                                bool hasNextSection = (sectionCount > index + 1);
                                                return new WalkthroughSectionModel(data, isEditable, this, index, hasNextSection: hasNextSection);
                                            }).ToArray();
        }

        /// <summary>
        /// Anything other than a `WalkthroughSectionModel` opens no page, but `tcs` is still
        /// completed when one is given.
        /// </summary>
        protected override void SectionSelected(object section, TaskCompletionSource<bool> tcs)
        {
            var questionnaireSection = section as WalkthroughSectionModel;
            if (questionnaireSection != null)
            {
                NavigationService.PushModalPageAsync<WalkthroughQuestionPage>(page =>
                {
                    page.Title = questionnaireSection.Title;
                    page.Details = questionnaireSection.Details;
                    page.Photos = questionnaireSection.Photos;
                    page.QuestionnaireSection = questionnaireSection;
                    page.HasNextSection = questionnaireSection.HasNextSection;
                    page.OnCloseCallback = Save;
                    // Lets the question page move directly to the following section without
                    // returning to the overview.
                    page.OpenNextSectionCallback = OpenNextSection;
                    page.Record = RecordValue.Record;
                    page.Editable = ElementEditable();
                });
            }

            // `tcs` is null when this is reached from `OpenNextSection`.
            tcs?.SetResult(true);
        }

        /// <summary>
        /// With sections at indexes 0, 1 and 2, current 1 yields section 2, and current 2 yields
        /// null, so nothing opens after the last section.
        /// </summary>
        private void OpenNextSection(QuestionnaireSectionModel<AlvovexWalkthroughTemplate> currentSection)
        {
            QuestionnaireSectionModel<AlvovexWalkthroughTemplate> section =
                QuestionnaireSections.SkipWhile(s => s.SectionIndex != currentSection.SectionIndex).Skip(1).FirstOrDefault();

            if (section != null)
            {
                // A null `tcs` is passed because no command is waiting on this call.
                SectionSelected(section, null);
            }
        }
    }
}
