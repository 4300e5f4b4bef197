/*
 * Maps Android's default locale to .NET culture and region objects, falling back to English
 * culture and the AU region when conversion throws.
 */
using System.Globalization;
using Java.Util;
using Roam.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Roam.Droid.Localize_Android))]

namespace Roam.Droid
{

    public class Localize_Android : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            CultureInfo ci = null;
            var netLanguage = Locale.Default.ToString().Replace("_", "-"); // turns pt_BR into pt-BR
            try
            {
                // Example: pt_BR becomes pt-BR; any name CreateSpecificCulture rejects falls back
                // to "en".
                ci = CultureInfo.CreateSpecificCulture(netLanguage);
            }
            catch
            {
                ci = new CultureInfo("en");
            }
            return ci;
        }

        public RegionInfo GetCurrentRegionInfo()
        {
            var country = Locale.Default.Country;
            try
            {
                // Uses only the locale's country code; any exception from RegionInfo yields the AU
                // region.
                return new RegionInfo(country);
            }
            catch (System.Exception)
            {
                return new RegionInfo("AU");
            }
        }
    }
}
