/*
 * Adds a WriteTo.RoamOperationSink() configuration method that registers a new sink with the given
 * minimum level. The level defaults to Verbose, so by default it filters out no events.
 */
using System;
using Serilog;
using Serilog.Events;
using Serilog.Configuration;

namespace Roam.Infrastructure
{
    public static class RoamOperationSinkExtensions
    {
        public static LoggerConfiguration RoamOperationSink(
            this LoggerSinkConfiguration loggerConfiguration,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose,
            IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new RoamOperationSink(formatProvider), restrictedToMinimumLevel);
        }
    }
}
