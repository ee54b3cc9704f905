using PodosatLogManager;
using System.Configuration;
using System.IO;
using System.Linq;

namespace PodosatControls.Helpers
{
    public static class ApplicationHelper
    {
        private static readonly string[] requiredSettings = { "SystemRoot", "ConnectionUrl", "WebServiceFile" };

        /// <summary>
        /// Checks the program's settings after login: logs those that are missing, else makes sure the updater's folder exists.
        /// </summary>
        public static void CheckParameters()
        {
            var missing = requiredSettings.Where(ro => string.IsNullOrEmpty(ConfigurationManager.AppSettings[ro])).ToList();
            if (missing.Count > 0)
            {
                LogManager.ParseError(new ConfigurationErrorsException("Missing settings: " + string.Join(", ", missing)), "CheckParameters", false);
                return;
            }
            Directory.CreateDirectory(Tools.CadeloSystemRoot);
        }
    }
}
