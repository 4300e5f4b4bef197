/*
 * Lets a page react when its tab is selected.
 */
namespace Roam.View.Pages
{
    public interface ITabPage
    {
        void OnTabSelected();
    }
}
