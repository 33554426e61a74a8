/*
 * Serves a fixed answer on loopback port 13 from a background thread and calls
 * NistDateTimeHelper.GetNistDate, which the class summary says connects there. The tests cover
 * parsing the answer, an answer that arrives late, one not marked UTC(NIST), and Now.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Help;
using Xunit;

namespace Tests
{
    /// <summary>
    /// NistServers in the tests' config points NistDateTimeHelper at 127.0.0.1, where these tests answer on port 13.
    /// </summary>
    public class NistTests
    {
        private static DateTime GetNistDateAnswering(string answer, int delayMilliseconds = 0)
        {
            var listener = new TcpListener(IPAddress.Loopback, 13);
            listener.Start();
            var thread = new Thread(() =>
            {
                try
                {
                    // Each connection is served in turn, so a second connection from the helper
                    // gets the same answer.
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        {
                            // The delay holds the answer back to imitate a slow server.
                            Thread.Sleep(delayMilliseconds);
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            client.GetStream().Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true };
            thread.Start();
            try
            {
                return NistDateTimeHelper.GetNistDate();
            }
            finally
            {
                // Stopping the listener in finally frees the port for the next test even if
                // GetNistDate throws. It also makes AcceptTcpClient throw, which ends the thread.
                listener.Stop();
            }
        }

        [Fact]
        public void GetNistDateReadsTheDaytimeAnswer()
        {
            // The "25-03-04 05:06:07" fields are expected to read as year 2025, March 4, 05:06:07.
            var date = GetNistDateAnswering("\n60738 25-03-04 05:06:07 00 0 0  50.0 UTC(NIST) * \n");

            Assert.Equal(new DateTime(2025, 3, 4, 5, 6, 7), date);
        }

        [Fact]
        public void GetNistDateWaitsForAnAnswerTakingLongerThanAFewMilliseconds()
        {
            var date = GetNistDateAnswering("\n60738 25-03-04 05:06:07 00 0 0  50.0 UTC(NIST) * \n", 200);

            Assert.Equal(new DateTime(2025, 3, 4, 5, 6, 7), date);
        }

        [Fact]
        public void GetNistDateGivesTheDummyDateForAnotherAnswer()
        {
            // Only the UTC(PTB) tag differs from the answer above, and the result is a date in
            // year 1000.
            var date = GetNistDateAnswering("\n60738 25-03-04 05:06:07 00 0 0  50.0 UTC(PTB)  * \n");

            Assert.Equal(1000, date.Year);
        }

        [Fact]
        public void NowIsTheLocalTimeWithoutServer()
        {
            TestLogging.Init();

            // No listener is running here. The result must lie within the 15 seconds before the
            // check.
            var now = NistDateTimeHelper.Now;

            Assert.InRange(now, DateTime.Now.AddSeconds(-15), DateTime.Now);
        }
    }
}
