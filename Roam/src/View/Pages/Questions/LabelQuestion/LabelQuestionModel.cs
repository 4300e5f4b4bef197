/*
 * Adds nothing to BaseQuestionModel; it passes the question data, type, section and index straight
 * to the base constructor.
 */
namespace Roam.View.Pages.Questions.LabelQuestion
{
    using Data.Model.Templates;
    using Newtonsoft.Json.Linq;

    public class LabelQuestionModel<TDataModel> : BaseQuestionModel<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        public LabelQuestionModel(JToken questionData, QuestionType questionType, QuestionnaireSectionModel<TDataModel> section, int questionIndex) : base(questionData, questionType, section, questionIndex)
        {
        }
    }
}
