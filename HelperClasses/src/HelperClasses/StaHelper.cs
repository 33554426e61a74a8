/*
 * Runs subclass work on a single-threaded-apartment thread: Go runs Work and Reset runs Clear,
 * each on a new background STA thread. If the first attempt throws, the run waits one second and
 * tries once more, unless DontRetryWorkOnFailed is set. Any exception that still escapes is
 * swallowed. A shared ManualResetEvent is reset when a run starts and set when it ends.
 */
using System;
using System.Threading;

namespace ClipboardBase
{
    public abstract class StaHelper
    {
        #region Public Members

        public void Go()
        {
            // run the thread as STA(Single Thread Apartment)
            var thread = new Thread(DoWork) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Each call starts a new thread, so a Reset can overlap a running Go.
        /// </summary>
        public void Reset()
        {
            // run the thread as STA(Single Thread Apartment)
            var thread = new Thread(DoClear) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
        #endregion
        protected StaHelper()
        {

        }

        protected abstract void Work();
        protected abstract void Clear();

        #region Private members

        /// <summary>
        /// Shared by Work and Clear runs, so its state shows only whichever run last started or
        /// ended.
        /// </summary>
        private readonly ManualResetEvent _complete = new ManualResetEvent(false);

        private void DoWork()
        {
            try
            {
                try
                {
                    _complete.Reset();
                    Work();
                }
                catch (Exception)
                {
                    if (DontRetryWorkOnFailed)
                    {
                        throw;
                    }
                    Thread.Sleep(1000);
                    // The retry starts Work over from the beginning, so Work must tolerate a
                    // partly finished first attempt.
                    Work();
                }
            }
            catch (Exception)
            {
                // An exception left on this background thread would end the process.
            }
            finally
            {
                _complete.Set();
            }
        }

        private void DoClear()
        {
            try
            {
                try
                {
                    _complete.Reset();
                    Clear();
                }
                catch (Exception)
                {
                    if (DontRetryWorkOnFailed)
                    {
                        throw;
                    }
                    Thread.Sleep(1000);
                    Clear();
                }
            }
            catch (Exception)
            {
                // An exception left on this background thread would end the process.
            }
            finally
            {
                _complete.Set();
            }
        }

        /// <summary>
        /// Defaults to false, which means a failed Work or Clear is retried once.
        /// </summary>
        public bool DontRetryWorkOnFailed { get; set; }

        #endregion
    }
}
