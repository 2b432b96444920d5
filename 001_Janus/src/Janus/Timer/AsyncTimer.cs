/*
 * One-shot or repeating timer that calls Callback with itself on a pool thread. Creating a timer
 * replaces any earlier one of the same object; Stop cancels it.
 */
using System.Threading;

namespace Janus.Timer
{
    internal class AsyncTimer
    {
        private readonly object _lock = new object();
        private System.Threading.Timer _timer;

        public AsyncTimer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public TimerCallback Callback { get; set; }

        public void CreateTimer(int dueMs)
        {
            start(dueMs, Timeout.Infinite);
        }

        public void CreateTimerWithRepeat(int dueMs, int repeatMs)
        {
            start(dueMs, repeatMs);
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_timer != null)
                    _timer.Dispose();
                _timer = null;
            }
        }

        private void start(int dueMs, int repeatMs)
        {
            lock (_lock)
            {
                if (_timer != null)
                    _timer.Dispose();
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(state => fire(timer), null, Timeout.Infinite, Timeout.Infinite);
                _timer = timer;
                timer.Change(dueMs, repeatMs);
            }
        }

        private void fire(System.Threading.Timer timer)
        {
            lock (_lock)
            {
                // A tick already queued by a timer that was stopped or replaced is dropped.
                if (timer != _timer)
                    return;
            }
            TimerCallback callback = Callback;
            if (callback == null)
                return;
            try
            {
                callback(this);
            }
            catch (System.Exception ex)
            {
                Janus.Debug.Debug.DBG.e("Timer " + Name + ": " + ex.Message);
            }
        }
    }
}
