/*
 * Builds a TemplateLastUpdated for walkthrough templates by handing the base the two walkthrough
 * settings and the repository's current last-modified and last-deleted values.
 */
using Roam.Data;
using Roam.Data.Model;

namespace Roam.Services
{
    public class WalkthroughTemplateLastUpdated : TemplateLastUpdated
    {
        public WalkthroughTemplateLastUpdated(IRepository repository)
            : base(repository, RoamSetting.WalkthroughTemplateLastModified, RoamSetting.WalkthroughTemplateLastDelete,
                repository.GetWalkthroughTemplatesLastModified(), repository.GetWalkthroughTemplatesLastDeleted())
        {
        }
    }
}
