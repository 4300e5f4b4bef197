/*
 * A Map subclass that adds nothing and behaves as a plain Xamarin.Forms Map.
 */
using Xamarin.Forms.Maps;

namespace Roam.View.Controls
{
    public class FormMap : Map
    {
        public FormMap()
        {
        }
    }
}
