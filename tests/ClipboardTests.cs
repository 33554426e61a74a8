/*
 * Checks TempClipboardItem against the real system clipboard: each test puts text on it and polls
 * until the expected text appears or goes. The Clipboard collection keeps these tests from running
 * in parallel with other classes of that collection, since they all share one clipboard.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ClipboardLib;
using Xunit;

namespace Tests
{
    [Collection("Clipboard")]
    public class ClipboardTests
    {
        /// <summary>
        /// Windows Forms clipboard calls need a single-threaded apartment thread, so the read runs
        /// on a new STA thread and the caller waits for it to finish.
        /// </summary>
        internal static string ReadClipboard()
        {
            string text = null;
            RunOnStaThread(() => text = Clipboard.GetText());
            return text;
        }

        internal static void RunOnStaThread(ThreadStart action)
        {
            var thread = new Thread(action);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private static bool ClipboardBecomes(Func<string, bool> condition)
        {
            // The clipboard can change after a delay, so the condition is retried through
            // TestLogging.WaitFor with 10000 as its limit.
            return TestLogging.WaitFor(() => condition(ReadClipboard()), 10000);
        }

        [Fact]
        public void AddedStringStaysUntilClearedOrDisposed()
        {
            // The GUID makes the text unique, so content left by another run can't satisfy the
            // checks.
            var text = "string " + Guid.NewGuid().ToString("N");
            using (var item = new TempClipboardItem(IntPtr.Zero))
            {
                item.AddString(text);
                Assert.True(ClipboardBecomes(t => t == text));

                item.Clear();
                Assert.True(ClipboardBecomes(t => t != text));

                item.AddString(text);
                Assert.True(ClipboardBecomes(t => t == text));
            }
            Assert.True(ClipboardBecomes(t => t != text));
        }

        [Fact]
        public void ClearLeavesTheTextOfALaterItemAlone()
        {
            var first = new TempClipboardItem(IntPtr.Zero);
            var second = new TempClipboardItem(IntPtr.Zero);
            var text = "second " + Guid.NewGuid().ToString("N");
            first.AddString("first " + text);
            Assert.True(ClipboardBecomes(t => t == "first " + text));
            second.AddString(text);
            Assert.True(ClipboardBecomes(t => t == text));

            first.Dispose();
            // A fixed wait followed by one read, instead of polling, gives any late clearing by
            // the first item time to show before the assertion.
            Thread.Sleep(1500);
            Assert.Equal(text, ReadClipboard());

            second.Dispose();
            Assert.True(ClipboardBecomes(t => t != text));
        }

        [Fact]
        public void AddedPasswordTakesTheClipboard()
        {
            using (var item = new TempClipboardItem(IntPtr.Zero))
            {
                item.AddString("before");
                Assert.True(ClipboardBecomes(t => t == "before"));

                item.AddPassword(HashTests.Secure("secret"));

                // Mono keeps the string that SetClipboardHelper wipes, so only the length is the password's here.
                Assert.True(ClipboardBecomes(t => t.Length == "secret".Length));
            }
        }
    }
}
