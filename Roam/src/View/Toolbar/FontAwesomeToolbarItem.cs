using System;
using System.Threading.Tasks;
using Roam.Font;
using Xamarin.Forms;

namespace Roam.View.Toolbar
{
    /// <summary>
    /// A debounced toolbar item whose icon is a Font Awesome glyph.
    /// </summary>
    public class FontAwesomeToolbarItem : DebouncedToolbarItem
    {
        public FontAwesomeToolbarItem(string glyph, Func<Task> onClick = null) : base(onClick)
        {
            IconImageSource = new FontImageSource
            {
                Glyph = glyph,
                FontFamily = FontAwesome.Regular,
                Color = Color.White
            };
        }
    }
}
