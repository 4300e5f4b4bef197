/*
 * Wraps one questionnaire section's JSON object as a bindable model. Result, score, max,
 * percentage, visibility and applicability are read from and written straight into that object, so
 * edits stay in the template data. The constructor builds a question model for each JSON question
 * and restores the result band from stored values. Question changes come in through
 * ReCalculateResult, which sums question scores, picks a result band and then asks the field model
 * to recalculate. They also come in through UpdateVisibility, which applies the section's ShowWhen
 * rule and forwards the change to every question. ResultMapping, ResultMappingItem and
 * ShowWhenConfig are read-only views over nested JSON.
 */
using System;
using System.Linq;
using Autofac;
using Newtonsoft.Json.Linq;
using Roam.Data.Model.Templates;
using Roam.Infrastructure;
using Roam.Services;
using Roam.View.Pages.Fields.TemplateBased;
using Xamarin.Forms;

namespace Roam.View.Pages.Questions
{
    public class QuestionnaireSectionModel<TDataModel> : BaseQuestionnaireModel
        where TDataModel : TemplateBasedDataModel, new()
    {
        readonly INavigationService _navigationService;
        readonly ResultMapping _resultMapping;
        /// <summary>
        /// The current result band is not stored in the JSON; SetResultItem rebuilds it from the
        /// score or the percentage.
        /// </summary>
        ResultMappingItem _resultMappingItem;
        ExtendedObservableCollection<BaseQuestionModel<TDataModel>> _questions;

        public QuestionnaireFieldModel<TDataModel> FieldModel { get; }

        public JToken SectionData { get; }

        public bool ShowResult => FieldModel.ShowResult;

        public int SectionIndex { get; }

        public string Number => (string) SectionData["number"];

        public string Name => (string) SectionData["name"];

        public string Title => Number + " " + Name;

        /// <summary>
        /// Only the exact string "ALLOW" permits N/A; a missing key gives false.
        /// </summary>
        public bool AllowNa => SectionData["allowNA"]?.ToString() == "ALLOW";

        public string Result
        {
            get => (string) SectionData["result"];
            set
            {
                if (string.Equals(Result, value, StringComparison.Ordinal))
                {
                    return;
                }

                SectionData["result"] = value;
                OnPropertyChanged();
            }
        }

        public double? Score
        {
            get => (double?) SectionData["score"];
            set
            {
                // A missing key casts to null, so setting null on an absent score changes nothing
                // and raises no events.
                if ((double?) SectionData["score"] == value)
                {
                    return;
                }

                if (value == null)
                {
                    // Clearing removes the whole property instead of storing a JSON null; the ?.
                    // skips a key that is already absent.
                    SectionData["score"]?.Parent.Remove();
                }
                else
                {
                    SectionData["score"] = value;
                }

                OnPropertyChanged(nameof(CalculatedScore));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged();
            }
        }

        public double MaxScore
        {
            // The cast expects a numeric "max" in the section JSON.
            get => (double) SectionData["max"];
            set
            {
                if (MaxScore == value)
                {
                    return;
                }

                SectionData["max"] = value;
                OnPropertyChanged(nameof(CalculatedMaxScore));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged();
            }
        }

        public double? Percentage
        {
            // CalculateScore stores this on a 0 to 100 scale, so 7 out of 10 is stored as 70.
            get => (double?) SectionData["percentage"];
            set
            {
                if ((double?) SectionData["percentage"] == value)
                {
                    return;
                }

                if (value == null)
                {
                    SectionData["percentage"]?.Parent.Remove();
                }
                else
                {
                    SectionData["percentage"] = value;
                }

                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The weight multiplies both the score and the max; ReCalculateResult only scores the
        /// section when the weight is above zero.
        /// </summary>
        public double Weight => (double) SectionData["weight"];

        public bool CanBeScored => IsApplicable && IsVisible;

        /// <summary>
        /// Example: Score 7 and Weight 2 give 14. A null Score makes the product null, which falls
        /// back to 0, and a hidden or not-applicable section also gives 0.
        /// </summary>
        public double CalculatedScore => CanBeScored ? (Score * Weight) ?? 0 : 0;

        public double CalculatedMaxScore => CanBeScored ? MaxScore * Weight : 0;

        public ResultMappingItem ResultItem
        {
            get => _resultMappingItem;
            set
            {
                if (Equals(_resultMappingItem, value))
                {
                    return;
                }

                _resultMappingItem = value;
                OnPropertyChanged(nameof(ResultColor));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged();
            }
        }

        public ShowWhenConfig ShowWhen { get; }

        public bool IsVisible
        {
            // A missing "visible" key means visible; the private setter writes the flag back into
            // the JSON.
            get => (bool?) SectionData["visible"] ?? true;
            private set
            {
                if (IsVisible == value)
                {
                    return;
                }

                SectionData["visible"] = value;
                // Visibility feeds CanBeScored, so the derived scores are announced again.
                OnPropertyChanged(nameof(CanBeScored));
                OnPropertyChanged(nameof(CalculatedScore));
                OnPropertyChanged(nameof(CalculatedMaxScore));
                OnPropertyChanged();
            }
        }

        public Color ResultColor
        {
            get
            {
                // The colour is transparent when the section is N/A, when the field hides results,
                // or when no band matched.
                if (!IsApplicable || !ShowResult || ResultItem == null)
                {
                    return Color.Transparent;
                }

                return ResultItem?.Color ?? Color.Transparent;
            }
        }

        public string ResultSummary
        {
            get
            {
                if (!IsApplicable || !ShowResult || ResultItem == null)
                {
                    return string.Empty;
                }

                string summary = ResultItem?.Label;

                if (_resultMapping.ShowPercentage)
                {
                    // Example: with display "ALL", label "Pass", Percentage 66.7, Score 2 and
                    // MaxScore 3, the summary is "Pass 66% (2/3)"; Floor truncates the percentage
                    // rather than rounding it.
                    summary += $" {Math.Floor(Percentage ?? 0)}%";
                }

                if (_resultMapping.ShowScore)
                {
                    summary += $" ({Score:0.##}/{MaxScore:0.##})";
                }

                return summary;
            }
        }

        public bool IsApplicable
        {
            // A missing or null "notApplicable" flag reads as applicable; only an explicit
            // true makes the section not applicable.
            get => (bool?) SectionData["notApplicable"] != true;
            // The setter hands off to an async toggle that may ask the user to confirm, so the
            // stored value may change after the setter returns, or not at all.
            set => ToggleIsApplicable(value);
        }

        internal bool HasScorableAnswer => Questions.Any(q => q.HasScorableAnswer);

        public bool IsEditable { get; }

        public ExtendedObservableCollection<BaseQuestionModel<TDataModel>> Questions
        {
            get => _questions;
            set
            {
                if (Equals(Questions, value))
                {
                    return;
                }

                _questions = value;
                OnPropertyChanged(nameof(HasScorableAnswer));
                OnPropertyChanged();
            }
        }

        public QuestionnaireSectionModel(JToken sectionData, bool isEditable, QuestionnaireFieldModel<TDataModel> fieldModel,
            int index, INavigationService navigationService = null)
        {
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            // This is built from the raw argument because SectionData is not assigned yet; it
            // expects a "resultMapping" object that contains "items".
            _resultMapping = new ResultMapping(sectionData["resultMapping"]);
            SectionData = sectionData;
            SectionIndex = index;
            IsEditable = isEditable;
            FieldModel = fieldModel;
            ShowWhen = ShowWhenConfig.FromJson(SectionData["showWhen"]);

            // When a result was saved, the band is restored from the stored score or percentage
            // without recalculating.
            if (Result != null)
            {
                SetResultItem();
            }

            // Questions are built last because each one receives this section. questionIndex is
            // the position in the JSON array, counted before null models are filtered out, so it
            // still matches the raw data.
            var questions = sectionData["questions"]
                .Select((data, questionIndex) => BaseQuestionModel<TDataModel>.GetModelForQuestion<TDataModel>(data, this, questionIndex))
                .Where(m => m != null)
                .ToArray();

            Questions = new ExtendedObservableCollection<BaseQuestionModel<TDataModel>>(questions);
        }

        void CalculateScore()
        {
            // Order matters: MaxScore and Score go into the JSON first because the next lines read
            // them back, and the band is chosen only after Percentage is set. Example: questions
            // worth 4 and 6 that score 3 and 4 give MaxScore 10, Score 7 and Percentage 70.
            MaxScore = Questions.Sum(q => q.CalculatedMaxScore);
            Score = Questions.Sum(q => q.CalculatedScore);

            // A zero max gives 0 percent instead of dividing by zero.
            double? percentage = MaxScore > 0 ? Score / MaxScore : 0;
            Percentage = percentage * 100;

            SetResultItem();
            Result = ResultItem?.Label;
        }

        void SetResultItem()
        {
            // The mapping's calctype decides whether the band comes from the percentage or the raw
            // score; with no stored value, the band is cleared.
            double? value = _resultMapping.IsPercentageBased ? Percentage : Score;
            ResultItem = value != null ? _resultMapping.GetResult(value.Value) : null;
        }

        async void ToggleIsApplicable(bool isApplicable)
        {
            if (IsApplicable == isApplicable)
            {
                return;
            }

            bool performAction = true;

            // Only a switch to not applicable is guarded, and only when some question already has
            // an answer.
            if (!isApplicable)
            {
                if (Questions.Any(q => q.HasAnswer))
                {
                    performAction = await _navigationService.DisplayAlert(AppResources.NotApplicable, AppResources.NotApplicableConfirmation, AppResources.Yes, AppResources.No);
                }
            }

            if (performAction)
            {
                SectionData["notApplicable"] = !isApplicable;

                // Only questions whose state differs are changed. Each change re-runs the
                // visibility rules across the field, because other sections may depend on this
                // question's result.
                foreach (BaseQuestionModel<TDataModel> q in Questions.Where(q => q.IsApplicable != isApplicable))
                {
                    q.SetApplicability(isApplicable);
                    FieldModel.UpdateVisibility(SectionIndex, q.QuestionIndex, q.Result);
                }

                OnPropertyChanged(nameof(CalculatedScore));
                OnPropertyChanged(nameof(CalculatedMaxScore));
                OnPropertyChanged(nameof(ResultSummary));
                OnPropertyChanged(nameof(ResultColor));
            }

            // This is raised even when the user declines, so a bound control that already flipped
            // reverts to the stored value.
            OnPropertyChanged(nameof(IsApplicable));
        }

        internal void UpdateVisibility(int sectionIndex, int questionIndex, string result)
        {
            bool visible = EvaluateVisibilityCondition(sectionIndex, questionIndex, result);

            if (visible != IsVisible)
            {
                IsVisible = visible;
            }

            foreach (BaseQuestionModel<TDataModel> q in Questions)
            {
                q.UpdateVisibility(sectionIndex, questionIndex, result);
            }
        }

        internal void ReCalculateResult()
        {
            // A zero weight or no scorable answer clears the result; the field model recalculates
            // either way.
            if (Weight > 0 && HasScorableAnswer)
            {
                CalculateScore();
            }
            else
            {
                ClearResult();
            }

            FieldModel.ReCalculateResult();
        }

        void ClearResult()
        {
            // Result becomes an empty string rather than null. MaxScore is still recomputed, so
            // the section keeps its possible total.
            Result = "";
            Score = null;
            Percentage = null;
            MaxScore = Questions.Sum(q => q.CalculatedMaxScore);
            ResultItem = null;
        }

        bool EvaluateVisibilityCondition(int sectionIndex, int questionIndex, string result)
        {
            // Only a change from the controlling question decides visibility; any other change
            // keeps the current state. Example: the rule (0, 2, "Yes") hides the section when
            // question 2 of section 0 answers "No".
            if (ShowWhen != null &&
                ShowWhen.ControllingSectionIndex == sectionIndex &&
                ShowWhen.ControllingQuestionIndex == questionIndex)
            {
                return result == ShowWhen.Result;
            }

            return IsVisible;
        }
    }

    public class ResultMapping
    {
        readonly JToken _resultMappingData;

        /// <summary>
        /// Only "PERCENTAGE" switches banding to percentages; any other value uses the raw score.
        /// </summary>
        public bool IsPercentageBased => _resultMappingData["calctype"]?.ToString() == "PERCENTAGE";

        public System.Collections.Generic.IEnumerable<ResultMappingItem> Items { get; }

        public string Display => (string) _resultMappingData["display"];

        /// <summary>
        /// Display "ALL" enables both parts of the summary; a missing display enables neither.
        /// </summary>
        public bool ShowPercentage => Display == "ALL" || Display == "PERCENTAGE";

        public bool ShowScore => Display == "ALL" || Display == "SCORE";

        public ResultMapping(JToken resultMappingData)
        {
            _resultMappingData = resultMappingData;

            Items = resultMappingData["items"]
                .Select(itemData => new ResultMappingItem(itemData))
                .ToArray();
        }

        public ResultMappingItem GetResult(double resultValue)
        {
            // Returns the band with the highest boundary that is not above the value, or null when
            // the value is below every boundary. Example: with boundaries 0, 50 and 80, a value of
            // 70 gives the 50 band.
            return Items
                .OrderByDescending(i => i.Boundry)
                .FirstOrDefault(x => resultValue >= x.Boundry);
        }
    }

    public class ResultMappingItem
    {
        readonly JToken _itemData;

        public double Boundry => (double) _itemData["boundary"];

        public string Label => (string) _itemData["label"];

        public Color Color
        {
            get
            {
                // Known colour names map to fixed colours; any other name, or a missing one, gives
                // Color.Default.
                switch ((string) _itemData["colour"])
                {
                    case "dark_red": return Color.FromHex("C00000");
                    case "red": return Color.FromHex("FF0000");
                    case "orange": return Color.FromHex("FFC000");
                    case "yellow": return Color.FromHex("FFFF00");
                    case "light_green": return Color.FromHex("92D050");
                    case "green": return Color.FromHex("00B050");
                    case "light_blue": return Color.FromHex("00B0F0");
                    case "blue": return Color.FromHex("0070C0");
                    case "dark_blue": return Color.FromHex("002060");
                    case "purple": return Color.FromHex("7030A0");
                    default: return Color.Default;
                }
            }
        }

        public ResultMappingItem(JToken itemData) => _itemData = itemData;
    }

    public class ShowWhenConfig
    {
        readonly JToken _showWhenData;

        public int ControllingSectionIndex => (int) _showWhenData["controllingSectionIndex"];

        public int ControllingQuestionIndex => (int) _showWhenData["controllingQuestionIndex"];

        public string Result => (string) _showWhenData["result"];

        ShowWhenConfig(JToken showWhenData) => _showWhenData = showWhenData;

        /// <summary>
        /// Returns null when there is no "showWhen" key, and EvaluateVisibilityCondition treats
        /// that as having no rule.
        /// </summary>
        public static ShowWhenConfig FromJson(JToken showWhenData) => showWhenData == null ? null : new ShowWhenConfig(showWhenData);
    }
}
