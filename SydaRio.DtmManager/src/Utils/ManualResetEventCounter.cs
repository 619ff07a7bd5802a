using System.Threading;

namespace SydaRio.DtmManager.Utils
{
    /// <summary>
    /// Counts outstanding operations; the event is signaled whenever the count is zero or below, so
    /// Wait returns once all operations have ended.
    /// </summary>
    public class ManualResetEventCounter
    {
        #region Fields

        private ManualResetEvent _signal;
        private int _counter;
        private readonly object _syncRoot = new object();

        #endregion

        #region Constructors and Destructors

        public ManualResetEventCounter()
        {
            // The event starts signaled because the count is zero, so a Wait before any Increment
            // returns at once.
            _signal = new ManualResetEvent(true);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Increments the counter
        /// </summary>
        public void Increment()
        {
            lock (_syncRoot)
            {
                _counter++;
                // Only the step from zero to one resets the event; later increments leave it
                // unchanged.
                if (_counter == 1)
                {
                    // if the counter is incremented from zero to 1, reset the signal
                    _signal.Reset();
                }
            }
        }

        /// <summary>
        /// Decrements the counter
        /// </summary>
        public void Decrement()
        {
            lock (_syncRoot)
            {
                _counter--;
                // Using less than or equal means an extra Decrement still leaves the event
                // signaled, but the count goes negative and the next Increment does not reset it.
                if (_counter <= 0)
                {
                    // if the counter is decremented below or equal to zero, then set the signal
                    _signal.Set();
                }
            }
        }

        /// <summary>
        /// Waits with an infinite time.
        /// </summary>
        public void Wait()
        {
            _signal.WaitOne();
        }

        /// <summary>
        /// Waits, but maximum the given time.
        /// </summary>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        public void Wait(int millisecondsTimeout)
        {
            // The result of WaitOne is ignored, so callers cannot tell a timeout from a signal.
            _signal.WaitOne(millisecondsTimeout);
        }

        #endregion
    }
}
