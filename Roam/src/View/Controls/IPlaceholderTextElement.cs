/*
 * Text is read-only while Placeholder can be set, and the placeholder is shown or hidden on
 * demand.
 */
using Roam.Utils;

namespace Roam.View.Controls
{
    public interface IPlaceholderTextElement
    {
        string Text { get; }
        string Placeholder { get; set; }

        void ShowPlaceholder();
        void HidePlaceholder();
    }
}
