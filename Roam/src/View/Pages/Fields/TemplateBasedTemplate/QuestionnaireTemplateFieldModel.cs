using Roam.Data.Model;

namespace Roam.View.Pages.Fields.TemplateBasedTemplate
{
    /// <summary>
    /// Questionnaire-template field. All of its behaviour comes from the generic base, typed to
    /// AlvovexQuestionnaireTemplate.
    /// </summary>
    public class QuestionnaireTemplateFieldModel : TemplateBasedTemplateFieldModel<AlvovexQuestionnaireTemplate>
    {
        public QuestionnaireTemplateFieldModel(AlvovexRecordValue value) : base(value)
        {
        }
    }
}
