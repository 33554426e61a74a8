using AbCommons.Internet;
using Log;
using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Threading;

namespace Help
{
    /// <summary>
    /// Supplies the current local time taken from a network daytime server, and falls back to the
    /// machine clock when no server answers.
    /// </summary>
    public static class NistDateTimeHelper
    {
        /// <summary>
        /// Marks "no server time obtained". Every failure check below compares against this value.
        /// </summary>
        private static readonly DateTime s_DummyDate = new DateTime(1000, 1, 1);

        /// <summary>
        /// Machine clock minus server UTC. It is stored after the first success so later calls skip
        /// the network, and nothing here ever clears it.
        /// </summary>
        private static TimeSpan? _cachedDifferenceToNistTime = null;

        public static DateTime Now
        {
            get
            {
                return GetDateTime();
            }
        }

        /// <summary>
        /// Server time is UTC, so the current local offset is added. Example: offset +01:00 and
        /// server 12:00:00 give 13:00:00.
        /// </summary>
        private static DateTime GetDateTime()
        {
            DateTime nistDate = GetNistDateWithTimeout();
            if (nistDate == s_DummyDate)
            {
                return DateTime.Now;
            }

            var difference = DateTime.Now - DateTime.UtcNow;
            return nistDate + difference;
        }

        /// <summary>
        /// Returns server UTC, or s_DummyDate when none was obtained. Example of the cached path: a
        /// first success at local 13:00:05 with server 12:00:00 stores 01:00:05, and a call at
        /// local 14:00:05 then returns 13:00:00.
        /// </summary>
        private static DateTime GetNistDateWithTimeout()
        {
            if (_cachedDifferenceToNistTime != null)
            {
                return DateTime.Now - _cachedDifferenceToNistTime.Value;
            }

            // Offline yields the sentinel without caching anything, so the next call tries the
            // network again.
            if (!InternetTools.IsOnline())
            {
                return s_DummyDate;
            }

            object syncLock = new object();
            // Timeout
            DateTime returnValue = s_DummyDate;
            AutoResetEvent ev = new AutoResetEvent(false);
            CustomThreadPool.QueueUserWorkItem(new WaitCallback((e) =>
            {
                // Watchdog that releases the wait after 11 seconds even if every worker fails, so
                // once it runs a caller blocks about that long at most.
                Thread.Sleep(11 * 1000);
                ev.Set();
            }), "rwerew61fs32f1sd68wer", long.MaxValue);

            WaitCallback action = null;
            for (int i = 0; i < 10; i++)
            {
                // All ten workers share one delegate. The first valid date releases the wait, and
                // the lock serialises writes to the shared result.
                if (action == null)
                {
                    // Try 10 times
                    action = new WaitCallback((e) =>
                    {
                        DateTime date = GetNistDate();
                        lock (syncLock)
                        {
                            if (date != s_DummyDate)
                            {
                                returnValue = date;
                                ev.Set();
                            }
                        }
                    });
                }
                CustomThreadPool.QueueUserWorkItem(action, "GetNistDate()", 10 * 1000);
            }
            // Workers still running after this returns only write to this call's captured locals.
            ev.WaitOne();

            if (returnValue != s_DummyDate)
            {
                // Only a real server time is cached, so after a failure the next call queries
                // again.
                _cachedDifferenceToNistTime = DateTime.Now - returnValue;
            }
            return returnValue;
        }


        /// <summary>
        /// Tries up to five randomly picked servers, possibly the same one twice, and returns the
        /// first valid UTC time. Returns s_DummyDate when all attempts fail; each failure is only
        /// logged.
        /// </summary>
        public static DateTime GetNistDate()
        {
            // Workers started in the same millisecond still try the servers in different orders.
            Random random = new Random(Guid.NewGuid().GetHashCode());

            DateTime result = s_DummyDate;
            string[] nistServers =
            {
                "nist1-ny.ustiming.org",
                "time-a.nist.gov",
                "nist1-chi.ustiming.org",
                "time.nist.gov",
                "ntp-nist.ldsbc.edu",
                "nist1-la.ustiming.org"
            };
            // A comma-separated setting replaces the default list entirely. Entries are trimmed,
            // and an empty entry gives an empty host name, so any attempt that picks it fails.
            string configuredServers = ConfigurationManager.AppSettings["NistServers"];
            if (configuredServers != null)
            {
                nistServers = Array.ConvertAll(configuredServers.Split(','), server => server.Trim());
            }

            // Try 5 times
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    // Connect to the server (at port 13) and get the response
                    TcpClient client = new TcpClient(nistServers[random.Next(0, nistServers.Length)], 13);
                    // Each read can block up to 15 seconds, so a single worker may keep running
                    // long after the 11-second wait ends.
                    client.SendTimeout = 15 * 1000;
                    client.ReceiveTimeout = 15 * 1000;
                    string response;
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    {
                        response = reader.ReadToEnd();
                        reader.Close();
                    }

                    // The response format is a bit cryptic; see the Parameters section of
                    // http://tf.nist.gov/tf-cgi/servers.cgi
                    // The UTC date and time is in there, but you need to look carefully.

                    // Query the Julian date (days since 1858). This is the number of days
                    // since Nov 17, 1858, but forget how it's coded; just use it.
                    // (For Jan 1 and 2, this will be 51544.) We'll add it to the year.
                    if (response.Length > 47 && response.Substring(38, 9).Equals("UTC(NIST)"))
                    {
                        // Fields sit at fixed columns. Non-digits there make Parse throw, and that
                        // counts as a failed attempt.
                        int jd = Int32.Parse(response.Substring(1, 5));

                        int yr = Int32.Parse(response.Substring(7, 2));	// Last 2 digits of year
                        int mo = Int32.Parse(response.Substring(10, 2));	// Month
                        int dy = Int32.Parse(response.Substring(13, 2));	// Day
                        int hr = Int32.Parse(response.Substring(16, 2));	// Hr
                        int mm = Int32.Parse(response.Substring(19, 2));	// Min
                        int sec = Int32.Parse(response.Substring(22, 2));	// Sec

                        // How to interpret the Julian date:
                        //
                        // * Julian dates count from noon, not midnight. That's when they
                        //   change from one day to the next. (That's convenient for
                        //   astronomers, who usually work at night and write the date on
                        //   two lines of their observing log.)
                        //
                        // * If you combine the Julian date with the UTC time, it's what
                        //   astronomers call the "UTC Julian Date" (2454476.54321, etc.)
                        //   Don't be confused---all dates are supposed to be UTC unless
                        //   you say otherwise.

                        // Add the Julian date to the two-digit year.
                        // The Julian date rolls over about 54 years.
                        if (jd > 51544)
                        {
                            yr += 2000;
                        }
                        else
                        {
                            yr += 1999;
                        }

                        // Out-of-range fields throw here and also count as a failed attempt.
                        result = new DateTime(yr, mo, dy, hr, mm, sec);
                        break;
                    }
                }
                catch (Exception e)
                {
                    if (Logger.ErrorHandler != null)
                    {
                        Logger.ErrorHandler.LogInfo(e);
                    }
                }
            }
            return result;
        }
    }
}
