/*
 * Static entry point that configures log4net from the application's XML configuration, gets a
 * logger for the given type and wraps it in one shared ErrorHandler.
 */
using System; 
using AbCommons.Enums; 
using AbFlexTrans; 
using AbSettingsKeeper; 
using log4net;
using log4net.Config; 

namespace Log 
{      
    public static class Logger
    {
        private static ILog _logger;
        private static ErrorHandler _errorHandler;

        /// <summary>
        /// Null until InitLogging runs. Calling InitLogging again replaces both the logger and the
        /// handler, and the bug reporter is initialized again.
        /// </summary>
        public static ErrorHandler ErrorHandler
        {
            get { return _errorHandler; }
        }

        public static void InitLogging(Type type, LanguageInfo language, string applicationName, float version, LicenseTypeEnum licenseType, SettingsKeeper settingsKeeper)
        {
            XmlConfigurator.Configure();
            _logger = LogManager.GetLogger(type);
            _errorHandler = new ErrorHandler(_logger, language, applicationName, version, licenseType,settingsKeeper);
        }
    }
}
