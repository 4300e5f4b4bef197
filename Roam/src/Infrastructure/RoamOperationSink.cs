/*
 * Serilog sink that writes each rendered log event to the app repository's operation log. The
 * repository is resolved once from the Autofac container at construction.
 */
using System;
using Autofac;
using Roam.Data;
using Roam.Data.Model;
using Serilog.Core;
using Serilog.Events;

namespace Roam.Infrastructure
{
    public class RoamOperationSink : ILogEventSink
    {
        private readonly IRepository _repository;
        private readonly IFormatProvider _formatProvider;

        public RoamOperationSink(IFormatProvider formatProvider)
        {
            _repository = App.IocContainer.Resolve<IRepository>();
            _formatProvider = formatProvider;
        }
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(_formatProvider);
            // Levels map by name; a Serilog level with no same-named OperationLogLevel member
            // falls back to Information.
            bool levelParsed = Enum.TryParse(logEvent.Level.ToString(), out OperationLogLevel level);

            OperationLogLevel operationLogLevel = levelParsed ? level : OperationLogLevel.Information;

            _repository.Log(operationLogLevel, message, exception: logEvent.Exception);
        }
    }
}
