using System;

namespace Roam.Data.Model
{
    /// <summary>
    /// Thrown with a message when a reference-data hierarchy loops back on itself.
    /// </summary>
    public class CircularReferenceException : Exception
    {
        public CircularReferenceException(string message) : base(message) { }
    }
}
