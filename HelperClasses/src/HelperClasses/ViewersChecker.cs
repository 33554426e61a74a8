/*
 * Finds clipboard viewer processes at regular intervals by running external checker executables,
 * and reports them as lists of ClipboardListenerItemModel. Start stores the settings keeper,
 * starts a 30-second timer and queues an immediate check. On 64-bit Windows each check runs the
 * X64 checker and then the X86 one; on 32-bit Windows it runs only X86. Each checker writes
 * comma-separated process ids to a file under roaming application data. That file is read and
 * deleted, and each id is resolved to a module path and process name before CheckFinished is
 * raised with the list and its bitness.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Threading;
using System.Text;
using System.Threading;
using AbSettingsKeeper;

namespace ClipboardBase
{
    public class ViewersChecker : IDisposable
    {
        #region Structs
        /// <summary>
        /// Win32 process access rights for OpenProcess; GetModuleName requests VM_READ |
        /// QUERY_INFORMATION, which GetModuleFileNameEx needs.
        /// </summary>
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            ALL = 0x001F0FFF,
            TERMINATE = 0x00000001,
            CREATE_THREAD = 0x00000002,
            VM_OPERATION = 0x00000008,
            VM_READ = 0x00000010,
            VM_WRITE = 0x00000020,
            DUP_HANDLE = 0x00000040,
            SET_INFORMATION = 0x00000200,
            QUERY_INFORMATION = 0x00000400,
            SYNCHRONIZE = 0x00100000
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised once for each checker run whose output file exists, and twice by Stop. It runs on
        /// the timer, pool or calling thread.
        /// </summary>
        public event EventHandler<CheckFinishedEventArgs> CheckFinished;
        #endregion

        #region Private Methods

        private void InvokeCheckFinished(CheckFinishedEventArgs e)
        {
            var handler = CheckFinished;
            handler?.Invoke(this, e);
        }

        #endregion

        #region Properties

        private SettingsKeeper SettingsKeeper
        {
            get { return _settingsKeeper; }
        }


        #endregion

        #region Methods

        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(ProcessAccessFlags dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, UInt32 dwProcessId);

        [DllImport("psapi.dll")]
        public static extern uint GetModuleFileNameEx(IntPtr hProcess, IntPtr hModule, [Out] StringBuilder lpBaseName, [In][MarshalAs(UnmanagedType.U4)] int nSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hHandle);

        #endregion

        /// <summary>
        /// Static and therefore shared across instances, but it only guards the test-and-set of
        /// each instance's _updating flag.
        /// </summary>
        private static readonly Object s_SyncLock = new Object();

        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        private bool _updating;
        private SettingsKeeper _settingsKeeper;

        public ViewersChecker()
        {
            // 30 seconds, that is 30000 ms between checks.
            _timer.Interval = new TimeSpan(0, 0, 0, 30).TotalMilliseconds;
            _timer.Elapsed += TimerElapsed;
        }

        /// <summary>
        /// The settings keeper is stored before any check runs, because each item model reads its
        /// known flag from it. The first check is queued at once instead of waiting for the first
        /// tick.
        /// </summary>
        public void Start(SettingsKeeper settingsKeeper)
        {
            _settingsKeeper = settingsKeeper;           
            _timer.Start();

            CustomThreadPool.QueueUserWorkItem(e =>
            {
                CheckForViewers();
            }
                , "rr4e564ew78745fss12f31sd"
                , long.MaxValue);
        }

        private void TimerElapsed(object sender , System.Timers.ElapsedEventArgs e)
        {
            CheckForViewers();
        }

        /// <summary>
        /// The two checks run one after the other on the same thread. Each one clears _updating
        /// before returning, so the second check is not skipped because of the first.
        /// </summary>
        private void CheckForViewers()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                CheckForViewersX64();
                CheckForViewersX86();
            }
            else
            {             
                CheckForViewersX86();                 
            }
        }

        private void CheckForViewersX86()
        {
            // A timer tick and a pool run can overlap. The second one finds _updating set and
            // returns without raising CheckFinished.
            lock (s_SyncLock)
            {
                if (_updating)
                {
                    return;
                }
                _updating = true;
            }
            try
            {
                var currentDir = System.Windows.Forms.Application.StartupPath;
               var checkerExeName =Path.Combine(currentDir,  @"cbscx86\ClipboardSecurityCheckerX86.exe");
                // With no checker executable the run ends quietly; the finally block still clears
                // the flag.
                if (!File.Exists(checkerExeName))
                {
                    return;
                }
                var pathToWorkingInformationFolder =
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                var applicationPath = Path.Combine(pathToWorkingInformationFolder,
                    @"Obrotia\ClipboardSecurityCheckerX86");
                if (!Directory.Exists(applicationPath))
                {
                    Directory.CreateDirectory(applicationPath);
                }
                // The X64 check writes to processes64 instead, so the two outputs do not collide.
                var outputFileName = Path.Combine(applicationPath, @"processes");



                CheckForViewersViaExternalProcess(checkerExeName, outputFileName);

                // A checker that timed out had its file deleted, so that run raises no event.
                if (File.Exists(outputFileName))
                {
                    ParseFile(outputFileName, false);
                }


            }
            catch (Exception)
            {
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// The finally block deletes the output file even when reading, lookups or handlers throw,
        /// so a later run never rereads an old list. Such an exception then ends up in the caller's
        /// empty catch.
        /// </summary>
        private void ParseFile(string outputFileName, bool is64BitProcess)
        {
            try
            {
                string content;
                using (var sr = new StreamReader(outputFileName))
                {
                    content = sr.ReadToEnd();
                }
                var pIds = ParseFileContent(content);
                CreateProcessInformation(pIds.ToArray(), is64BitProcess);
            }
            finally
            {
                File.Delete(outputFileName);
                _updating = false;
            }
        }

        /// <summary>
        /// Splits on commas and keeps every piece that int.Parse accepts. For example, "12,,34,x"
        /// yields [12, 34]: the empty piece is skipped and "x" is dropped. int.Parse allows
        /// surrounding whitespace, so "12, 34\r\n" also yields [12, 34].
        /// </summary>
        private static List<int> ParseFileContent(string content)
        {
            var returnValue = new List<int>();
            if (!string.IsNullOrEmpty(content))
            {
                var pIds = content.Split(new[] { ',' });
                foreach (var processId in pIds)
                {
                    if (!string.IsNullOrEmpty(processId))
                    {
                        try
                        {
                            var pId = int.Parse(processId);
                            returnValue.Add(pId);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return returnValue;
        }

        private static void CheckForViewersViaExternalProcess(string checkerExeName, string outputFileName)
        {
            try
            {
                using (var proc = new Process())
                {
                    proc.StartInfo.FileName = checkerExeName;
                    // The output path is quoted so a path containing spaces arrives as one
                    // argument.
                    proc.StartInfo.Arguments = "\"" + outputFileName + "\"";
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.Start();
                    // Priority can only be set once the process is running.
                    proc.PriorityClass = ProcessPriorityClass.BelowNormal;
                    // The checker gets 20000 ms, that is 20 seconds, to finish writing its list.
                    if (!proc.WaitForExit(20000))
                    {
                        // Stop it before it writes on, and read no half-written list.
                        proc.Kill();
                        proc.WaitForExit();
                        File.Delete(outputFileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow as CheckForViewersX86, but with the cbscx64 checker and the processes64 file,
        /// and the resulting models marked as x64.
        /// </summary>
        private void CheckForViewersX64()
        {
            lock (s_SyncLock)
            {
                if (_updating)
                {
                    return;
                }
                _updating = true;
            }


            try
            {
                var currentDir = System.Windows.Forms.Application.StartupPath;
                var checkerExeName = Path.Combine(currentDir, @"cbscx64\ClipboardSecurityCheckerX64.exe");
                if (!File.Exists(checkerExeName))
                {
                    return;
                }
                var pathToWorkingInformationFolder =
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var applicationPath = Path.Combine(pathToWorkingInformationFolder,
                    @"Obrotia\ClipboardSecurityCheckerX64");
                if (!Directory.Exists(applicationPath))
                {
                    Directory.CreateDirectory(applicationPath);
                }
                

                var outputFileName = Path.Combine(applicationPath, @"processes64");
                CheckForViewersViaExternalProcess(checkerExeName, outputFileName);
                if (File.Exists(outputFileName))
                {
                    ParseFile(outputFileName, true);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _updating = false;
            }
        }



        /// <summary>
        /// CheckFinished is raised from the finally block, so subscribers get a list for this
        /// bitness even for empty input. If a lookup throws, they get an empty list and the
        /// exception continues after the event.
        /// </summary>
        private void CreateProcessInformation(ICollection<int> processIds, bool isX64Ids)
        {
            var returnList = new List<ClipboardListenerItemModel>();
            try
            {

                if (processIds == null || processIds.Count == 0)
                {
                    return;
                }
                // The query is deferred: the OpenProcess and GetProcessById calls run when ToList
                // enumerates it below.
                var processes =from processId in processIds
                        select new  {processId, moduleName = GetModuleName((uint)processId)}
                        into process
                        select new {process, processName =GetProcessName(process.processId) };

                // Each model's constructor reads its known flag from the settings keeper.
                returnList = processes.Select(p=>new ClipboardListenerItemModel(SettingsKeeper,p.process.moduleName, p.processName, isX64Ids, p.process.processId)).ToList();

            }
            finally
            {
                InvokeCheckFinished(new CheckFinishedEventArgs(returnList, isX64Ids));
            }

        }



        /// <summary>
        /// Opens the process for reading and gets the executable's path, since a zero module handle
        /// means the main module. The path goes into a 256-character buffer, the handle is closed,
        /// and the text is returned trimmed.
        /// </summary>
        private static String GetModuleName(uint processId)
        {
            IntPtr hProc = OpenProcess(
                    ProcessAccessFlags.VM_READ | ProcessAccessFlags.QUERY_INFORMATION,
                    true,
                    processId);

            var sb = new StringBuilder(256);

            GetModuleFileNameEx(hProc, IntPtr.Zero, sb, sb.Capacity);


            CloseHandle(hProc);
            return sb.ToString().Trim();
        }

        private static String GetProcessName(int processId)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has this id.
                using (var process = Process.GetProcessById(processId))
                {
                    return process.ProcessName;
                }
            }
            catch (ArgumentException)
            {
                // The process has exited since the checker listed it.
                return string.Empty;
            }
        }

        /// <summary>
        /// Stops the timer and unhooks its handler, so no further timed checks start; a check that
        /// is already running is not awaited.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= TimerElapsed;
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Raises CheckFinished with empty lists, x64 first and then x86, so subscribers clear both
        /// bitnesses. The timer is only stopped, not disposed, so Start can be called again.
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            CreateProcessInformation(new List<int>(), true);
            CreateProcessInformation(new List<int>(), false);
        }
    }
    /// <summary>
    /// Lists the models from one check, and IsX64Ids tells whether they came from the 64-bit
    /// checker.
    /// </summary>
    public class CheckFinishedEventArgs : EventArgs
    {
        public List<ClipboardListenerItemModel> Items { get; private set; }

        public bool IsX64Ids { get; private set; }

        public CheckFinishedEventArgs(List<ClipboardListenerItemModel> clipboardListenerItemModels, bool isX64Ids)
        {
            Items = clipboardListenerItemModels;
            IsX64Ids = isX64Ids;
        }
    }    
}
