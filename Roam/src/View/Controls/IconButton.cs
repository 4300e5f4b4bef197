/*
 * A Button whose FontFamily is set at construction from PlatformUtils.On, which is given three
 * "PriteVan" font strings.
 */
namespace Roam.View.Controls
{
    using Font;
    using Utils;
    using Xamarin.Forms;

    public class IconButton : Button
    {
        public IconButton()
        {
            this.FontFamily = PlatformUtils.On("PriteVan", "PriteVan.ttf#PriteVan", "Assets/Fonts/PriteVan.ttf#PriteVan");
        }
    }
}
