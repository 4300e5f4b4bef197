/*
 * Puts the current time behind an interface so other implementations can supply Now.
 */
using System;

namespace Roam.Infrastructure
{
    public interface IDateTimeOffsetProvider
    {
        DateTimeOffset Now { get; }
    }
}
