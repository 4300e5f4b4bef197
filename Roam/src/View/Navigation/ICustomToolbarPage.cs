/*
 * Pages that implement this supply their own list of CustomToolbarItem entries.
 */
using System.Collections.Generic;
using Roam.View.Navigation;
using Xamarin.Forms;

namespace Roam.View.Navigation
{
    public interface ICustomToolbarPage
    {
        IList<CustomToolbarItem> GetToolbarItems();
    }
}
