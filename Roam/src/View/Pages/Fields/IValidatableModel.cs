/*
 * Keeps validity apart from display: ShouldDisplayAsInvalid is a separate flag, and the update
 * method can ignore the dirty flag when asked.
 */
namespace Roam.View.Pages.Fields
{
    public interface IValidatableModel
    {
        bool IsValid { get; }
        bool IsInvalid { get; }
        bool ShouldDisplayAsInvalid { get; }
        bool IsRequired { get; }
        string ValidationMessage { get; }
        void UpdateValidationStateAndDisplayErrors(bool ignoreDirtyFlag = false);
    }
}
