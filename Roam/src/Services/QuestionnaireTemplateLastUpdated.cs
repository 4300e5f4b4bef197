/*
 * Ties template time tracking to the questionnaire settings, starting from the times the
 * repository holds for questionnaire templates.
 */
using Roam.Data;
using Roam.Data.Model;

namespace Roam.Services
{
    public class QuestionnaireTemplateLastUpdated : TemplateLastUpdated
    {
        public QuestionnaireTemplateLastUpdated(IRepository repository)
            : base(repository, RoamSetting.QuestionnaireTemplateLastModified, RoamSetting.QuestionnaireTemplateLastDelete,
                repository.GetQuestionnaireTemplatesLastModified(), repository.GetQuestionnaireTemplatesLastDeleted())
        {
        }
    }
}
