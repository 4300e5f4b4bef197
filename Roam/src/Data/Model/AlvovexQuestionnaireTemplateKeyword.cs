/*
 * Turns a template keyword DTO into a model that also records the form field the keyword belongs
 * to.
 */
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.Utils;

namespace Roam.Data.Model
{
    public class AlvovexQuestionnaireTemplateKeyword
    {
        public string FormFieldId { get; set; }

        public string Keyword { get; set; }

        public string Condition { get; set; }

        public static AlvovexQuestionnaireTemplateKeyword FromDto(TemplateBasedTemplateKeywordDto questionnaireTemplateKeywordDto,
            string formFieldId)
        {
            var model = new AlvovexQuestionnaireTemplateKeyword() { FormFieldId = formFieldId };
            // FormFieldId is set from the caller before SimpleMapper copies the DTO's values into
            // the model.
            SimpleMapper.Map(questionnaireTemplateKeywordDto, model);
            return model;
        }
    }
}
