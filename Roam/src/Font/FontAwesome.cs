/*
 * Maps the regular and light icon font weights to the reference each platform expects. iOS gets a
 * registered name. UWP and Android get a font file path with a '#' family suffix.
 */
using Roam.Utils;

namespace Roam.Font
{
    public static class FontAwesome
    {
        public static string Regular => PlatformUtils.On(iOS: "FontAwesome5Pro-Regular",
                                                         UWP: "fa-regular-400.ttf#Font Awesome 5 Pro",
                                                         Android: "Assets/Fonts/fa-regular-400.ttf#Font Awesome 5 Pro");
        public static string Light => PlatformUtils.On(iOS: "FontAwesome5Pro-Light",
                                                         UWP: "fa-light-300.ttf#Font Awesome 5 Pro",
                                                         Android: "Assets/Fonts/fa-light-300.ttf#Font Awesome 5 Pro");
    }
}
