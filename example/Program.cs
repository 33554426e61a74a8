/*
 * Runs a console walk-through of several library features in a fixed order. It initialises logging
 * with a SettingsKeeper built from the second argument, then hashes the first argument as a
 * SecureString and prints a time. Next it puts the hash on the clipboard through a temporary item
 * and polls until the hash appears there. It then lists clipboard monitors and viewers, passing
 * the same keeper to the viewer checker, and finally checks that the clipboard changes once the
 * item is disposed.
 */
using System;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using AbCommons.Enums;
using AbFlexTrans;
using AbSettingsKeeper;
using ClipboardBase;
using ClipboardLib;
using Help;
using LanraTro.Hash;

namespace Example
{
    /// <summary>
    /// Uses the library as a client program would and prints each result.
    /// Usage: Example.exe &lt;password&gt; &lt;settings file&gt;
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms clipboard calls need a single-threaded apartment, so Main runs as STA.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Example.exe <password> <settings file>");
                return;
            }
            var settingsKeeper = new SettingsKeeper(args[1]);
            Log.Logger.InitLogging(typeof(Program), new LanguageInfo("en"), "PasswordManagerLibraryExample", 1.0f,
                                   LicenseTypeEnum.Free, settingsKeeper);

            var password = new SecureString();
            foreach (char c in args[0])
            {
                password.AppendChar(c);
            }
            var hash = new SHA256Implementation().GenerateHash(password);
            Console.WriteLine("SHA-256 of the password: " + hash);

            Console.WriteLine("Trusted time: " + NistDateTimeHelper.Now);

            using (var item = new TempClipboardItem(IntPtr.Zero))
            {
                item.AddString(hash);
                Console.WriteLine("Clipboard: " + WaitForClipboard(text => text == hash));

                var retrieved = new ManualResetEvent(false);
                var retriever = new ClipboardMonitorsRetriever(new Logging.Logger(typeof(Program)));
                retriever.ClipboardMonitorsRetrieved += (sender, e) =>
                {
                    Console.WriteLine("Clipboard monitors: " + string.Join(", ", e.Ids));
                    retrieved.Set();
                };
                retriever.Go();
                // Waits at most 10 s; if the event never fires, execution continues without the
                // monitor list.
                retrieved.WaitOne(10000);

                var checksFinished = new SemaphoreSlim(0);
                var checker = new ViewersChecker();
                checker.CheckFinished += (sender, e) =>
                {
                    foreach (var viewer in e.Items)
                    {
                        Console.WriteLine("Clipboard viewer ({0}): ProcessId {1}, FilePath {2}, ProcessName {3}, IsKnownProcess {4}",
                                          e.IsX64Ids ? "x64" : "x86", viewer.ProcessId, viewer.FilePath, viewer.ProcessName,
                                          viewer.IsKnownProcess);
                        viewer.IsKnownProcess = true;
                    }
                    checksFinished.Release();
                };
                checker.Start(settingsKeeper);
                // Start checks for x64 and then for x86 viewers.
                checksFinished.Wait(30000);
                // Each Release from the handler lets one Wait pass, so this waits for two finished
                // checks, each falling through after 30 s if it never comes.
                checksFinished.Wait(30000);
                checker.Stop();
            }
            // Runs after the using block has disposed the item, polling until the clipboard text
            // no longer equals the hash.
            Console.WriteLine("Clipboard after Dispose: '" + WaitForClipboard(text => text != hash) + "'");
        }

        /// <summary>
        /// Polls at most 50 times, 100 ms apart (about 5 s), and returns the last text read whether
        /// or not the condition ever held.
        /// </summary>
        private static string WaitForClipboard(Func<string, bool> condition)
        {
            string text = Clipboard.GetText();
            for (int i = 0; i < 50 && !condition(text); i++)
            {
                Thread.Sleep(100);
                text = Clipboard.GetText();
            }
            return text;
        }
    }
}
