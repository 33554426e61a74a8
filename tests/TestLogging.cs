/*
 * Shared helpers for the tests. Init starts the library's logging once with a temporary settings
 * file, ReadLog returns the text of the log4net file appender, TempFile makes unique paths, and
 * WaitFor polls a condition until a time limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AbCommons.Enums;
using AbFlexTrans;
using AbSettingsKeeper;
using log4net;
using log4net.Appender;
using Log;

namespace Tests
{
    /// <summary>
    /// Starts the library's logging once, as a program does, and reads what it wrote.
    /// </summary>
    internal static class TestLogging
    {
        public const string ApplicationName = "PasswordManagerLibraryTests";

        private static readonly object s_SyncRoot = new object();

        public static void Init()
        {
            // The lock stops parallel tests from both calling InitLogging. A null ErrorHandler
            // means logging hasn't been started yet.
            lock (s_SyncRoot)
            {
                if (Logger.ErrorHandler == null)
                {
                    Logger.InitLogging(typeof(TestLogging), new LanguageInfo("en"), ApplicationName, 1.0f,
                                       LicenseTypeEnum.Free, new SettingsKeeper(TempFile(".xml")));
                }
            }
        }

        public static string ReadLog()
        {
            // Takes the first FileAppender of the default repository. This fails if logging was
            // never configured, so Init must run first.
            var file = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().First().File;
            // FileShare.ReadWrite lets the file be read while log4net still has it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static string TempFile(string extension)
        {
            // The path is unique but no file is created.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// The condition is checked before each 100 ms sleep, so one already true returns at once.
        /// The result is false once more than the given milliseconds have passed, which can overrun
        /// the limit by one sleep.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
