/*
 * Holds one process seen as a clipboard listener: its module path, name, id and bitness, plus a
 * flag saying whether the user marked it as known. The known flag is kept in the settings keeper
 * under a key built from the upper-cased, trimmed file path. It is read once in the constructor
 * and written back only when the IsKnownProcess setter sees a change. Each property setter raises
 * a change notification under its own name.
 */
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Apm;

namespace ClipboardBase
{
    public class ClipboardListenerItemModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Category name stored with every known-process entry.
        /// </summary>
        private const string KNOWN_CLIPBOARD_HOOKS = "KNOWN_CLIPBOARD_HOOKS";
        /// <summary>
        /// Prefix of each settings key, so a path of "c:\App.exe " gets the key
        /// "KN_CB_PR:C:\APP.EXE".
        /// </summary>
        private const string KEY_PREFIX = "KN_CB_PR:";
        private string _filePath;
        private bool _isX64Process;
        private string _processName;
        private bool _isKnownProcess;
        private AbSettingsKeeper.SettingsKeeper _settingsKeeper;

        /// <summary>
        /// Int32.MinValue means no process id was given.
        /// </summary>
        private int _processId = Int32.MinValue;

        #endregion

        #region Constructors

        public ClipboardListenerItemModel(AbSettingsKeeper.SettingsKeeper settingsKeeper, string filePath, string processName,
                                          bool isX64Process, int processId = Int32.MinValue)
        {
            _settingsKeeper = settingsKeeper;
            FilePath = filePath;
            ProcessId = processId;
            IsX64Process = isX64Process;
            ProcessName = processName;
            // FilePath must be assigned before this line, because the setter persists under
            // FilePath. The field starts false, so a stored "1" makes the setter write the same
            // "1" back once.
            IsKnownProcess = GetProcessIsKnown(filePath);
        }

        /// <summary>
        /// Returns true only when an entry exists and its value is exactly "1". A missing keeper,
        /// an empty path, a missing entry or any other value all read as false.
        /// </summary>
        private bool GetProcessIsKnown(string filePath)
        {
            if (_settingsKeeper == null || string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            var entry=_settingsKeeper.GetEntry(GetKey(filePath));
            if (entry == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(entry.Value) && entry.Value.Equals("1");
        }

        private void SetProcessIsKnown(string filePath, bool value)
        {
            if (_settingsKeeper == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            // The flag is stored as "1" or "0" under the KNOWN_CLIPBOARD_HOOKS category.
            var entry =new AbSettingsKeeper.SettingEntry(GetKey(filePath), KNOWN_CLIPBOARD_HOOKS, value?"1":"0");
            _settingsKeeper.SetEntry(entry);
        }

        /// <summary>
        /// Upper-casing and trimming make paths that differ only in case or outer whitespace share
        /// one entry. filePath must not be null; both callers check it first.
        /// </summary>
        private static string GetKey(string filePath)
        {
            return KEY_PREFIX + filePath.ToUpper().Trim();
        }

        #endregion

        #region Properties

        public bool IsX64Process
        {
            get { return _isX64Process; }
            set
            {
                _isX64Process = value;
                InvokePropertyChanged("IsX64Process");
            }
        }


        public int ProcessId
        {
            get { return _processId; }
            set
            {
                _processId = value;
                InvokePropertyChanged("ProcessId");
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                InvokePropertyChanged("FilePath");
            }
        }

        public string ProcessName
        {
            get { return _processName; }
            set
            {
                _processName = value; 
                InvokePropertyChanged("ProcessName");
            }
        }

        public bool IsKnownProcess
        {
            get { return _isKnownProcess; }
            set
            {
                // Persist only on a real change; the notification is raised either way.
                if (_isKnownProcess != value)
                {
                    SetProcessIsKnown(FilePath, value);
                }
                _isKnownProcess = value;
                InvokePropertyChanged("IsKnownProcess");
            }
        }

        #endregion
    }
}
