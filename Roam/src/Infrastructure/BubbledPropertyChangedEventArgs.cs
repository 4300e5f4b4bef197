/*
 * Adds a Source object to property-change event data, set once at construction next to the
 * property name.
 */
using System.ComponentModel;

namespace Roam.Infrastructure
{
    public class BubbledPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public object Source { get; }

        public BubbledPropertyChangedEventArgs(object source, string propertyName)
            : base(propertyName)
        {
            Source = source;
        }
    }
}
