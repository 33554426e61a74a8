using System.Net.NetworkInformation;

namespace AbCommons.Internet
{
    public static class InternetTools
    {
        /// <summary>
        /// True when the machine has a network connection that is up.
        /// </summary>
        public static bool IsOnline()
        {
            // Only tells whether some network interface is up; a host on the internet may still be
            // unreachable.
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
