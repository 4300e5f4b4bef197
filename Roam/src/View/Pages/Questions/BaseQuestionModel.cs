/*
 * Base view model for one questionnaire question. It keeps nearly all question state in the JToken
 * it is given: every property reads and writes keys of QuestionData. Only the comment-display
 * flags and placeholder live in fields. Setters change the JSON and then raise change
 * notifications for the computed properties that depend on it. An answer goes through SetResult,
 * which stores result and numeric answer, rewrites linked related-subform records, has the section
 * recalculate its score for scored questions, and then asks the field model to re-evaluate
 * visibility. GetModelForQuestion picks the concrete subclass from the JSON "type".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Services;
using Roam.Utils;
using Roam.View.Pages.Questions.Attachments;
using Roam.View.Pages.Questions.RelatedRecords;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.View.Pages.Questions
{
    public abstract class BaseQuestionModel<TDataModel> : BaseQuestionnaireModel where TDataModel : TemplateBasedDataModel, new()
    {
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;
        /// <summary>
        /// These three flags live in fields rather than in QuestionData, so they are not written
        /// into the question JSON.
        /// </summary>
        private bool commentsRequired;
        private bool forceShowComments;
        private string? commentsPlaceholder;

        protected JToken QuestionData { get; }
        public QuestionType QuestionType { get; }
        public int QuestionIndex { get; }
        public QuestionnaireSectionModel<TDataModel> Section { get; }
        public AlvovexRecordValue RecordValue => Section.FieldModel.RecordValue;
        public AlvovexForm? RelatedSubform => Section.FieldModel.RelatedSubform;
        public AlvovexFormField? RelatedSubformLinkField => Section.FieldModel.RelatedSubformLinkField;
        public bool IsEditable => Section.IsEditable;
        public string? QuestionNumber => (string?) QuestionData["number"];
        public string? Question => (string?) QuestionData["question"];
        public string? Keyword => (string?) QuestionData["keyword"];
        public string Title => QuestionNumber + ". " + Question;
        /// <summary>
        /// A missing "max" reads as 0, which marks the question as unscored: ReCalculateResult and
        /// HasScorableAnswer both skip questions whose MaxScore is 0.
        /// </summary>
        public double MaxScore => (double?) QuestionData["max"] ?? 0;
        /// <summary>
        /// Unlike "max", "weight" is cast without a fallback, so scoring relies on the key being
        /// present.
        /// </summary>
        public double Weight => (double) QuestionData["weight"];
        public bool CanBeScored => IsApplicable && IsVisible;
        /// <summary>
        /// Example: Answer 2 and Weight 1.5 give 3. A null Answer makes the product null, and the
        /// ?? turns it into 0. A hidden or not-applicable question always scores 0.
        /// </summary>
        public double CalculatedScore => CanBeScored ? Answer * Weight ?? 0 : 0;
        public double CalculatedMaxScore => CanBeScored ? MaxScore : 0;
        /// <summary>
        /// These options compare the JSON value's string form with "ALLOW"; any other value or a
        /// missing key disables them. Related records and attachments are also switched off while
        /// the question is not applicable.
        /// </summary>
        public bool AllowRelatedRecords => QuestionData["allowRecords"]?.ToString() == "ALLOW" && IsApplicable;
        public bool AllowAttachments => QuestionData["attachmentsConfig"]?.ToString() == "ALLOW" && IsApplicable;
        public bool ShowOptions => AllowAttachments || AllowComments || AllowRelatedRecords || AllowNa;
        public bool AllowNa => QuestionData["allowNA"]?.ToString() == "ALLOW";
        /// <summary>
        /// Toggling N/A depends on the section's applicability, not on this question's own
        /// IsApplicable.
        /// </summary>
        public bool CanToggleNa => IsEditable && Section.IsApplicable;
        public string? InformationText => (string?) QuestionData["information"]?["informationText"];
        public string? InformationLink => (string?) QuestionData["information"]?["informationLink"];
        public bool ShowInformation => InformationText.HasValue() || InformationLink.HasValue();

        public IEnumerable<string> Attachments
        {
            // The getter deserializes a new array on each read.
            get => QuestionData["attachments"]?.ToObject<string[]>() ?? Enumerable.Empty<string>();
            private set
            {
                if (Equals(Attachments, value)) return;
                if (value == null)
                {
                    // Clearing moves the current server attachment list into "deletedAttachments",
                    // or an empty array if there is none, and then removes the "attachments"
                    // property itself. Parent of the value is its JProperty, so Remove drops the
                    // key.
                    QuestionData["deletedAttachments"] = (QuestionData["attachments"]?.ToObject<string[]>() != null
                        ? QuestionData["attachments"]
                        : new JArray())!;
                    QuestionData["attachments"]?.Parent?.Remove();
                }
                else
                {
                    // Assigning a list replaces it and resets "deletedAttachments" to empty.
                    QuestionData["attachments"] = JArray.FromObject(value);
                    QuestionData["deletedAttachments"] = new JArray();
                }

                OnPropertyChanged();
            }
        }

        public IEnumerable<JToken> LocalAttachments
        {
            // Entries are either JObjects carrying "fileId" and "fileName", or plain string file
            // ids; ClearAnswer and RemoveAttachment handle both shapes.
            get => QuestionData["photosAttached"] ?? Enumerable.Empty<JToken>();
            private set
            {
                if (Equals(LocalAttachments, value)) return;
                if (value == null)
                {
                    QuestionData["photosAttached"]?.Parent?.Remove();
                }
                else
                {
                    QuestionData["photosAttached"] = JArray.FromObject(value);
                }

                OnPropertyChanged();
            }
        }

        public AnswerConfig AnswerConfig { get; }
        public ShowWhenConfig? ShowWhen { get; }

        public bool IsVisible
        {
            // A missing "visible" key reads as visible.
            get => (bool?) QuestionData["visible"] ?? true;
            private set
            {
                if (IsVisible == value) return;
                QuestionData["visible"] = value;
                // The scoring properties depend on IsVisible through CanBeScored, so they are
                // refreshed along with it.
                OnPropertyChanged(nameof(CanBeScored));
                OnPropertyChanged(nameof(CalculatedScore));
                OnPropertyChanged(nameof(CalculatedMaxScore));
                OnPropertyChanged();
            }
        }

        public virtual bool AllowComments => false;

        public bool CommentsRequired
        {
            get => commentsRequired;
            set
            {
                if (commentsRequired == value) return;
                commentsRequired = value;
                OnPropertyChanged(nameof(ShowComments));
                OnPropertyChanged();
            }
        }

        public bool ForceShowComments
        {
            get => forceShowComments;
            set
            {
                if (forceShowComments == value) return;
                forceShowComments = value;
                OnPropertyChanged(nameof(ShowComments));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The comment box appears only when the subclass allows comments and they are required,
        /// already have text, or the user asked to show them.
        /// </summary>
        public bool ShowComments => AllowComments && (CommentsRequired || Comments.HasValue() || ForceShowComments);

        public string? CommentsPlaceholder
        {
            get => commentsPlaceholder;
            set
            {
                if (string.Equals(commentsPlaceholder, value, StringComparison.Ordinal)) return;
                commentsPlaceholder = value;
                OnPropertyChanged();
            }
        }

        public ICommand ForceShowCommentsCommand { get; }
        public ICommand OpenRelatedRecordsCommand { get; }
        public ICommand OpenAttachmentsCommand { get; }
        public ICommand OpenInformationLinkCommand { get; }

        public string? Result
        {
            get => (string?) QuestionData["result"];
            private set
            {
                if (string.Equals(Result, value, StringComparison.Ordinal)) return;
                // A null value removes the key instead of storing a JSON null; HasAnswer then
                // reads false.
                if (value == null) QuestionData["result"]?.Parent?.Remove();
                else QuestionData["result"] = value;
                OnPropertyChanged(nameof(HasAnswer));
                OnPropertyChanged(nameof(HasScorableAnswer));
                OnPropertyChanged(nameof(QuestionInfo));
                OnPropertyChanged();
            }
        }

        public double? Answer
        {
            get => (double?) QuestionData["answer"];
            private set
            {
                if (Answer.Equals(value)) return;
                if (value == null) QuestionData["answer"]?.Parent?.Remove();
                else QuestionData["answer"] = value;
                OnPropertyChanged(nameof(CalculatedScore));
                OnPropertyChanged(nameof(QuestionInfo));
                OnPropertyChanged();
            }
        }

        private int SectionIndex => Section.SectionIndex;

        /// <summary>
        /// Result and Answer are set first so that QuestionInfo in UpdateRelatedRecords and the
        /// section recalculation see the new values. The visibility pass then receives the new
        /// Result so questions controlled by this one can react.
        /// </summary>
        protected void SetResult(string? result, double? answer = null)
        {
            Result = result;
            Answer = answer;
            UpdateRelatedRecords();
            ReCalculateResult();
            Section.FieldModel.UpdateVisibility(SectionIndex, QuestionIndex, Result);
        }

        /// <summary>
        /// Unlike SetResult, this does not trigger a visibility pass.
        /// </summary>
        private void ClearResult()
        {
            Result = null;
            Answer = null;
            UpdateRelatedRecords();
            ReCalculateResult();
        }

        /// <summary>
        /// Unscored questions (MaxScore 0) do not ask the section to recalculate.
        /// </summary>
        private void ReCalculateResult()
        {
            if (MaxScore > 0) Section.ReCalculateResult();
        }

        public string? Comments
        {
            get => (string?) QuestionData["comments"];
            set
            {
                if (string.Equals(Comments, value, StringComparison.Ordinal)) return;
                if (value == null) QuestionData["comments"]?.Parent?.Remove();
                else QuestionData["comments"] = value;
                OnPropertyChanged(nameof(ShowComments));
                OnPropertyChanged();
            }
        }

        internal bool HasAnswer => IsApplicable && Result.HasValue();
        
        internal bool HasScorableAnswer => MaxScore > 0 && HasAnswer;

        public bool IsApplicable
        {
            // A missing or null "notApplicable" key reads as applicable; only an explicit true
            // makes the question not applicable.
            get => (bool?) QuestionData["notApplicable"] != true;
            // ToggleIsApplicable is async void, so the setter returns before any confirmation; the
            // stored value changes later or not at all.
            set => ToggleIsApplicable(value);
        }

        protected BaseQuestionModel(JToken questionData, QuestionType questionType, 
            QuestionnaireSectionModel<TDataModel> section, int questionIndex, 
            INavigationService navigationService = null!, IRepository repository = null!)
        {
            // When no service is injected, it is resolved from the app's Autofac container.
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>(); ;
            _repository = repository ?? App.IocContainer.Resolve<IRepository>(); ;
            QuestionData = questionData;
            QuestionIndex = questionIndex;
            QuestionType = questionType;
            Section = section;
            AnswerConfig = new AnswerConfig(QuestionData["answerConfig"]);
            ShowWhen = ShowWhenConfig.FromJson(QuestionData["showWhen"]);
            SetAnswerDisplayLabels(AnswerConfig, QuestionType);
            // Each command action completes the TaskCompletionSource it receives once its work is
            // done. The modal-opening actions complete it only after the push has been awaited.
            ForceShowCommentsCommand = new DebouncedCommand(tcs =>
            {
                ForceShowComments = true;
                tcs.SetResult(true);
            });
            OpenRelatedRecordsCommand = new DebouncedCommand(OpenRelatedRecords);
            OpenAttachmentsCommand = new DebouncedCommand(OpenAttachments);
            OpenInformationLinkCommand = new DebouncedCommand(OpenInformationLink);
        }

        private void OpenInformationLink(TaskCompletionSource<bool> tcs)
        {
            // Only an absolute URI is opened; a missing or relative link does nothing, but the
            // command still completes.
            if (Uri.TryCreate(InformationLink, UriKind.Absolute, out var uri))
            {
                Device.OpenUri(uri);
            }

            tcs.SetResult(true);
        }

        private static void SetAnswerDisplayLabels(AnswerConfig answerConfig, QuestionType questionType)
        {
            if (questionType != QuestionType.Checkbox) return;

            foreach (var answer in  answerConfig.Answers)
            {
                // For checkbox questions, the answer labelled "Checked" displays as Yes and every
                // other answer displays as No.
                answer.DisplayLabel = answer.Label == "Checked"
                    ? AppResources.Yes
                    : AppResources.No;
            }
        }

        private async void OpenRelatedRecords(TaskCompletionSource<bool> tcs)
        {
            await _navigationService.PushModalAsync<RelatedRecordsPageModel<TDataModel>>(m =>
            {
                m.Initialise(this);
            });
            tcs.SetResult(true);
        }
        private async void OpenAttachments(TaskCompletionSource<bool> tcs)
        {
            await _navigationService.PushModalAsync<AttachmentsPageModel<TDataModel>>(m =>
            {
                m.Initialise(this);
            });
            tcs.SetResult(true);
        }

        /// <summary>
        /// Clears the result, the comments and any attached files.
        /// </summary>
        protected virtual void ClearAnswer()
        {
            ClearResult();
            Comments = null;
            if (!Attachments.IsNullOrEmpty() || !LocalAttachments.IsNullOrEmpty())
            {
                foreach (var attachment in LocalAttachments)
                {
                    // JObject entries are deleted as photos or as other files depending on the
                    // file name's extension; plain string entries are treated as photo file ids.
                    if (attachment is JObject)
                    {
                        var fileId = attachment["fileId"]!.ToString();
                        if (attachment["fileName"]!.ToString().HasImageExtension())
                        {
                            _repository.DeletePhotoFiles(fileId);
                        }
                        else
                        {
                            _repository.DeleteAttachmentFile(fileId);
                        }
                    }
                    else
                    {
                        _repository.DeletePhotoFiles((string)attachment);
                    }
                }

                // Null is passed on purpose to take the setters' removal branch: the local list
                // key is dropped, and the server attachment ids move into "deletedAttachments".
                LocalAttachments = null!;
                Attachments = null!;
            }
        }

        private async void ToggleIsApplicable(bool isApplicable)
        {
            if (IsApplicable == isApplicable) return;
            var confirmed = true;
            // The prompt is shown only when changing applicability would discard an existing
            // answer; otherwise the change goes ahead.
            if (HasAnswer)
            {
                confirmed = await _navigationService.DisplayAlert(AppResources.NotApplicable,
                    AppResources.NotApplicableConfirmation, AppResources.Yes, AppResources.No);
            }

            if (confirmed)
            {
                SetApplicability(isApplicable);
                Section.FieldModel.UpdateVisibility(SectionIndex, QuestionIndex, Result);
            }
            else
            {
                // When the user declines, the value is not changed, but the notification makes a
                // bound toggle read the stored value again and snap back.
                OnPropertyChanged(nameof(IsApplicable));
            }
        }

        /// <summary>
        /// This has no equality guard; it always writes the key and refreshes every property that
        /// depends on applicability.
        /// </summary>
        private void SetNotApplicable(bool notApplicable)
        {
            QuestionData["notApplicable"] = notApplicable;
            OnPropertyChanged(nameof(IsApplicable));
            OnPropertyChanged(nameof(AllowAttachments));
            OnPropertyChanged(nameof(AllowComments));
            OnPropertyChanged(nameof(ShowComments));
            OnPropertyChanged(nameof(AllowRelatedRecords));
            OnPropertyChanged(nameof(CalculatedMaxScore));
            OnPropertyChanged(nameof(CalculatedScore));
        }

        /// <summary>
        /// Creates the concrete question model from the JSON "type" using a case-insensitive enum
        /// parse, so "radio" and "Radio" both work. Radio and Checkbox share the segmented model. A
        /// missing, unknown or unhandled type returns null.
        /// </summary>
        public static BaseQuestionModel<TModel>? GetModelForQuestion<TModel>(
            JToken questionData, QuestionnaireSectionModel<TModel> sectionModel, int questionIndex)
            where TModel : TemplateBasedDataModel, new()
        {
            if (!Enum.TryParse((string) questionData["type"], true, out QuestionType type))
            {
                return null;
            }

            switch (type)
            {
                case QuestionType.Radio:
                case QuestionType.Checkbox:
                    return new SegmentedQuestion.SegmentedQuestionModel<TModel>(questionData, type, sectionModel, questionIndex);
                case QuestionType.Dropdown:
                    return new LookupQuestion.LookupQuestionModel<TModel>(questionData, type, sectionModel, questionIndex);
                case QuestionType.Text:
                    return new TextQuestion.TextQuestionModel<TModel>(questionData, type, sectionModel, questionIndex);
                case QuestionType.Number:
                    return new NumberQuestion.NumberQuestionModel<TModel>(questionData, type, sectionModel, questionIndex);
                case QuestionType.Date:
                    return new DateQuestion.DateQuestionModel<TModel>(questionData, type, sectionModel, questionIndex);
                case QuestionType.Label:
                    return new LabelQuestion.LabelQuestionModel<TModel>(questionData, type, sectionModel, questionIndex);
                default:
                    return null;
            }
        }

        internal void SetApplicability(bool isApplicable)
        {
            if (IsApplicable == isApplicable) return;
            // hadAnswer is captured before SetNotApplicable because HasAnswer depends on
            // IsApplicable and reads false once the question is marked not applicable.
            var hadAnswer = !isApplicable && HasAnswer;
            SetNotApplicable(!isApplicable);
            if (hadAnswer)
            {
                ClearAnswer();
            }
            else
            {
                // Without an answer to clear, only the section score needs refreshing, since
                // CalculatedMaxScore changes with applicability.
                ReCalculateResult();
            }
        }
        
        /// <summary>
        /// The list is copied and reassigned so the setter writes a new JArray and raises its
        /// notification; the change is then saved through the field model.
        /// </summary>
        public void AddAttachment(JToken attachment)
        {
            var updatedAttachments = LocalAttachments.ToList();
            updatedAttachments.Add(attachment);
            LocalAttachments = updatedAttachments;
            Section.FieldModel.Save();
        }

        public void RemoveAttachment(string fileId)
        {
            // JObject entries match on "fileId", and string entries match on their own text; every
            // entry with the given id is removed.
            LocalAttachments = LocalAttachments
                .Where(existing => existing is JObject ? !existing["fileId"]!.ToString().Equals(fileId) : !existing.ToString().Equals(fileId))
                .ToList();
            Section.FieldModel.Save();
        }

        /// <summary>
        /// Builds a new JObject on each read. UpdateRelatedRecords serializes it as the content of
        /// the related records' link field.
        /// </summary>
        public JObject QuestionInfo => new JObject
        {
            ["questionnaireName"] = Section.FieldModel.QuestionnaireName,
            ["sectionName"] = Section.Name,
            ["questionText"] = Question,
            ["questionResult"] = Result,
            ["questionAnswer"] = Answer,
            ["questionKeyword"] = Keyword,
            ["sectionIndex"] = Section.SectionIndex,
            ["questionIndex"] = QuestionIndex
        };

        /// <summary>
        /// Runs only when the question is editable and the field model has both a related subform
        /// and its link field.
        /// </summary>
        private void UpdateRelatedRecords()
        {
            if (!IsEditable ||  RelatedSubform == null || RelatedSubformLinkField == null) return;

            var allRelated = (RelatedSubform.GetQuestionRelatedRecords(RecordValue.Record, RelatedSubformLinkField, QuestionInfo));
            
            var info = QuestionInfo.ToString(Formatting.Indented);
            foreach (var related in allRelated)
            {
                var field = related.GetValueForField(RelatedSubformLinkField);
                // Records whose link field already holds this exact text are skipped, so unchanged
                // records are neither updated nor marked dirty.
                if (field.Value == info) continue;
                field.Value = info;
                _repository.Update(field);
                _repository.SetSubformRecordValueDirtyFlag(RecordValue.Record, RelatedSubform, true);
            }
        }

        /// <summary>
        /// Returns whether visibility changed. A question that becomes hidden while answered has
        /// its answer cleared, and ClearAnswer already recalculates, so the early return avoids a
        /// second recalculation.
        /// </summary>
        internal bool UpdateVisibility(int sectionIndex, int questionIndex, string? result)
        {
            var isVisible = EvaluateVisibilityCondition(sectionIndex, questionIndex, result);
            var didChange = isVisible != IsVisible;
            if (didChange)
            {
                IsVisible = isVisible;
                if (HasAnswer && !isVisible)
                {
                    ClearAnswer();
                    return didChange;
                }
                ReCalculateResult();
            }
            return didChange;
        }

        private bool EvaluateVisibilityCondition(int sectionIndex, int questionIndex, string? result)
        {
            // A hidden section hides every question in it. A question without a ShowWhen condition
            // simply follows its section's visibility.
            if (ShowWhen == null || !Section.IsVisible) return Section.IsVisible;
            // Only a change from the controlling question is evaluated: visible exactly when that
            // question's result equals ShowWhen.Result. Example: a condition on question 3 of
            // section 1 with Result "Yes" hides this question when that question is answered "No".
            if (ShowWhen != null && ShowWhen.ControllingSectionIndex == sectionIndex &&
                ShowWhen.ControllingQuestionIndex == questionIndex)
                return result == ShowWhen.Result;

            // A change from any other question leaves the current visibility as it is.
            return IsVisible;
        }

    }
}
