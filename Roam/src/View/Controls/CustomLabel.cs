using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// The label used for text cut to a number of lines.
    /// </summary>
    public class CustomLabel : Label
    {
    }
}
