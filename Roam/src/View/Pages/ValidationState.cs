/*
 * None comes first, so a default ValidationState is None.
 */
namespace Roam.View.Pages
{
    public enum ValidationState
    {
        None,
        Valid,
        Invalid
    }
}
