/*
 * Gives each platform its own form of the medium font name: a plain name on iOS, file#family
 * elsewhere.
 */
using Roam.Utils;

namespace Roam.Font
{
    public class BlenderFont
    {
        public static string Medium => PlatformUtils.On(iOS: "BlenderPro-Medium",
                                                        UWP: "BlenderPro-Medium.otf#Blender Pro Medium",
                                                        Android: "Assets/Fonts/BlenderPro-Medium.otf#Blender Pro Medium");
    }
}
