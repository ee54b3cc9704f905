using P7DataCenter;
using P7DataCenter.CustomClasses;
using PodosatControls.Podosat7WebService;
using PodosatLogManager;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Media;

namespace PodosatControls
{
    /// <summary>
    /// The state of the session and the helpers that the pages share.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Where in the program a PC is, as the current selections record it.
        /// </summary>
        public enum Location
        {
            Consultations,
            NewConsultationFromBarcode,
            ExternalConsultations,
        }

        public const string ProductName = "Cadélio";
        public const string AdminProfilID = "7F3C2A10-5B6E-4C1D-9A8F-0E2D4B6C8A01";

        private static List<string> features = new List<string>();

        public static string ProductVersion { get; set; }
        public static string CurrentLanguage { get; set; } = "FR";
        public static List<CaptionVM> CaptionList { get; set; } = new List<CaptionVM>();
        public static string VersionMessage { get; set; }
        public static string DeleteItemMessage { get; set; }
        public static string FillRequiredFieldsMessage { get; set; }
        public static string PCName { get; set; }
        public static string FollowedPC { get; set; }
        public static Practitioner CurrentPrat { get; set; }
        public static PatientVM CurrentPatient { get; set; }
        public static VAppointment CurrentAppointment { get; set; }
        public static List<string> ScreenRights { get; set; } = new List<string>();
        public static bool ProfilEditMode { get; set; }
        public static bool VintasoftRegistered { get; set; }

        /// <summary>
        /// The login window, that shows the update window.
        /// </summary>
        public static dynamic LoginWindow { get; set; }

        /// <summary>
        /// The main navigation, that the modules hand their consultations to.
        /// </summary>
        public static dynamic NavigationPage { get; set; }

        public static Brush BorderActiveBrush { get; } = new SolidColorBrush(Color.FromRgb(232, 93, 4));
        public static Brush BorderInactiveBrush { get; } = new SolidColorBrush(Color.FromRgb(205, 205, 205));
        public static Brush ControlBorderBrush { get; } = new SolidColorBrush(Color.FromRgb(171, 173, 179));

        public static string UnExpectedErrorMessage
        {
            get { return MultiLanguageHelper.GetCaption(CaptionList, "message", "unexpected-error"); }
        }

        public static string TwainUserName
        {
            get { return ConfigurationManager.AppSettings["TwainUserName"]; }
        }

        public static string TwainMailAddress
        {
            get { return ConfigurationManager.AppSettings["TwainMailAddress"]; }
        }

        public static string TwainKey
        {
            get { return ConfigurationManager.AppSettings["TwainKey"]; }
        }

        /// <summary>
        /// The folder of the updater: "System" beside the setting SystemRoot.
        /// </summary>
        public static string CadeloSystemRoot
        {
            get { return Path.Combine(Path.GetDirectoryName(ConfigurationManager.AppSettings["SystemRoot"]), "System"); }
        }

        /// <summary>
        /// The vendor's download site.
        /// </summary>
        public static string ConnectionUrl
        {
            get { return ConfigurationManager.AppSettings["ConnectionUrl"]; }
        }

        /// <summary>
        /// Keeps the features of the installed licence.
        /// </summary>
        public static void SetMode(List<string> featureList)
        {
            features = featureList;
        }

        /// <summary>
        /// Whether the installed licence holds a feature.
        /// </summary>
        public static bool OptionAvailable(int option)
        {
            return features.Contains(option.ToString());
        }

        /// <summary>
        /// Whether the practice is blacklisted in the local base.
        /// </summary>
        public static bool IsBlackListed()
        {
            return PodosatDataProvider.IsBlackListed();
        }

        /// <summary>
        /// Asks the web service whether the practice is still blacklisted, and clears the local flag where it is not.
        /// </summary>
        public static bool StillBlackListed()
        {
            if (!ConnectionAvailable())
            {
                return true;
            }
            bool blackListed = GenerateServiceReference().IsBlackListed(PodosatDataProvider.GetWorkShopClient().Vers_AccountNumber);
            if (!blackListed)
            {
                PodosatDataProvider.UpdateBlackListInfo(false);
            }
            return blackListed;
        }

        /// <summary>
        /// The client of the vendor's web service, on the file the setting WebServiceFile names.
        /// </summary>
        public static Podosat7WebServiceClient GenerateServiceReference()
        {
            return new Podosat7WebServiceClient(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["WebServiceFile"]));
        }

        /// <summary>
        /// The serial number of this computer's motherboard, empty where it can't be read.
        /// </summary>
        public static string GetMotherBoardSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                {
                    return searcher.Get().Cast<ManagementObject>().Select(ro => Convert.ToString(ro["SerialNumber"]).Trim()).FirstOrDefault() ?? "";
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "GetMotherBoardSerialNumber", false);
                return "";
            }
        }

        /// <summary>
        /// Stops the launcher, so that it can be replaced.
        /// </summary>
        public static void KillLauncher()
        {
            foreach (var process in Process.GetProcessesByName("CadelioLauncher"))
            {
                process.Kill();
            }
        }

        public static bool ConnectionAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
