/*
 * Resolves four text font weights to the font reference format each platform needs. Each property
 * passes its per-platform strings to PlatformUtils.On on every read.
 */
using Roam.Utils;

namespace Roam.Font
{
    public static class RobotoFont
    {
        /// <summary>
        /// On iOS the font is named directly. UWP uses the file name, then '#' and the family.
        /// Android prefixes the same string with the Assets/Fonts folder.
        /// </summary>
        public static string Light => PlatformUtils.On(iOS: "Roboto-Light",
                                                       UWP: "Roboto-Light.ttf#Roboto-Light",
                                                       Android: "Assets/Fonts/Roboto-Light.ttf#Roboto-Light");

        public static string Regular => PlatformUtils.On(iOS: "Roboto-Regular",
                                                         UWP: "Roboto-Regular.ttf#Roboto-Regular",
                                                         Android: "Assets/Fonts/Roboto-Regular.ttf#Roboto-Regular");

        public static string Medium => PlatformUtils.On(iOS: "Roboto-Medium",
                                                        UWP: "Roboto-Medium.ttf#Roboto-Medium",
                                                        Android: "Assets/Fonts/Roboto-Medium.ttf#Roboto-Medium");

        public static string Bold => PlatformUtils.On(iOS: "Roboto-Bold",
                                                      UWP: "Roboto-Bold.ttf#Roboto-Bold",
                                                      Android: "Assets/Fonts/Roboto-Bold.ttf#Roboto-Bold");
    }
}
