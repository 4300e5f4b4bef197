/*
 * Applies the app's brand styling: an accent colour palette and an optional custom logo. When the
 * custom styling feature is off, every colour falls back to the built-in defaults and no logo is
 * used. DownloadCustomLogo fetches the logo from the settings API and saves it to a file, or
 * deletes that file when the server returns nothing. UpdateStyling reads the accent codes from the
 * repository and the saved logo, then writes them into shared static style properties. Call
 * DownloadCustomLogo first if a newly fetched logo should appear in the next UpdateStyling.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Features;
using Roam.RestApi;
using Roam.Styles;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.Services
{
    public class StyleService : IStyleService
    {
        /// <summary>
        /// Used when the stored accent list has no usable code at the matching position.
        /// </summary>
        public static string DefaultAccent100ColorCode = "#E8F1FF";
        public static string DefaultAccent200ColorCode = "#D5E6FF";
        public static string DefaultAccent300ColorCode = "#B2D2FF";
        public static string DefaultAccent400ColorCode = "#73AEFF";
        public static string DefaultAccent500ColorCode = "#016BFF";
        public static string DefaultAccent800ColorCode = "#01419C";
        private static readonly string CustomLogoFilename = "customLogo.png";

        private readonly IRepository _repository;
        private readonly IFileUtils _fileUtils;
        private readonly IRoamConfigSettingsApi _settingsApi;

        private bool CustomStylingFeatureEnabled => Feature.IsEnabled<CustomStylingFeature>();

        public StyleService(IRepository repository, IFileUtils fileUtils, IRoamConfigSettingsApi settingsApi)
        {
            _repository = repository;
            _fileUtils = fileUtils;
            _settingsApi = settingsApi;
        }

        /// <summary>
        /// Does nothing while the feature is off, so a previously saved logo is kept. An empty or
        /// null response deletes the saved logo. Any other response is treated as Base64 and saved
        /// as bytes under the fixed file name.
        /// </summary>
        public async Task DownloadCustomLogo()
        {
            if (!CustomStylingFeatureEnabled)
            {
                return;
            }

            var logo = await _settingsApi.GetCustomLogo();

            if (string.IsNullOrEmpty(logo))
            {
                _fileUtils.DeleteCustomImage(CustomLogoFilename);
            }
            else
            {
                byte[] logoData = logo.FromBase64ToByteArray();

                _fileUtils.SaveCustomImage(CustomLogoFilename, logoData);
            }
        }

        /// <summary>
        /// Every colour setter is fed from a single read of the accent list, so all styles come
        /// from the same snapshot. The accent-500 colour is reused for several controls and as the
        /// gradient end. Assigning null to the logo happens when the feature is off or no file is
        /// saved.
        /// </summary>
        public void UpdateStyling()
        {
            string[] accentColors = GetAccentColorCodes();

            var accent500Color = GetAccent500Color(accentColors);

            Carousel.SelectedItemColour = accent500Color;
            CellStyles.TitleTextColor = accent500Color;
            FieldStyle.DropDownIconColor = accent500Color;
            NavigationBar.SelectedButtonColor = accent500Color;

            PageHeader.GradientStartColor = GetAccent800Color(accentColors);
            PageHeader.GradientEndColor = accent500Color;
            Palette.Common.Accent500 = accent500Color;
            Palette.Common.Accent400 = GetAccent400Color(accentColors);
            Palette.Common.Accent300 = GetAccent300Color(accentColors);
            Palette.Common.Accent200 = GetAccent200Color(accentColors);
            Palette.Common.Accent100 = GetAccent100Color(accentColors);

            ResourceImage.Logo = GetCustomLogo();
        }

        /// <summary>
        /// Null here stands for "use defaults" and is handled in GetAccentColorCode.
        /// </summary>
        private string[] GetAccentColorCodes()
        {
            if (!CustomStylingFeatureEnabled)
            {
                return null;
            }

            return _repository.GetAccentColorCodes();
        }

        private Color GetAccent500Color(string[] accentColors)
        {
            string accent500ColorCode = GetAccentColorCode(accentColors, 4);
            return DefaultColorCodeIfBlank(accent500ColorCode, DefaultAccent500ColorCode).ToColor();
        }

        /// <summary>
        /// colorLevel is a zero-based position in the stored list: 0 to 4 map to accents 100 to
        /// 500, and 7 maps to 800. ElementAtOrDefault returns null for a position past the end. For
        /// example, a five-entry list gives null at position 7, so accent 800 takes its default.
        /// </summary>
        private string GetAccentColorCode(string[] accentColors, int colorLevel)
        {
            if (accentColors == null)
            {
                return null;
            }

            return accentColors.ElementAtOrDefault(colorLevel);
        }

        /// <summary>
        /// Whitespace-only codes are treated as blank, as well as null and empty ones.
        /// </summary>
        private string DefaultColorCodeIfBlank(string colorCode, string defaultColorCode)
        {
            if (!string.IsNullOrWhiteSpace(colorCode))
            {
                return colorCode;
            }

            return defaultColorCode;
        }

        private Color GetAccent800Color(string[] accentColors)
        {
            string accent800ColorCode = GetAccentColorCode(accentColors, 7);
            return DefaultColorCodeIfBlank(accent800ColorCode, DefaultAccent800ColorCode).ToColor();
        }

        private Color GetAccent100Color(string[] accentColors)
        {
            string accent100ColorCode = GetAccentColorCode(accentColors, 0);
            return DefaultColorCodeIfBlank(accent100ColorCode, DefaultAccent100ColorCode).ToColor();
        }

        private Color GetAccent200Color(string[] accentColors)
        {
            string accent200ColorCode = GetAccentColorCode(accentColors, 1);
            return DefaultColorCodeIfBlank(accent200ColorCode, DefaultAccent200ColorCode).ToColor();
        }

        private Color GetAccent300Color(string[] accentColors)
        {
            string accent300ColorCode = GetAccentColorCode(accentColors, 2);
            return DefaultColorCodeIfBlank(accent300ColorCode, DefaultAccent300ColorCode).ToColor();
        }

        private Color GetAccent400Color(string[] accentColors)
        {
            string accent400ColorCode = GetAccentColorCode(accentColors, 3);
            return DefaultColorCodeIfBlank(accent400ColorCode, DefaultAccent400ColorCode).ToColor();
        }

        /// <summary>
        /// The stream factory builds a new MemoryStream over the same bytes on each call, so the
        /// image source can be read more than once. Returns null when the feature is off or no logo
        /// file is saved.
        /// </summary>
        private ImageSource GetCustomLogo()
        {
            var customImageData = CustomStylingFeatureEnabled ? _fileUtils.GetCustomImage(CustomLogoFilename) : null;
            if (customImageData != null)
            {
                return ImageSource.FromStream(() => new MemoryStream(customImageData));
            }

            return null;
        }
    }
}
