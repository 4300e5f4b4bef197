/*
 * Exposes one answer item's JSON fields, read from the token on every access, plus a settable
 * display label that falls back to the JSON label while it is unset.
 */
using Newtonsoft.Json.Linq;

namespace Roam.View.Pages.Questions
{
    public class QuestionAnswer
    {
        readonly JToken _questionItemData;

        string _displayLabel;

        public string CommentsLabel => (string)_questionItemData["commentsLabel"];
        public string ShowComments => (string)_questionItemData["showComments"];

        /// <summary>
        /// These comparisons are exact and case-sensitive, so any other showComments value, or none
        /// at all, leaves comments neither optional nor required.
        /// </summary>
        public bool CommentsOptional => ShowComments == "optional";
        public bool CommentsRequired => ShowComments == "always";
        public bool AllowComments => CommentsOptional || CommentsRequired;

        public double? Value => (double?)_questionItemData["value"];
        public string Label => (string)_questionItemData["label"];

        public string DisplayLabel
        {
            get => _displayLabel ?? Label;
            set => _displayLabel = value;
        }

        public QuestionAnswer(JToken questionItemData)
        {
            _questionItemData = questionItemData;
        }
    }
}
