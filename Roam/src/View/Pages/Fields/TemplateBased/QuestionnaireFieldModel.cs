/*
 * Keeps the state of a record field whose value is a questionnaire stored as JSON, and works its
 * result out from the sections. The constructor loads the matching templates. It then parses the
 * stored JSON, or starts from the template's JSON when exactly one template matches a
 * non-transient value, and builds one section model per element of "sections". Score, MaxScore,
 * Percentage and Result read and write straight into that JObject, so GetDatabaseValue serialises
 * whatever they last set. A change in any section triggers Save. Picking a section opens a
 * QuestionnaireQuestionPage whose close callback also saves. ReCalculateResult turns section
 * scores into totals and a mapped label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Infrastructure;
using Roam.Services;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Roam.View.Pages.Questions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Roam.View.Pages.Fields.TemplateBased
{
    /// <summary>
    /// Builds up a model to represent the state of an embedded template instance.
    /// This allows the data which is stored as json to be automatically serialised in the front end.
    /// </summary>
    public class QuestionnaireFieldModel<TDataModel> : BaseFieldModel, ISelectableListPage
        where TDataModel : TemplateBasedDataModel, new()
    {
        /// <summary>
        /// Holds the JObject that the current section models were built from. It is compared by
        /// reference to decide whether sections must be rebuilt.
        /// </summary>
        private JObject _currentQuestionnaireData;
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;
        /// <summary>
        /// Rebuilt from the "resultMapping" token each time QuestionnaireData is replaced. It is
        /// null when there is no data.
        /// </summary>
        private ResultMapping _resultMapping;
        private JObject _questionnaireData;
        private AlvovexForm _relatedSubform;
        private AlvovexFormField _relatedSubformLinkField;
        private TDataModel _selectedTemplate;
        private IList<TDataModel> _templates;
        private ExtendedObservableCollection<QuestionnaireSectionModel<TDataModel>> _questionnaireSections;
        protected INavigationService NavigationService => _navigationService;
        public AlvovexForm RelatedSubform
        {
            get => _relatedSubform;
            set
            {
                if (Equals(_relatedSubform, value))
                {
                    return;
                }
                _relatedSubform = value;
                OnPropertyChanged(nameof(RelatedSubform));
            }
        }
        public AlvovexFormField RelatedSubformLinkField
        {
            get => _relatedSubformLinkField;
            set
            {
                if (Equals(_relatedSubformLinkField, value))
                {
                    return;
                }
                _relatedSubformLinkField = value;
                OnPropertyChanged(nameof(RelatedSubformLinkField));
            }
        }

        public TDataModel SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (Equals(_selectedTemplate, value))
                {
                    return;
                }
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
            }
        }

        public IList<TDataModel> Templates
        {
            get => _templates;
            private set
            {
                if (Equals(Templates, value))
                {
                    return;
                }
                _templates = value;
                OnPropertyChanged(nameof(Templates));
            }
        }

        public JObject QuestionnaireData
        {
            get => _questionnaireData;
            set
            {
                if (Equals(_questionnaireData, value))
                {
                    return;
                }
                _questionnaireData = value;
                // Every derived property reads from this JObject, so each one raises a change
                // notification when the object is swapped.
                _resultMapping = _questionnaireData == null ? null : new ResultMapping(_questionnaireData["resultMapping"]);
                OnPropertyChanged(nameof(QuestionnaireName));
                OnPropertyChanged(nameof(ShowResult));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged(nameof(ResultColor));
                OnPropertyChanged(nameof(Score));
                OnPropertyChanged(nameof(ResultItem));
                OnPropertyChanged(nameof(MaxScore));
                OnPropertyChanged(nameof(Percentage));
                OnPropertyChanged(nameof(PercentageLabel));
                OnPropertyChanged(nameof(Result));
                OnPropertyChanged(nameof(QuestionnaireData));
            }
        }

        /// <summary>
        /// Runs SectionSelected with the tapped section.
        /// </summary>
        public ICommand SectionSelectedCommand { get; }

        public string QuestionnaireName => (string) QuestionnaireData?["name"];

        /// <summary>
        /// False when the data is null or has no "showResult" flag.
        /// </summary>
        public bool ShowResult => (bool?) QuestionnaireData?["showResult"] == true;

        public double? Score
        {
            get => (double?) QuestionnaireData?["score"];
            // Assumes QuestionnaireData is set. A null value removes the "score" property from the
            // JSON (Parent is the owning JProperty) instead of storing a JSON null.
            set
            {
                if (Score == value)
                {
                    return;
                }
                if (value == null)
                {
                    QuestionnaireData["score"]?.Parent.Remove();
                }
                else
                {
                    QuestionnaireData["score"] = value;
                }

                OnPropertyChanged(nameof(ResultItem));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged(nameof(ResultColor));
                OnPropertyChanged(nameof(Score));
            }
        }

        public double MaxScore
        {
            // A questionnaire with no "max" yet has a maximum of 0.
            get => (double?) QuestionnaireData?["max"] ?? 0;
            set
            {
                // Compares against the stored value, so a missing "max" is stored even when it is 0.
                if ((double?) QuestionnaireData["max"] == value)
                {
                    return;
                }
                QuestionnaireData["max"] = value;
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged(nameof(MaxScore));
            }
        }

        /// <summary>
        /// Works like Score: a null value removes "percentage" from the JSON. PercentageLabel is
        /// also notified because it is derived from this value.
        /// </summary>
        public double? Percentage
        {
            get => (double?) QuestionnaireData?["percentage"];
            set
            {
                if (Percentage == value)
                {
                    return;
                }
                if (value == null)
                {
                    QuestionnaireData["percentage"]?.Parent.Remove();
                }
                else
                {
                    QuestionnaireData["percentage"] = value;
                }

                OnPropertyChanged(nameof(ResultItem));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged(nameof(ResultColor));
                OnPropertyChanged(nameof(PercentageLabel));
                OnPropertyChanged(nameof(Percentage));
            }
        }

        public string Result
        {
            get => (string) QuestionnaireData?["result"];
            // Stored as given. An empty string, as set by ClearResult, stays in the JSON as "".
            set
            {
                if (string.Equals(Result, value))
                {
                    return;
                }
                QuestionnaireData["result"] = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        /// <summary>
        /// True when at least one section has a positive weight and a score. ReCalculateResult uses
        /// it to choose between computing a result and clearing it.
        /// </summary>
        private bool HasScorableSection =>
            QuestionnaireSections.Any(qs => qs.Weight > 0 && qs.Score != null);

        /// <summary>
        /// The mapping decides which value is looked up. A percentage-based mapping with Percentage
        /// 72.5 calls GetResult(72.5), and any other mapping uses Score. The result is null when
        /// there is no mapping or the chosen value is missing.
        /// </summary>
        public ResultMappingItem ResultItem
        {
            get
            {
                if (_resultMapping == null)
                {
                    return null;
                }
                var score = _resultMapping.IsPercentageBased ? Percentage : Score;
                
                if (score == null)
                {
                    return null;
                }
                return _resultMapping.GetResult(score.Value);
            }
        }

        /// <summary>
        /// Rounds down, so 72.9 gives "72%", and a missing percentage gives "0%".
        /// </summary>
        public string PercentageLabel => $"{Math.Floor(Percentage ?? 0)}%";

        /// <summary>
        /// Example: with label "Pass", ShowPercentage and ShowScore both on, Score 7.5, MaxScore 10
        /// and Percentage 75, the summary is "Pass 75% (7.5/10)". The 0.## format shows 7.333 as
        /// 7.33.
        /// </summary>
        public string ResultSummary
        {
            get
            {
                if (!ShowResult || ResultItem == null)
                    return string.Empty;
                var summary = ResultItem?.Label;
                if (_resultMapping.ShowPercentage)
                {
                    summary += " " + PercentageLabel;
                }

                if (_resultMapping.ShowScore)
                {
                    summary += $" ({Score:0.##}/{MaxScore:0.##})";
                }

                return summary;
            }
        }

        /// <summary>
        /// Transparent whenever the summary would be empty, so a hidden result shows no colour.
        /// </summary>
        public Color ResultColor
        {
            get
            {
                if (!ShowResult || ResultItem == null)
                    return Color.Transparent;
                return ResultItem?.Color ?? Color.Transparent;
            }
        }

        public ExtendedObservableCollection<QuestionnaireSectionModel<TDataModel>> QuestionnaireSections
        {
            get => _questionnaireSections;
            set
            {
                if (Equals(QuestionnaireSections, value))
                {
                    return;
                }
                _questionnaireSections = value;
                OnPropertyChanged(nameof(HasScorableSection));
                OnPropertyChanged(nameof(QuestionnaireSections));
            }
        }
        #region Constructors

        /// <inheritdoc />
        public QuestionnaireFieldModel(AlvovexRecordValue value, INavigationService navigationService = null,
                                       IRepository repository = null)
                : base(value)
        {
            // Services that are not passed in are taken from the app container.
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            _repository = repository ?? App.IocContainer.Resolve<IRepository>();
            // Uses _repository, so it must run after the assignment above.
            SetRelatedSubformFields();
            SectionSelectedCommand = new DebouncedCommand(SectionSelected);
            // Templates must be loaded before SelectedTemplate is matched below.
            Templates = App.DB.GetMatchingTemplateBasedTemplates<TDataModel>(RecordValue.Field, RecordValue.Record);

            if (value.Value != null)
            {
                QuestionnaireData = JObject.Parse(value.Value);
                // The stored questionnaire is matched to a template by its "name". If no template
                // has that name, the selection stays null and GetDisplayValue falls back to
                // QuestionnaireName.
                SelectedTemplate = Templates.FirstOrDefault(t => t.Name == QuestionnaireName);
            }
            else if (Templates.Count == 1 && !(value is TransientRecordValue))
            {
                // A template is chosen automatically only when exactly one matches and the value
                // is not transient. The template's JSON is parsed into a new object, which becomes
                // the field's own data.
                SelectedTemplate = Templates.First();
                QuestionnaireData = JObject.Parse(SelectedTemplate.Template);
            }

            // Builds the sections from whatever data the branches above produced, or clears them
            // when there is none.
            SetQuestionnaireSections();
        }
        #endregion

        /// <summary>
        /// The field reference must be exactly "form,field". For example, "A,B" loads form A and
        /// field B, while "A" or "A,B,C" leaves both properties unset.
        /// </summary>
        private void SetRelatedSubformFields()
        {
            var reference = RecordValue.Field.Reference?.Split(',');
            if (reference == null || reference.Length != 2)
            {
                return;
            }

            RelatedSubform = _repository.GetForm(reference[0]);
            RelatedSubformLinkField = _repository.GetFormField(reference[1]);
        }

        protected virtual void SectionSelected(object section, TaskCompletionSource<bool> tcs)
        {
            // Only sections typed on AlvovexQuestionnaireTemplate open a page; other section types
            // just complete the command.
            if (section is QuestionnaireSectionModel<AlvovexQuestionnaireTemplate> questionnaireSection)
            {
                // The page is set up in its initializer. Closing it calls Save, and editability is
                // read once, when the page opens. The push is not awaited, so the command
                // completes as soon as navigation starts.
                _navigationService.PushModalPageAsync<QuestionnaireQuestionPage>(
                        page =>
                        {
                            page.Title = questionnaireSection.Title;
                            page.QuestionnaireSection = questionnaireSection;
                            page.OnCloseCallback = Save;
                            page.Record = RecordValue.Record;
                            page.Editable = ElementEditable();
                        }, false);
            }

            tcs.SetResult(true);
        }

        private void SetQuestionnaireSections()
        {
            if (QuestionnaireData == null)
            {
                ClearQuestionnaireSections();
                return;
            }

            // Sections are rebuilt only when the questionnaire data is replaced, so saving the same
            // questionnaire keeps the existing section models and their state.
            if (ReferenceEquals(_currentQuestionnaireData, QuestionnaireData))
            {
                return;
            }

            // New section models are built first. The old collection is then unsubscribed before
            // it is replaced, so changes in discarded sections no longer trigger Save.
            var isEditable = ElementEditable();
            var sections = GetSectionModels(isEditable);
            ClearQuestionnaireSections();
            QuestionnaireSections = new ExtendedObservableCollection<QuestionnaireSectionModel<TDataModel>>(sections);
            QuestionnaireSections.ChildPropertyChanged += QuestionnaireSectionsChildPropertyChanged;
            // Recorded last, so the reference check above skips the next rebuild only after a full
            // build has succeeded.
            _currentQuestionnaireData = QuestionnaireData;
        }

        /// <summary>
        /// Each element of "sections" becomes one model that carries its position as an index.
        /// Subclasses can override this to build other section models.
        /// </summary>
        protected virtual QuestionnaireSectionModel<TDataModel>[] GetSectionModels(bool isEditable)
        {
            return QuestionnaireData["sections"]
                    .Select((data, index) =>
                                    new QuestionnaireSectionModel<TDataModel>(data, isEditable, this, index))
                    .ToArray();
        }

        private void ClearQuestionnaireSections()
        {
            if (QuestionnaireSections != null)
            {
                QuestionnaireSections.ChildPropertyChanged -= QuestionnaireSectionsChildPropertyChanged;
                QuestionnaireSections = null;
            }
        }

        /// <summary>
        /// Any property change in any section saves the whole field.
        /// </summary>
        private void QuestionnaireSectionsChildPropertyChanged(object sender,
                                                               ChildPropertyChangedEventArgs<
                                                                       QuestionnaireSectionModel<
                                                                               TDataModel>> e)
        {
            Save();
        }

        /// <summary>
        /// Example: two sections with maxima 4 and 6 and scores 3 and 4.5 give MaxScore 10, Score
        /// 7.5 and Percentage 75. Score and Percentage are set before Result, so ResultItem looks
        /// up the new value. When MaxScore is 0 the percentage becomes 0.
        /// </summary>
        protected virtual void CalculateScore()
        {
            MaxScore = QuestionnaireSections.Sum(q => q.CalculatedMaxScore);
            Score = QuestionnaireSections.Sum(q => q.CalculatedScore);
            var result = MaxScore > 0d ? Score / MaxScore : 0;
            Percentage = result * 100;
            Result = ResultItem?.Label;
        }

        /// <summary>
        /// On online or transient records the questionnaire may be changed only while the server
        /// holds no value for it. On other records it can always be changed.
        /// </summary>
        public bool CanChangeQuestionnaire()
        {
            if (RecordValue.Record.IsOnlineRecord || RecordValue.Record is TransientRecord)
            {
                return !HasServerValue();
            }

            return true;
        }

        public override string GetDisplayValue()
        {
            if (SelectedTemplate != null)
            {
                return SelectedTemplate.Name;
            }

            return QuestionnaireName;
        }

        public override string GetDatabaseValue()
        {
            // Compact JSON, or null when no questionnaire is set.
            return QuestionnaireData?.ToString(Formatting.None);
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        public bool IsValueSelected(object value)
        {
            // The value is cast to a string and compared with the selected template's UniqueId.
            // The result is false when nothing is selected.
            return SelectedTemplate != null && SelectedTemplate.UniqueId.Equals((string) value);
        }

        public override void SetModelValueToEmpty()
        {
            if (QuestionnaireData != null)
            {
                // Photos are deleted while the data is still available to find them.
                App.DB.DeleteQuestionnairePhotos(QuestionnaireData);
            }
            SelectedTemplate = null;
            QuestionnaireData = null;
            // The reference is reset so that any later data, even the same object, rebuilds the
            // sections. The call below clears the sections because the data is now null.
            _currentQuestionnaireData = null;
            SetQuestionnaireSections();
        }

        public override void OnShow()
        {
            // Templates are reloaded each time the field is shown. The selection is then pointed
            // at the reloaded instance with the same UniqueId. If no reloaded template matches,
            // the old instance is kept.
            Templates = App.DB.GetMatchingTemplateBasedTemplates<TDataModel>(RecordValue.Field, RecordValue.Record);
            RefreshSelectedTemplate();
        }

        private void RefreshSelectedTemplate()
        {
            if (SelectedTemplate == null)
            {
                return;
            }
            var updatedTemplate = Templates.FirstOrDefault(t => t.UniqueId == SelectedTemplate.UniqueId);
            if (updatedTemplate != null)
            {
                SelectedTemplate = updatedTemplate;
            }
        }

        public override void SaveFieldValue()
        {
            base.SaveFieldValue();
            // Rebuilds sections after saving in case the questionnaire changed; unchanged data
            // keeps the current sections.
            SetQuestionnaireSections();
        }

        /// <summary>
        /// Sends the answer to every section. Each section uses the section and question indexes to
        /// decide what it shows.
        /// </summary>
        internal void UpdateVisibility(int sectionIndex, int questionIndex, string result)
        {
            foreach (var questionSection in QuestionnaireSections)
            {
                questionSection.UpdateVisibility(sectionIndex, questionIndex, result);
            }
        }

        internal void ReCalculateResult()
        {
            if (HasScorableSection)
            {
                CalculateScore();
            }
            else
            {
                ClearResult();
            }
        }

        /// <summary>
        /// Score and Percentage are removed from the JSON, and Result is stored as "". MaxScore
        /// still gets the sum of the sections' maxima, so the total stays known without a score.
        /// </summary>
        private void ClearResult()
        {
            Result = "";
            Score = null;
            Percentage = null;
            MaxScore = QuestionnaireSections.Sum(q => (double?) q.CalculatedMaxScore) ?? 0;
        }
    }
}
