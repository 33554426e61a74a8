// Stand-in for the NIST daytime servers, which can't be reached here: listens on TCP port 13 of 127.0.0.1 and
// answers each connection with one line in the NIST daytime format for the current UTC time, then closes it.
// NistDateTimeHelper asks it when the program's config sets the appSettings key NistServers to 127.0.0.1.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace NistDaytime
{
    public static class Program
    {
        public static void Main()
        {
            var listener = new TcpListener(IPAddress.Loopback, 13);
            listener.Start();
            Console.WriteLine("NIST daytime stand-in listening on 127.0.0.1:13");
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var bytes = Encoding.ASCII.GetBytes(GetAnswer(DateTime.UtcNow));
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// "\nJJJJJ YY-MM-DD HH:MM:SS 00 0 0  50.0 UTC(NIST) * \n", JJJJJ being the Modified Julian Date.
        /// </summary>
        private static string GetAnswer(DateTime utc)
        {
            // The Modified Julian Date counts the days since 17 November 1858.
            var modifiedJulianDate = (int)(utc.Date - new DateTime(1858, 11, 17)).TotalDays;
            return "\n" + modifiedJulianDate.ToString("00000", CultureInfo.InvariantCulture) + " "
                   + utc.ToString("yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " 00 0 0  50.0 UTC(NIST) * \n";
        }
    }
}
