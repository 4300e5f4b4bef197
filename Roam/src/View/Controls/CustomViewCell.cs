using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// The base of the app's list cells.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}
