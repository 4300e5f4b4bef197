/*
 * Describes one header button: its glyph, command and icon size.
 */
using System.Windows.Input;
using Roam.Utils;

namespace Roam.View.Pages.Fields
{
    public class ActionButton
    {
        public string Icon { get; set; }
        public ICommand Command { get; set; }
        /// <summary>
        /// PlatformUtils.On picks one of these three font references.
        /// </summary>
        public string FontFamily { get; set; } = PlatformUtils.On("TORVAVOFont", "TORVAVOFont.ttf#TORVAVOFont", "Assets/Fonts/TORVAVOFont.ttf#TORVAVOFont");
        public double IconSize { get; set; } = 20;
    }
}
