using System;

namespace Roam.Infrastructure
{
    /// <summary>
    /// Thrown when input or a record fails validation; the message, if any, is shown to the user.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException()
        {
        }

        public ValidationException(string message) : base(message)
        {
        }
    }
}
