using System;

namespace Roam.Infrastructure
{
    /// <summary>
    /// Exception type for refresh-token failures, carrying only a message.
    /// </summary>
    public class RefreshTokenException : Exception
    {
        public RefreshTokenException(string message) : base(message) { }
    }
}
