/*
 * Builds a walkthrough template model from a template DTO by passing this concrete type to the
 * base class's generic loader.
 */
using Roam.RestApi.DataTransferObjects;

namespace Roam.Data.Model
{
    public class AlvovexWalkthroughTemplate : Templates.TemplateBasedDataModel
    {
        public static AlvovexWalkthroughTemplate LoadFromDto(string uniqueId, TemplateDto templateDto)
        {
            return LoadFromDto<AlvovexWalkthroughTemplate>(uniqueId, templateDto);
        }
    }
}
