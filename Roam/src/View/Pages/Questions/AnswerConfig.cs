/*
 * Reads numeric limits and a list of answer items from one JSON token. Min, Max and DecimalPlaces
 * are looked up on each access and become 0 when their key is absent.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Roam.View.Pages.Questions
{

    public class AnswerConfig
    {
        readonly JToken _answerConfigData;

        public double Min => ((double?)_answerConfigData["min"]) ?? 0;
        public double Max => ((double?)_answerConfigData["max"]) ?? 0;
        public int DecimalPlaces => ((int?)_answerConfigData["decimalPlaces"]) ?? 0;
        public IEnumerable<QuestionAnswer> Answers { get; set; }

        public AnswerConfig(JToken answerConfigData)
        {
            _answerConfigData = answerConfigData;
            // ToArray fixes the QuestionAnswer instances, so a DisplayLabel set on one of them is
            // kept across enumerations; without an "items" key, Answers is an empty array rather
            // than null.
            Answers = _answerConfigData["items"]
                ?.Select(item => new QuestionAnswer(item))
                .ToArray() ?? new QuestionAnswer[] { };
        }
    }
}
