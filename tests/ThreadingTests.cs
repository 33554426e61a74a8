/*
 * Queues work items on CustomThreadPool with an id and sometimes a time limit. It checks that an
 * item running past its limit is logged as hanging, that one with the id "GetNistDate()" is ended,
 * and that an exception thrown by an item reaches the log.
 */
using System;
using System.Threading;
using Threading;
using Xunit;

namespace Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void WorkItemRunsAndIsLoggedWhenItHangsPastItsTime()
        {
            TestLogging.Init();
            var id = "hanging " + Guid.NewGuid().ToString("N");
            var started = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);

            // This item blocks until release is set, so it outlasts the 100 given with it.
            CustomThreadPool.QueueUserWorkItem(e =>
            {
                started.Set();
                release.WaitOne();
            }, id, 100);
            // A hanging GetNistDate() work item is also killed.
            var nistEnded = new ManualResetEvent(false);
            // The finally block sets nistEnded however the wait ends.
            CustomThreadPool.QueueUserWorkItem(e =>
            {
                try
                {
                    release.WaitOne();
                }
                finally
                {
                    nistEnded.Set();
                }
            }, "GetNistDate()", 100);

            Assert.True(started.WaitOne(5000));
            // The pool checks for hanging work items every 5 seconds.
            Assert.True(TestLogging.WaitFor(() => TestLogging.ReadLog().Contains("Thread is hanging: ID: " + id), 15000));
            // release is set only after this line, so nistEnded being set here means the pool
            // ended the item.
            Assert.True(nistEnded.WaitOne(15000));
            // Releasing lets the first item's thread finish.
            release.Set();
        }

        [Fact]
        public void WorkItemThatThrowsIsLogged()
        {
            TestLogging.Init();
            var marker = "failing " + Guid.NewGuid().ToString("N");

            CustomThreadPool.QueueUserWorkItem(e => { throw new InvalidOperationException(marker); }, "failing work item");

            // The item runs on a pool thread, so the log is polled instead of checked once.
            Assert.True(TestLogging.WaitFor(() => TestLogging.ReadLog().Contains(marker), 5000));
        }
    }
}
