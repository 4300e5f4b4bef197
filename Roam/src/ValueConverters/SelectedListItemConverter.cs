using System;
using System.Globalization;

namespace Roam.ValueConverters
{
    /// <summary>
    /// Shows a tick beside the list row whose value the page has selected, and an empty tick
    /// beside the others.
    /// </summary>
    public class SelectedListItemConverter : OneWayConverter
    {
        private readonly ISelectableListPage _page;

        public SelectedListItemConverter(ISelectableListPage page)
        {
            _page = page;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _page.IsValueSelected(value) ? ResourceImage.Tick : ResourceImage.NoTick;
        }
    }
}
