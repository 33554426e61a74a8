/*
 * Builds a plain-text bug report from an exception and the application details that
 * InitBugReportManager stored in static fields, then writes it as a new file under the user's
 * application data folder. InitBugReportManager must run before ReportBug, because the report
 * folder is named after the stored application name and Path.Combine throws on a null part.
 */
using System;
using System.IO;
using System.Text;
using AbCommons.Enums;
using AbFlexTrans;
using AbSettingsKeeper;

namespace AbBugReporter
{
    /// <summary>
    /// Writes bug reports as text files into the folder BugReports in the application's data folder,
    /// where they wait to be sent.
    /// </summary>
    public static class StaticBugReporter
    {
        #region Fields

        /// <summary>
        /// These are shared by every caller of this static class. Until InitBugReportManager runs
        /// they hold null, 0, LicenseTypeEnum.Free (the first member, value 0) and null.
        /// </summary>
        private static string s_ApplicationName;
        private static float s_ApplicationVersion;
        private static LicenseTypeEnum s_LicenseType;
        private static LanguageInfo s_LanguageInfo;

        #endregion

        #region Public Methods

        public static void InitBugReportManager(string applicationName, float applicationVersion, LicenseTypeEnum licenseType,
                                                LanguageInfo languageInfo, SettingsKeeper settingsKeeper)
        {
            s_ApplicationName = applicationName;
            s_ApplicationVersion = applicationVersion;
            s_LicenseType = licenseType;
            s_LanguageInfo = languageInfo;
        }

        public static void ReportBug(Exception exception)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                      s_ApplicationName, "BugReports");
            // CreateDirectory does nothing when the folder already exists, so every report can
            // call it.
            Directory.CreateDirectory(folder);

            var report = new StringBuilder();
            report.AppendLine("Application: " + s_ApplicationName);
            report.AppendLine("Version: " + s_ApplicationVersion);
            report.AppendLine("License type: " + s_LicenseType);
            // A null language gives an empty value here instead of failing.
            report.AppendLine("Language: " + (s_LanguageInfo == null ? "" : s_LanguageInfo.LanguageName));
            report.AppendLine("Time: " + DateTime.Now.ToString("o"));
            // Exception.ToString holds the message, the stack trace and the inner exception.
            report.AppendLine(exception.ToString());

            // The timestamp only goes down to the second, so the 32 hex digits of the GUID keep
            // two reports from the same second from overwriting each other.
            var fileName = "BugReport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(folder, fileName), report.ToString());
        }

        #endregion
    }
}
