// Stands in for Serilog.Sinks.Xamarin's AndroidLog sink: each event, formatted with the output template, goes to
// the console, this host's log.
using System;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        const string DefaultOutputTemplate = "[{Level}] {Message:l}{NewLine:l}{Exception:l}";

        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum, string outputTemplate = DefaultOutputTemplate,
            IFormatProvider formatProvider = null) =>
            sinkConfiguration.Sink(new ConsoleLogSink(new MessageTemplateTextFormatter(outputTemplate, formatProvider)), restrictedToMinimumLevel);

        class ConsoleLogSink : ILogEventSink
        {
            readonly MessageTemplateTextFormatter _formatter;

            public ConsoleLogSink(MessageTemplateTextFormatter formatter)
            {
                _formatter = formatter;
            }

            public void Emit(LogEvent logEvent)
            {
                // Like the Android log, one line per event, however the template ends.
                var text = new System.IO.StringWriter();
                _formatter.Format(logEvent, text);
                Console.Out.WriteLine(text.ToString().TrimEnd());
            }
        }
    }
}
