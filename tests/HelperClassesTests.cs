/*
 * Exercises the clipboard helper types: StaHelper retrying a failed Clear,
 * ClipboardMonitorsRetriever finding the process that owns the clipboard, ViewersChecker's native
 * wrappers and Stop, ClipboardListenerItemModel storing a known-process flag in a SettingsKeeper
 * file, and UserInputCreatedEventArgs. The Collection attribute makes xUnit run these tests one at
 * a time with other tests in the "Clipboard" collection, because they share the system clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AbSettingsKeeper;
using ViewModelBase = Apm.ViewModelBase;
using ClipboardBase;
using Xunit;

namespace Tests
{
    [Collection("Clipboard")]
    public class HelperClassesTests
    {
        /// <summary>
        /// Records each Work or Clear call; only the very first recorded call throws, and every
        /// later call sets Succeeded.
        /// </summary>
        private class FailingOnceStaHelper : StaHelper
        {
            public readonly List<string> Calls = new List<string>();
            public readonly ManualResetEvent Succeeded = new ManualResetEvent(false);

            protected override void Work()
            {
                Record("Work");
            }

            protected override void Clear()
            {
                Record("Clear");
            }

            private void Record(string call)
            {
                // The count check and Add happen under one lock, so exactly one call sees a count
                // of 1 and throws.
                lock (Calls)
                {
                    Calls.Add(call);
                    if (Calls.Count == 1)
                    {
                        throw new InvalidOperationException(call);
                    }
                }
                Succeeded.Set();
            }
        }

        [Fact]
        public void StaHelperRetriesAFailedClear()
        {
            var helper = new FailingOnceStaHelper();

            // Succeeded is set only by the second recorded call, so the wait below returns only
            // after StaHelper has retried.
            helper.Reset();
            Assert.True(helper.Succeeded.WaitOne(5000));
            // Two Clear entries and no Work show that Reset runs Clear and calls it again after
            // the first attempt throws.
            Assert.Equal(new[] { "Clear", "Clear" }, helper.Calls);
        }

        [Fact]
        public void ClipboardMonitorsRetrieverReportsTheClipboardOwner()
        {
            TestLogging.Init();
            var text = "owned " + Guid.NewGuid().ToString("N");
            // The Windows Forms clipboard has to be used from an STA thread, hence RunOnStaThread.
            ClipboardTests.RunOnStaThread(() => Clipboard.SetText(text));
            // Reading it back also sends Mono's buffered claim of the selection to the X server.
            Assert.Equal(text, ClipboardTests.ReadClipboard());
            var retrieved = new ManualResetEvent(false);
            int[] ids = null;
            var retriever = new ClipboardMonitorsRetriever(new Logging.Logger(typeof(HelperClassesTests)));
            retriever.ClipboardMonitorsRetrieved += (sender, e) =>
            {
                // The ids are stored before the event is set, so they are in place once WaitOne
                // returns.
                ids = e.Ids;
                retrieved.Set();
            };

            retriever.Go();

            Assert.True(retrieved.WaitOne(10000));
            // After SetText this process owns the clipboard, so its id must be among the reported
            // monitors.
            Assert.Contains(Process.GetCurrentProcess().Id, ids);
            Assert.Contains("After GetAllClipboardMonitors", TestLogging.ReadLog());
        }

        [Fact]
        public void ViewersCheckerFindsAProcessModuleThroughItsWindowsCalls()
        {
            // The handle to this process is passed to GetModuleFileNameEx with a zero module
            // handle, which asks for the process's main executable. A return of 0 means failure.
            var handle = ViewersChecker.OpenProcess(ViewersChecker.ProcessAccessFlags.QUERY_INFORMATION, true,
                                                    (uint)Process.GetCurrentProcess().Id);
            var moduleName = new StringBuilder(256);

            Assert.NotEqual(0u, ViewersChecker.GetModuleFileNameEx(handle, IntPtr.Zero, moduleName, 256));
            Assert.Equal(Process.GetCurrentProcess().MainModule.FileName, moduleName.ToString());
            Assert.True(ViewersChecker.CloseHandle(handle));
        }

        [Fact]
        public void ViewersCheckerStopReportsEmptyListsForBothKinds()
        {
            var finished = new List<CheckFinishedEventArgs>();
            var checker = new ViewersChecker();
            checker.CheckFinished += (sender, e) => finished.Add(e);

            // Stop raises CheckFinished even though no check ran: first with IsX64Ids true, then
            // false, and each time with no items.
            checker.Stop();

            Assert.Equal(new[] { true, false }, finished.ConvertAll(e => e.IsX64Ids));
            Assert.All(finished, e => Assert.Empty(e.Items));
        }

        [Fact]
        public void ClipboardListenerItemModelKeepsKnownProcessesInTheSettings()
        {
            var file = TestLogging.TempFile(".xml");
            // The settings key is built from the path trimmed and upper-cased, so "
            // /usr/bin/viewer " becomes "KN_CB_PR:/USR/BIN/VIEWER".
            var model = new ClipboardListenerItemModel(new SettingsKeeper(file), " /usr/bin/viewer ", "viewer", true, 42);
            var changed = new List<string>();
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The settings file is new and has no entry, so the process is not yet known.
            Assert.False(model.IsKnownProcess);

            model.ProcessName = "other";
            model.IsKnownProcess = true;

            // Each setter raises PropertyChanged with its own name, in the order the properties
            // were set.
            Assert.Equal(new[] { "ProcessName", "IsKnownProcess" }, changed);
            // A fresh SettingsKeeper on the same file shows the flag was written to disk as "1",
            // in the KNOWN_CLIPBOARD_HOOKS group.
            var entry = new SettingsKeeper(file).GetEntry("KN_CB_PR:/USR/BIN/VIEWER");
            Assert.Equal("1", entry.Value);
            Assert.Equal("KNOWN_CLIPBOARD_HOOKS", entry.Group);
            // The path is written differently here but maps to the same key, so the new model
            // reads true.
            var again = new ClipboardListenerItemModel(new SettingsKeeper(file), "/usr/bin/viewer", "viewer", true);
            Assert.True(again.IsKnownProcess);

            again.IsKnownProcess = false;

            Assert.Equal("0", new SettingsKeeper(file).GetEntry("KN_CB_PR:/USR/BIN/VIEWER").Value);
            Assert.False(new ClipboardListenerItemModel(new SettingsKeeper(file), "/usr/bin/viewer", "viewer", true).IsKnownProcess);
            // A null path reads as unknown instead of throwing.
            Assert.False(new ClipboardListenerItemModel(new SettingsKeeper(file), null, "viewer", true).IsKnownProcess);
        }

        [Fact]
        public void ClipboardListenerItemModelWithoutSettingsKnowsNothing()
        {
            // With no SettingsKeeper, setting the flag neither throws nor persists anything.
            var model = new ClipboardListenerItemModel(null, "/usr/bin/viewer", "viewer", false);

            model.IsKnownProcess = true;

            Assert.False(new ClipboardListenerItemModel(null, "/usr/bin/viewer", "viewer", false).IsKnownProcess);
        }

        [Fact]
        public void UserInputCreatedEventArgsKeepsInputFieldsOnlyWithAViewModel()
        {
            var fields = new Dictionary<string, Type> { { "Name", typeof(string) } };
            var viewModel = new ViewModelBase();

            // Without a view model, DataModel is still non-null and the given fields are dropped.
            // With one, both objects are kept as passed, and the two-argument constructor leaves
            // InputFields empty.
            var withoutModel = new UserInputCreatedEventArgs(true, null, fields);
            var withModel = new UserInputCreatedEventArgs(false, viewModel, fields);

            Assert.NotNull(withoutModel.DataModel);
            Assert.Empty(withoutModel.InputFields);
            Assert.Same(viewModel, withModel.DataModel);
            Assert.Same(fields, withModel.InputFields);
            Assert.Empty(new UserInputCreatedEventArgs(true, viewModel).InputFields);
        }
    }
}
