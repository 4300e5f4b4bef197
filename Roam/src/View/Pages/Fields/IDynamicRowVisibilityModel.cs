/*
 * Exposes the dynamic layouts and the layouts to show, both as strings.
 */
namespace Roam.View.Pages.Fields
{
    public interface IDynamicRowVisibilityModel
    {
        string DynamicLayouts { get; }
        string GetLayoutsToShow();
    }
}
