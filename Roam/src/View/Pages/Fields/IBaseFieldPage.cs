/*
 * Adds the page's ContentPage and a forced refresh to IParentElementPage.
 */
using Xamarin.Forms;

namespace Roam.View.Pages.Fields
{
    public interface IBaseFieldPage : IParentElementPage
    {
        ContentPage ElementContentPage { get; }
        void ForcePageRefresh();
    }
}
