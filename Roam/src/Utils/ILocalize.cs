/*
 * Gives the current culture and region.
 */
using System.Globalization;

namespace Roam.Utils
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        
        RegionInfo GetCurrentRegionInfo();
    }
}
