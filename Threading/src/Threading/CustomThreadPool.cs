/*
 * Runs each queued callback on its own BackgroundWorker and, every five seconds, drops finished
 * items and reports ones past their deadline. QueueUserWorkItem wraps the callback in a
 * CustomThread, adds it to a shared list guarded by locking the list itself, starts the checking
 * timer once, then starts the worker. While the callback runs, CustomThread records the thread it
 * is on so Kill can abort it. The worker's completion marks the item completed, which lets the
 * timer remove it; errors are logged only when Log.Logger.ErrorHandler is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Threading
{
    using System;
    using System.ComponentModel;
    using System.Timers;

    internal class CustomThread
    {
        private readonly WaitCallback _waitCallback;
        public string Id { get { return _id; } }

        private string _id;
        private TimeSpan _maxRunningTime;
        private DateTime _endTime;
        /// <summary>
        /// Set only once the worker actually begins, so an item still waiting for a thread never
        /// counts as hanging.
        /// </summary>
        private bool _hasBeenStarted;
        private BackgroundWorker _backgroundWorker;
        private Thread _workThread;
        /// <summary>
        /// Guards _workThread so that clearing it after the callback and aborting it in Kill do not
        /// interleave.
        /// </summary>
        private readonly object _workThreadLock = new object();
        public bool IsCompleted { get; private set; }

        public CustomThread(WaitCallback waitCallback, string id, TimeSpan maxRunningTime)
        {
            IsCompleted = false;

            _waitCallback = waitCallback;
            _id = id;
            _maxRunningTime = maxRunningTime;
        }

        /// <summary>
        /// The deadline is fixed here, not at construction. Any limit over one day becomes 300
        /// days, because adding the default TimeSpan of long.MaxValue ticks to DateTime.Now would
        /// overflow. The return value is read right after the asynchronous start, so it is usually
        /// false.
        /// </summary>
        public bool Run()
        {
            // https://stackoverflow.com/questions/793164/datetime-now-addyears100-lead-to-exception
            if (_maxRunningTime.TotalDays > 1) {
                _endTime = DateTime.Now + new TimeSpan(300, 0, 0, 0);
            } else {
                _endTime = DateTime.Now + _maxRunningTime;
            }

            _backgroundWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
            _backgroundWorker.DoWork += DoBackgroundWork;
            _backgroundWorker.RunWorkerCompleted += RunWorkerCompleted;
            _backgroundWorker.RunWorkerAsync();

            return IsCompleted;
        }

        /// <summary>
        /// Runs for normal, failed and cancelled work alike, so IsCompleted becomes true in each
        /// case. After an abort, e.Cancel makes the result cancelled rather than an error, so
        /// nothing is logged.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsCompleted = true;
            if (e.Error != null && Log.Logger.ErrorHandler != null)
                Log.Logger.ErrorHandler.LogException("Thread failed: ID: " + _id, e.Error);
        }

        private void DoBackgroundWork(object sender, DoWorkEventArgs e)
        {
            _hasBeenStarted = true;
            try
            {
                try
                {
                    _workThread = Thread.CurrentThread;
                    _waitCallback(null);
                }
                finally
                {
                    lock (_workThreadLock)
                    {
                        _workThread = null;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Killed, also when the abort lands just after the finally above: the thread goes on serving the pool.
                Thread.ResetAbort();
                e.Cancel = true;
            }
        }

        private void AsyncCallbackMethod(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                IsCompleted = true;
            }
        }

        public bool IsRunningTimeExpired()
        {
            // Example: for a 2000 ms limit, a started and unfinished item is expired once more
            // than two seconds have passed since Run.
            return _hasBeenStarted && !IsCompleted && DateTime.Now > _endTime;
        }

        public void Kill()
        {
            // IsBusy is false before Run and after completion, so killing such an item does
            // nothing.
            if (_backgroundWorker != null && _backgroundWorker.IsBusy)
            {
                _backgroundWorker.CancelAsync();
                // The work item can't see the cancellation, so it is ended on its thread.
                lock (_workThreadLock)
                {
                    if (_workThread != null)
                    {
                        _workThread.Abort();
                    }
                }
            }
        }
    }

    public static class CustomThreadPool
    {
        private static System.Timers.Timer s_Timer;
        private static bool s_TimerIsRunning;
        private static readonly List<CustomThread> s_ThreadList = new List<CustomThread>();

        public static void QueueUserWorkItem(WaitCallback waitCallback, string id, long maxRunningTime = long.MaxValue)
        {
            TimeSpan maxTimeSpan = new TimeSpan(long.MaxValue);
            if (maxRunningTime < long.MaxValue)
            {
                // Milliseconds become ticks; 2000 ms gives 2000 × 10,000 = 20,000,000 ticks, which
                // is two seconds.
                maxTimeSpan = new TimeSpan(maxRunningTime * TimeSpan.TicksPerMillisecond);
            }

            var customThread = new CustomThread(waitCallback, id, maxTimeSpan);
            AddThreadToList(customThread);
            StartCheckTimerIfNeeded();

            customThread.Run();
        }

        /// <summary>
        /// The check runs under the list lock, so concurrent callers create at most one timer. The
        /// flag is never reset, so the timer then runs for the rest of the process.
        /// </summary>
        private static void StartCheckTimerIfNeeded()
        {
            lock (s_ThreadList)
            {
                if (!s_TimerIsRunning)
                {
                    s_Timer = new System.Timers.Timer();
                    s_Timer.Interval = 5000;
                    s_Timer.Elapsed += TimerElapsed;
                    s_Timer.Enabled = true;
                    s_TimerIsRunning = true;
                }
            }
        }

        /// <summary>
        /// Finished items are removed before the deadline check, so items that completed since the
        /// last tick are not reported as hanging.
        /// </summary>
        private static void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            RemoveFinishedTasks();
            LogErrorsForHangingTasks();
        }

        private static void ListRunningTasks()
        {
            Console.WriteLine("RunningTasks:");
            foreach (var thread in s_ThreadList)
            {
                Console.WriteLine(thread.Id);
            }

            Console.WriteLine("-----------------------------------------------");
        }

        private static void LogErrorsForHangingTasks()
        {
            lock (s_ThreadList)
            {
                var threadsWithExpiredRunningTime = s_ThreadList.Where((p => p.IsRunningTimeExpired())).ToList();

                foreach (var thread in threadsWithExpiredRunningTime)
                {
                    // Only an item queued with exactly this id is killed; other expired items are
                    // only logged.
                    if (thread.Id.Equals("GetNistDate()"))
                        thread.Kill();

                    // Expiry is checked again after a possible kill, so no message is logged if
                    // the item has completed in the meantime.
                    if (thread.IsRunningTimeExpired() && Log.Logger.ErrorHandler != null)
                        Log.Logger.ErrorHandler.LogErrorMessage("Thread is hanging: ID: " + thread.Id);
                }
            }
        }

        private static void RemoveFinishedTasks()
        {
            lock (s_ThreadList)
            {
                // Matches are copied to a separate list first, because a List cannot be changed
                // while it is being enumerated.
                var threadsNeedingToBeRemoved = s_ThreadList.Where((p => p.IsCompleted)).ToList();
                foreach (var thread in threadsNeedingToBeRemoved)
                {
                    s_ThreadList.Remove(thread);
                }
            }
        }

        private static void AddThreadToList(CustomThread thread)
        {
            lock (s_ThreadList)
            {
                s_ThreadList.Add(thread);
            }
        }
    }
}
