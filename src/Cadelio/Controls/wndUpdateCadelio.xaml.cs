/*
 * Dialog that compares the running version with the latest version the remote service offers for
 * this machine's account, and records the user's choice. The machine identifier and account number
 * are resolved at construction and reused by the reminder buttons, which save a new remind date
 * before closing. Every button closes with false except download and install, which returns true.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using PodosatControls;
using System.Reflection;
using P7DataCenter;

namespace Cadelio.Controls
{
    /// <summary>
    /// Interaction logic for wndUpdateCadelio.xaml
    /// </summary>
    public partial class wndUpdateCadelio : Window
    {
        public wndUpdateCadelio()
        {
            InitializeComponent();

            // Field initialisers run before this body, so computerName already holds the
            // motherboard serial; the machine name is used only when that is null or empty.
            if (string.IsNullOrEmpty(computerName))
            {
                computerName = Environment.MachineName;
            }
            accountNumber = PodosatDataProvider.GetAccountNumber(computerName); 

        }
        
        #region Private fields

        string computerName = Tools.GetMotherBoardSerialNumber();
        string accountNumber = "";

        #endregion

        #region Events

        /// <summary>
        ///  Window_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MultiLanguageHelper.InitialiseUserInterface(Layoutroot, "Updater");

            lblCurrentVersionNumber.Content = Tools.ProductName + " - V-" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();



            // A failure in the service call or caption lookup is logged, and labels not yet filled
            // keep their XAML content.
            try
            {
                var VersionInfo = Tools.GenerateServiceReference().GetLastDisponibleVersion(accountNumber);
                lblAvailableVersionNumber.Content = VersionInfo.VersionNumber;
                tbReleaseDate.Content = string.Format("{0:dd/MM/yyyy}", VersionInfo.ReleaseDate);

                string betaCode = VersionInfo.BetaVersion ? "yes" : "no";
                // The flag becomes a code so that the yes/no caption in the current language can
                // be shown.
                tbBetaVersion.Content = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "YesNo", betaCode);

                if (!string.IsNullOrEmpty(VersionInfo.RelaseNotesUrl))
                {
                    lblReleaseNotes.Visibility = Visibility.Visible;
                    // The URL is kept in Tag for the click handler, which opens it through the
                    // shell.
                    lblReleaseNotes.Tag = VersionInfo.RelaseNotesUrl;
                }
                else
                {
                    lblReleaseNotes.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                PodosatLogManager.LogManager.ParseError(ex, "UpdaterLoaded", false);

            }
        }


        
        #endregion

    private void btnIgnore_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    private void btnRemindMe_Click(object sender, RoutedEventArgs e)
    {
        PodosatVersions vers = P7DataCenter.PodosatDataProvider.GetVersion(accountNumber, computerName);
        // Moves the reminder to one week from now and saves the record.
        vers.Vers_RemindDate = DateTime.Now.AddDays(7);
        PodosatDataProvider.UpdateVersion(vers);

        this.DialogResult = false;
    }

    private void btnDontRemind_Click(object sender, RoutedEventArgs e)
    {
        PodosatVersions vers = P7DataCenter.PodosatDataProvider.GetVersion(accountNumber, computerName);
        // A date a hundred years ahead keeps the reminder from coming back.
        vers.Vers_RemindDate = DateTime.Now.AddYears(100);
        PodosatDataProvider.UpdateVersion(vers);

        this.DialogResult = false;
    }

    private void lblReleaseNotes_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        System.Diagnostics.Process.Start(lblReleaseNotes.Tag.ToString());
    }

    private void btnDownloadAndInstall_Click(object sender, RoutedEventArgs e)
    {
        // Closes with true; the update itself is left to whoever opened the dialog.
        DialogResult = true;
    }
}
}
