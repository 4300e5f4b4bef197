/*
 * The Label counterpart of IconButton, taking its FontFamily from the same three PlatformUtils.On
 * font strings.
 */
namespace Roam.View.Controls
{
    using Font;
    using Utils;
    using Xamarin.Forms;

    public class IconLabel : Label
    {
        public IconLabel()
        {
            this.FontFamily = PlatformUtils.On("PriteVan", "PriteVan.ttf#PriteVan", "Assets/Fonts/PriteVan.ttf#PriteVan");
        }
    }
}
