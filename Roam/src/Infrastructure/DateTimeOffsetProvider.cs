/*
 * Supplies the current local time, read from the system clock on each access.
 */
using System;

namespace Roam.Infrastructure
{
    public class DateTimeOffsetProvider : IDateTimeOffsetProvider
    {
        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
