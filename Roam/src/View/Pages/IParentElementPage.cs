/*
 * Gives the element's editability, the parent FormPage and a way to save the field value.
 */
namespace Roam.View.Pages
{
    public interface IParentElementPage
    {
        bool ElementEditable();
        FormPage ParentFormPage { get; set; }
        void SaveFieldValue();
    }
}
