/*
 * Raises Elapsed repeatedly at a fixed interval on a thread-pool task until disposed. Start turns
 * the loop on and Dispose turns it off and drops all subscribers.
 */
using System;
using System.Threading.Tasks;

namespace Miretra.Shared.Classes
{
    public class Timer : IDisposable
    {
        private readonly TimeSpan _interval;
        private bool _enabled;

        public Timer(TimeSpan interval)
        {
            _interval = interval;
            _enabled = false;
        }

        public event EventHandler Elapsed;

        /// <summary>
        /// Every call starts another loop sharing the same flag, so calling Start twice raises
        /// Elapsed twice per interval.
        /// </summary>
        public void Start()
        {
            _enabled = true;
            Task.Run(async () =>
            {
                while (_enabled)
                {
                    // Handlers run before the next delay starts, so the time between events is the
                    // interval plus handler time.
                    await Task.Delay(_interval);
                    Elapsed?.Invoke(this, null);
                }
            });
        }

        public void Dispose()
        {
            _enabled = false;
            // Clearing subscribers means a delay already in progress ends without firing anything.
            Elapsed = null;
        }
    }
}
