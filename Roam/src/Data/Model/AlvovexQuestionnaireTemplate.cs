/*
 * Builds a questionnaire template model from a template DTO by passing this concrete type to the
 * base class's generic loader.
 */
using Roam.RestApi.DataTransferObjects;

namespace Roam.Data.Model
{
    public class AlvovexQuestionnaireTemplate : Templates.TemplateBasedDataModel
    {
        public static AlvovexQuestionnaireTemplate LoadFromDto(string uniqueId, TemplateDto templateDto)
        {
            return LoadFromDto<AlvovexQuestionnaireTemplate>(uniqueId, templateDto);
        }
    }
 
   
}
