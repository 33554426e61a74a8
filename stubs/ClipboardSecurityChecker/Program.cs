// Stand-in for the checker programs ClipboardSecurityCheckerX64.exe and ClipboardSecurityCheckerX86.exe that
// ViewersChecker runs: writes the process ids of the clipboard monitors, comma-separated, into the file named
// by its argument.
using System.IO;
using SystemHookListener;

namespace ClipboardSecurityChecker
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            File.WriteAllText(args[0], string.Join(",", MessageListener.GetAllClipboardMonitors()));
        }
    }
}
