/*
 * Adds no answer control of its own and uses only what the base question content provides.
 */
namespace Roam.View.Pages.Questions.LabelQuestion
{
    using Data.Model.Templates;

    public class LabelQuestionContent<TDataModel> : BaseQuestionContent<TDataModel>
        where TDataModel : TemplateBasedDataModel, new()
    {
        public LabelQuestionContent()
        {
        }
    }
}
