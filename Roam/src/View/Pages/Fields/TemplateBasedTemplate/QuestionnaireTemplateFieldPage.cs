/*
 * Questionnaire-template field page: the three property names set below tell the generic base
 * which members hold a template's display name, its identifier and the model's template list.
 */
using Roam.Data.Model;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.TemplateBasedTemplate
{
    public class QuestionnaireTemplateFieldPage : TemplateBasedTemplateFieldPage<QuestionnaireTemplateFieldModel, AlvovexQuestionnaireTemplate>
    {
        public QuestionnaireTemplateFieldPage(string formName,
                                             AlvovexRecordValue value,
                                             bool isElementEditable)
                                             : base(formName, value, isElementEditable)
        {
            // These names are assigned only after the base constructor has returned.
            DataModelTemplateNameProp = nameof(AlvovexQuestionnaireTemplate.Name);
            DataModelTemplateIDProp = nameof(AlvovexQuestionnaireTemplate.UniqueId);
            FieldModelTemplateTemplatesProp = nameof(QuestionnaireTemplateFieldModel.Templates);
        }
    }
}
