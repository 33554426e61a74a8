/*
 * Wraps a log4net logger so errors, info and fatal exceptions are written under one lock, and
 * sends fatal exceptions to StaticBugReporter before asking the Windows Forms application to exit.
 * The full constructor sets up the bug reporter before it stores the logger. The parameterless
 * constructor sets a flag that makes every public method return without logging, so _log stays
 * null and is never read. All writes share a single lock object, so entries from concurrent
 * threads do not interleave.
 */
using System;
using System.Windows.Forms;
using AbBugReporter;
using AbCommons.Enums;
using AbFlexTrans;
using AbSettingsKeeper;
using Log.Exceptions;
using log4net;

namespace Log
{
    public class ErrorHandler
    {
        /// <summary>
        /// True only after the parameterless constructor; each public method checks it before
        /// touching _log.
        /// </summary>
        readonly bool _useDebugWriteLine;
        private readonly ILog _log;
		private readonly object _syncRoot = new object();

        public ErrorHandler(ILog errorLogger, LanguageInfo langInfo, string applicationName, float applicationVersion, LicenseTypeEnum licensteType, SettingsKeeper settingsKeeper)
        {
			InitBugReporter(langInfo, applicationName, applicationVersion, licensteType, settingsKeeper);
			_log = errorLogger;
        }

        public ErrorHandler()
        {
            _useDebugWriteLine = true;
        }

        #region HandleFatalException
        public void HandleFatalException(Exception ex)
        {
			lock (_syncRoot)
			{
				if (_useDebugWriteLine) return;

				string innerExceptionText = "Inner Exception: No Inner Exception.";
				if (ex.InnerException != null)
					innerExceptionText = "Inner Excepion: " + ex.InnerException + " : " + ex.InnerException.StackTrace;

				_log.Fatal("FatalException: " + ex + " : " + ex.StackTrace + innerExceptionText);

				// An ObjectDisposedException is still logged as fatal, but then it is only noted
				// at info level: no bug report is sent and the application keeps running.
				if (ex is ObjectDisposedException)
				{
					_log.Info("Ignored ObjectDisposedException!");
					return;
				}

				// Any other exception goes to the bug reporter and the application is asked to
				// exit, all while the lock is held.
				ReportBug(ex);
				Application.Exit();
			}
        }

        #endregion

        #region LogException

		/// <summary>
		/// The message and the exception are logged under two separate lock acquisitions, so
		/// another thread's entry can land between them.
		/// </summary>
		public void LogException(string comment, Exception ex)
		{
			if (_useDebugWriteLine) return;

			LogErrorMessage(comment);
			LogException(ex);
		}

        public void LogException(Exception ex)
        {
			lock (_syncRoot)
			{
				if (_useDebugWriteLine) return;

				string innerExceptionText = "Inner Exception: No Inner Exception.";
				if (ex.InnerException != null)
					innerExceptionText = "Inner Excepion: " + ex.InnerException + " : " + ex.InnerException.StackTrace;

				_log.Error("Exception: " + ex + " : " + ex.StackTrace + innerExceptionText);
			}
        }

        #endregion

		public void LogErrorMessage(string errormessage)
		{
			lock (_syncRoot)
			{
				if (_useDebugWriteLine) return;

				_log.Error("Error message : " + errormessage);
			}
		}

		#region LogInfo

		public void LogInfo(string message, Exception ex)
		{
			if (_useDebugWriteLine) return;

			LogInfo(message);
			LogInfo(ex);
		}

		public void LogInfo(Exception exception)
		{
			lock (_syncRoot)
			{
				if (_useDebugWriteLine) return;
				// The exception object is handed to log4net for its layout to render; an inner
				// exception gets its own info entry below.
				_log.Info("Logging Exception as info:",exception);

				if (exception.InnerException != null)
				{
					_log.Info("Logging InnnerException as info:", exception.InnerException);
				}
			}
		}

		public void LogInfo(string infoMessage)
		{
			lock (_syncRoot)
			{
				if (_useDebugWriteLine) return;

				_log.Info(infoMessage);
			}
		}

		#endregion
		
		#region Private methods

		private static void InitBugReporter(LanguageInfo langInfo, string applicationName, float applicationVersion, LicenseTypeEnum licensteType, SettingsKeeper settingsKeeper)
        {
            StaticBugReporter.InitBugReportManager(applicationName, applicationVersion, licensteType, langInfo,settingsKeeper);
        }

		private static void ReportBug(Exception exception)
		{
			StaticBugReporter.ReportBug(exception);

			Application.Exit();
		}

		#endregion
    }
}
