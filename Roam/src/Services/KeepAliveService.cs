/*
 * Runs a background loop that calls App.ConnectivityOn once per server-configured interval until
 * it is stopped. Start always stops any running loop first, then reads the REST url and fetches
 * the mobile configuration. A new loop starts only when the url exists and KeepAlive is above
 * zero. Stop only cancels the token, and the loop disposes its own token source when it ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Roam.Services.Authentication;

namespace Roam.Services
{
    public class KeepAliveService : IKeepAliveService
    {
        private readonly IMobileConfigService _mobileConfigService;
        private bool _keepAliveRunning;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _keepAliveThread;

        public KeepAliveService(IMobileConfigService mobileConfigService)
        {
            _mobileConfigService = mobileConfigService;
            _keepAliveRunning = false;
        }

        public async Task Start()
        {
            // Stopping first means a repeated Start replaces the old loop instead of running a
            // second one.
            Stop();
            var mobileHubUrl = App.DB.GetServerRestUrl();
            if (mobileHubUrl != null)
            {
                var mobileConfig = await _mobileConfigService.GetConfiguration(mobileHubUrl);

                if (!_keepAliveRunning && mobileConfig.KeepAlive > 0)
                {
                    _keepAliveRunning = true;
                    _cancellationTokenSource = new CancellationTokenSource();
                    // The token source is handed to the loop, which disposes it on exit. Each
                    // Start therefore creates a fresh source.
                    _keepAliveThread = Task.Run(() => KeepAlive(mobileConfig.KeepAlive, _cancellationTokenSource), _cancellationTokenSource.Token);
                }
            }
        }

        public void Stop()
        {
            if (_keepAliveRunning)
            {
                _cancellationTokenSource.Cancel();
                _keepAliveRunning = false;
            }
        }

        private static async Task KeepAlive(int keepAliveInterval, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    await App.ConnectivityOn();

                    // KeepAlive is in seconds, so 30 gives a 30000 ms delay. Cancelling during the
                    // delay throws TaskCanceledException, which is caught below.
                    await Task.Delay(keepAliveInterval * 1000, cancellationTokenSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // No need to do anything.
            }
            finally
            {
                cancellationTokenSource.Dispose();
            }

        }
    }
}
