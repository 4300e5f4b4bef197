using System;
using Xamarin.Forms;

namespace Roam.Utils.PhotoAnnotation.TouchTracking
{
    /// <summary>
    /// One touch event: Id tells the fingers apart, Location is relative to the element carrying the effect.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public Point Location { get; }

        public bool IsInContact { get; }
    }

    // Enumeration of actions
    public enum TouchActionType
    {
        /// <summary>
        /// Touch phases in the order a gesture usually reports them.
        /// </summary>
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    // Delegate declaration
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
