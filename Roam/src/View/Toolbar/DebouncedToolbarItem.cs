using System;
using System.Threading.Tasks;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Toolbar
{
    /// <summary>
    /// A toolbar item that ignores taps while its last click is still running.
    /// </summary>
    public class DebouncedToolbarItem : ToolbarItem
    {
        public DebouncedToolbarItem(string iconFile, Func<Task> onClick) : this(onClick)
        {
            IconImageSource = iconFile;
        }

        /// <summary>
        /// Without an onClick the Command is left for a binding to set.
        /// </summary>
        protected DebouncedToolbarItem(Func<Task> onClick)
        {
            if (onClick == null)
                return;

            Command = new DebouncedCommand(async tcs =>
            {
                try
                {
                    await onClick();
                }
                finally
                {
                    tcs.SetResult(true);
                }
            });
        }
    }
}
