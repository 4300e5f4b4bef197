using System;

namespace Roam.Utils.PhotoAnnotation.TouchTracking
{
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
