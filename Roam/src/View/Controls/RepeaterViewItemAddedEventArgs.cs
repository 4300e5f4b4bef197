using System;

namespace Roam.View.Controls
{
    /// <summary>
    /// The view a repeater view created and the item it shows.
    /// </summary>
    public class RepeaterViewItemAddedEventArgs : EventArgs
    {
        public RepeaterViewItemAddedEventArgs(Xamarin.Forms.View view, object model)
        {
            View = view;
            Model = model;
        }

        public Xamarin.Forms.View View { get; }

        public object Model { get; }
    }
}
