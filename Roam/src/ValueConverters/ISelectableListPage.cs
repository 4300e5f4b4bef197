/*
 * Lets a caller ask whether a given value is selected.
 */
namespace Roam.ValueConverters
{
    public interface  ISelectableListPage
    {
        bool IsValueSelected(object value);
    }
}
