/*
 * Runs a list of polling methods again and again on a background timer, a fixed number of
 * milliseconds apart, once Start is called. A round that is still running when the next one is
 * due makes that next round be skipped, so the methods never overlap with themselves. The methods
 * handle their own errors; one that throws anyway ends its round, and the next round starts over.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Calls each polling method in turn every interval on a thread-pool timer.
    /// </summary>
    public class AsyncPoller
    {
        private readonly List<PollingMethod> _pollingMethods;
        private readonly int _interval;
        private Timer _timer;

        /// <summary>
        /// Set while a round runs; a tick that finds it set does nothing.
        /// </summary>
        private int _running;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncPoller"/> class.
        /// </summary>
        /// <param name="pollingMethods">The methods to call each round, in order.</param>
        /// <param name="interval">The time between rounds, in milliseconds.</param>
        public AsyncPoller(List<PollingMethod> pollingMethods, int interval)
        {
            _pollingMethods = new List<PollingMethod>(pollingMethods);
            _interval = interval;
        }

        /// <summary>
        /// Starts the rounds; the first one runs one interval from now. A second call restarts the
        /// timer.
        /// </summary>
        public void Start()
        {
            Stop();
            _timer = new Timer(Poll, null, _interval, _interval);
        }

        /// <summary>
        /// Stops the rounds; a round already running finishes.
        /// </summary>
        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void Poll(object state)
        {
            if (Interlocked.Exchange(ref _running, 1) == 1)
            {
                return;
            }

            try
            {
                foreach (PollingMethod pollingMethod in _pollingMethods)
                {
                    pollingMethod();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}
