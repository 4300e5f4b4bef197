/*
 * Wraps an async event handler so that events arriving while an earlier call is still awaiting are
 * dropped, not queued. The non-generic subclass fixes the argument type to EventArgs.
 */
using System;
using System.Threading.Tasks;

namespace Roam.Infrastructure
{
    public class DebouncedEventHandler<TEventArgs>
    {
        readonly Func<object, TEventArgs, Task> _handler;
        volatile bool _inProgress;

        public DebouncedEventHandler(Func<object, TEventArgs, Task> handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public async void Handle(object sender, TEventArgs args)
        {
            // An event raised during the await returns here at once, so it is lost rather than run
            // later.
            if (_inProgress)
            {
                return;
            }

            try
            {
                _inProgress = true;
                await _handler(sender, args);
            }
            finally
            {
                // Reset in finally so that a handler which throws still lets later events through.
                _inProgress = false;
            }
        }
    }

    public class DebouncedEventHandler : DebouncedEventHandler<EventArgs>
    {
        public DebouncedEventHandler(Func<object, EventArgs, Task> handler) : base(handler)
        {
        }
    }
}
