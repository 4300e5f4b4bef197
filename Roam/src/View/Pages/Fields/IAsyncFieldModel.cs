/*
 * Reports whether an asynchronous operation is running and lets it be cancelled.
 */
namespace Roam.View.Pages.Fields
{
    public interface IAsyncFieldModel
    {
        bool IsPerformingAsyncOperation { get; }
        void CancelAsyncOperation();
    }
}
