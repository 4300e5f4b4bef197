using System;

namespace Roam.Data.Model
{
    /// <summary>
    /// Thrown with a message when a reference-data hierarchy is too deep to process.
    /// </summary>
    public class DeepHierarchyException : Exception
    {
        public DeepHierarchyException(string message) : base(message) { }
    }
}
