/*
 * Runs the start-up and login screen. The constructor and ApplyLicensing choose one panel from the
 * local license state: activation, blacklist, practitioner creation or login. A successful login
 * swaps the login grid for a Navigation control. It then starts background work that records the
 * login and compares the local and server versions; when they differ, an update dialog can refresh
 * the updater files, start the updater with the chosen version and close the window. The
 * activation panel looks up the typed account number, fills the form and either sends an
 * activation request or installs a key and re-runs ApplyLicensing. State is shared through fields:
 * computerName is set in Window_Loaded, requestedVersion is set by CheckUpdates and read by
 * WndUpdate_Closed, and askForClosing decides whether closing asks for confirmation.
 */
using P7DataCenter;
using PodosatControls;
using PodosatControls.Helpers;
using PodosatControls.Podosat7WebService;
using PodosatLicenseManager;
using PodosatLicenseManager.Helpers;
using PodosatLogManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Cadelio
{
   
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When true, Window_Closing asks the user to confirm. Every place that closes the window
        /// itself clears it first (duplicate instance, updater launch), so those closes never show
        /// the prompt.
        /// </summary>
        bool askForClosing = true;
        /// <summary>
        /// Shared helper that supplies the fingerprint, the installed feature codes and license
        /// installation for the activation and licensing paths.
        /// </summary>
        PodosatActivationHelper ah = new PodosatActivationHelper();
        /// <summary>
        /// Empty until Window_Loaded sets it to the motherboard serial, or to the machine name if
        /// that is empty. CheckUpdates, CheckReminderSettings and RegisterClientVersionOnLocalBase
        /// use it as the machine key for version records, and Image_MouseLeftButtonUp displays it.
        /// </summary>
        string computerName = "";
        /// <summary>
        /// Holds only the most recent overlay. Each StartWait replaces it, so StopWait hides only
        /// the latest one.
        /// </summary>
        WaiterHelper wh;
        /// <summary>
        /// Written by CheckUpdates on a worker thread with the server's version number, then
        /// appended to the updater's command line in WndUpdate_Closed.
        /// </summary>
        string requestedVersion = "";

        public MainWindow()
        {
            // ApplyLicensing runs right after the XAML loads, so the right panel is chosen before
            // anything else in the constructor.
            InitializeComponent();
            ApplyLicensing();

            // GetProcessesByName includes the current process, so a count above 1 means another
            // copy with the same process name is already running.
            if (Process.GetProcessesByName("Cadelio").Length > 1)
            {
                LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "instance-error"), Tools.ProductName);
                // Cleared before Close so Window_Closing does not ask for confirmation on this
                // forced exit.
                askForClosing = false;
                Close();
            }
            Tools.KillLauncher();
            var list = PodosatDataProvider.GetAvailableLanguages();
            cmbLanguage.ItemsSource = list;
            var currentLang = LogManager.ReadCurrentLanguage();
            // The language saved at the last successful login wins. With none saved, "FR" is
            // preselected. A value that matches no item leaves the combo with no selection.
            if (!string.IsNullOrEmpty(currentLang))
            {
                cmbLanguage.SelectedValue = currentLang;
            }
            else
            {
                cmbLanguage.SelectedValue = "FR";
            }

            // These captions are read with whatever Tools.CurrentLanguage holds at this point, so
            // they follow the language selection made just above.
            Tools.DeleteItemMessage = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "message", "wanttodelete");
            Tools.FillRequiredFieldsMessage = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "message", "fillEmptyFields");
            // Exceptions that reach the dispatcher are logged without a message box.
            Application.Current.DispatcherUnhandledException +=Current_DispatcherUnhandledException;
            // The static flag limits the TWAIN settings registration to once per process, even if
            // this window is built again.
            if (!Tools.VintasoftRegistered)
            {
                Vintasoft.WpfTwain.TwainGlobalSettings gl = new Vintasoft.WpfTwain.TwainGlobalSettings();
                gl.Register(Tools.TwainUserName, Tools.TwainMailAddress, Tools.TwainKey);
                Tools.VintasoftRegistered = true;
            }
        }

        /// <summary>
        /// Fire-and-forget: being async void, callers cannot await it. The body runs on a pool
        /// thread, and any exception it throws resurfaces at the await and is logged silently. It
        /// must run after Tools.CurrentPrat is set, because it reads the practitioner's mail
        /// address.
        /// </summary>
        private async void TraceLoginInfo()
        {
            try
            {
                await Task.Run(() =>
                {
                    var webServiceClient = Tools.GenerateServiceReference();
                    var workshopClient = PodosatDataProvider.GetWorkShopClient();
                    // This local shadows the field, so the trace sends the Windows machine name
                    // rather than the motherboard serial.
                    string computerName = Environment.MachineName;
                    // The trace call is started but not awaited, so the blacklist query runs
                    // immediately after it.
                    webServiceClient.TraceLoginInfoAsync(workshopClient.Vers_AccountNumber, Tools.CurrentPrat.Prac_MailAddress, computerName);
                    var blackListStatus = webServiceClient.IsBlackListed(workshopClient.Vers_AccountNumber);
                    // Only a positive result is written locally. A false answer leaves any earlier
                    // local blacklist flag unchanged.
                    if (blackListStatus)
                    {
                        PodosatDataProvider.UpdateBlackListInfo(blackListStatus);
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "TraceLoginInfo", showError: false);
            }
        }

        /// <summary>
        /// Does nothing when no account number is stored for this machine key. The comparison runs
        /// on a pool thread, and errors, including a null server answer, are logged silently or end
        /// the check.
        /// </summary>
        private async void CheckUpdates()
        {
            var accountNumber = PodosatDataProvider.GetAccountNumber(computerName);

            if (!string.IsNullOrEmpty(accountNumber))
            {
                try
                {
                    await Task.Run(() =>
                    {
                        var localVersion = PodosatDataProvider.GetVersion(accountNumber, computerName);
                        if (localVersion != null)
                        {
                            var webServiceReference = Tools.GenerateServiceReference();
                            var serverVersion = webServiceReference.GetLastDisponibleVersion(accountNumber);
                            if (serverVersion == null)
                            {
                                return;
                            }
                            // Any string difference triggers the update offer, not only a newer
                            // server number. For example, local "2.1.0" against server "2.0.9"
                            // still qualifies.
                            if (localVersion.Vers_Number != serverVersion.VersionNumber)
                            {
                                if (CheckReminderSettings(localVersion.Vers_AccountNumber))
                                {
                                    requestedVersion = serverVersion.VersionNumber;
                                    // Called from the worker thread. ShowUpdateWindow marshals to
                                    // the UI thread itself.
                                    ShowUpdateWindow();
                                }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogManager.ParseError(ex, "CheckVersionInfo", showError: false);
                }
            }
        }

        /// <summary>
        /// Rereads the version row for the account and this machine key. It returns false when
        /// there is no row or when the remind date is later than today, comparing dates only. For
        /// example, a remind date of tomorrow gives false, while today or any past date gives true,
        /// as does no remind date.
        /// </summary>
        private bool CheckReminderSettings(string accountNumber)
        {
            var localVersion = PodosatDataProvider.GetVersion(accountNumber, computerName);
            if (localVersion == null)
            {
                return false;
            }
            if (localVersion.Vers_RemindDate.HasValue)
            {
                if (localVersion.Vers_RemindDate.Value.Date > DateTime.Now.Date)
                {
                    return false;
                }
            }
            return true;
        }

        public void ShowUpdateWindow()
        {
            // BeginInvoke queues the UI work on the window's dispatcher, which is required because
            // CheckUpdates calls this from a pool thread. The update flag is set on the Navigation
            // control, which must be the last child of LayoutRoot.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                (LayoutRoot.Children[LayoutRoot.Children.Count - 1] as Controls.Navigation).UpdateVisibility = Visibility.Visible;
                var win = new Controls.wndUpdateCadelio();
                win.Closed += WndUpdate_Closed;
                // ShowDialog blocks until the dialog closes, and WndUpdate_Closed handles the
                // result.
                win.ShowDialog();
            }));
        }

        /// <summary>
        /// Proceeds only when the dialog returned true and the user then answers Yes. Any other
        /// path leaves the application running.
        /// </summary>
        private void WndUpdate_Closed(object sender, EventArgs e)
        {
            try
            {
                if ((sender as Window).DialogResult == true)
                {
                    if (LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "confirm-update"), "Cadélio", true) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Refreshing the updater files is attempted first. A failure there is
                            // logged and does not stop the launch.
                            CheckLauncherUpdate();
                        }
                        catch (Exception ex)
                        {
                            LogManager.ParseError(ex, "ShowUpdatewindow", showError: false);
                        }
                        string launcherAddress = System.IO.Path.Combine(Tools.CadeloSystemRoot, "CadelioUpdater.exe");
                        var processList = Process.GetProcessesByName("CadelioUpdater");
                        // Any updater processes still running are killed so that only the newly
                        // started one is left.
                        foreach (var p in processList)
                        {
                            p.Kill();
                        }
                        // The argument is built as "DownloadThisVersion_" + version +
                        // "&Datasource$" + server. For version "3.2.0" it becomes
                        // "DownloadThisVersion_3.2.0&Datasource$" followed by the server address.
                        Process.Start(launcherAddress, "DownloadThisVersion_" + requestedVersion + "&Datasource$" + PodosatDataProvider.ServerAddress);
                        askForClosing = false;
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "LanceUpdate");
            }
        }

        /// <summary>
        /// Chooses the visible panel and is called again after a license is installed and after a
        /// practitioner is saved. A missing workshop client shows activation. A blacklisted state
        /// that is still confirmed shows the blacklist grid. Any feature code other than "0" counts
        /// as licensed and leads to either practitioner creation or login. Otherwise activation is
        /// shown with the account number prefilled.
        /// </summary>
        private void ApplyLicensing()
        {
            var workShopClient = PodosatDataProvider.GetWorkShopClient();
            if (workShopClient == null)
            {
                grdLoginItems.Visibility = Visibility.Hidden;
                brdActivation.Visibility = Visibility.Visible;
            }
            else
            {
                List<string> featsList = ah.GetInstalledFeatures();
                if (Tools.IsBlackListed() && Tools.StillBlackListed())
                {
                    grdBlackList.Visibility = Visibility.Visible;
                    grdLoginItems.Visibility = Visibility.Hidden;
                    grdActivation.Visibility = Visibility.Hidden;
                }
                else if (featsList.Any(ro => ro != "0"))
                {
                    var prac = PodosatDataProvider.GetRegisteredPractitioner();
                    if (prac == null)
                    {
                        grdLoginItems.Visibility = Visibility.Hidden;
                        brdActivation.Visibility = Visibility.Hidden;
                        brdPractitionerCreation.Visibility = Visibility.Visible;

                        // This web call runs synchronously. It is made only when a license exists
                        // but no practitioner is registered, and it fills the creation form from
                        // the account's server record.
                        var confirmedClient = Tools.GenerateServiceReference().GetclientInformations(workShopClient.Vers_AccountNumber);
                        FillPractitionerFormFromCli(confirmedClient);
                    }
                    else
                    {
                        grdLoginItems.Visibility = Visibility.Visible;
                        brdActivation.Visibility = Visibility.Hidden;
                        // Login is offered and the installed feature codes are passed to
                        // Tools.SetMode.
                        Tools.SetMode(featsList);
                    }
                }
                else
                {
                    grdLoginItems.Visibility = Visibility.Hidden;
                    brdActivation.Visibility = Visibility.Visible;
                    tbActivationDescription.Text = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "install-only-license");
                    txtAccountNumber_Act.Text = workShopClient.Vers_AccountNumber;
                }
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogManager.ParseError(e.Exception, "UnhandledException", showError: false);
        }

        /// <summary>
        /// Errors in the try block are logged silently, but the finally block still fills the
        /// activation combos, so the activation panel stays usable even when captions or sessions
        /// fail to load.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                computerName = Tools.GetMotherBoardSerialNumber();
                if (string.IsNullOrEmpty(computerName))
                {
                    computerName = Environment.MachineName;
                }

                Tools.VersionMessage = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "feature-not-available");
                LogManager.MainWindow = this;
                Tools.PCName = Environment.MachineName;
                Title = Tools.ProductName + " - V-" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Tools.ProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Lists earlier login addresses for this machine and selects the first one if
                // there is any.
                var sessions = PodosatDataProvider.LastSessions(Environment.MachineName);
                mail_address.ItemsSource = sessions;
                mail_address.SelectedIndex = -1;
                if (sessions.Count > 0)
                {
                    mail_address.SelectedIndex = 0;
                }
                Tools.LoginWindow = this;
                tbBlackListMessage.Text = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "black-list-messsage");
                tbErrorLicense.Text = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "black-list-caption");
                string valide = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "tooltip", "compteclientvalide");
                string non_valide = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "tooltip", "compteclientNotvalide");
                string notfound = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "tooltip", "compteclientNotFound");
                ToolTipService.SetToolTip(imgCompteClientValide, valide);
                ToolTipService.SetToolTip(imgCompteClientInValide, non_valide);
                ToolTipService.SetToolTip(imgCompteClientNotFound, notfound);
                MultiLanguageHelper.FillCombobox(Prac_Speciality, "speciality", "", true, false);
                MultiLanguageHelper.FillCombobox(Prac_Gender, "Pati_Gender", "", true, false);
                MultiLanguageHelper.FillCombobox(Prac_Title, "Prac_Title", "", true, false);
                // The practitioner country combo is filled with "FR" passed as its third argument.
                // The activation combos below get an empty string instead.
                MultiLanguageHelper.FillCombobox(cmbPractitionerCountry, "Country", "FR", true, false);
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "MainWindowLoaded", showError: false);
            }
            finally
            {
                MultiLanguageHelper.FillCombobox(cmbCountry_Act, "Country", "", true, false);
                MultiLanguageHelper.FillCombobox(cmbGender_Act, "Pati_Gender", "", true, false);
                cmbGender_Act.SelectedIndex = 0;
                // With a French culture the activation country defaults to FR. Otherwise index 0
                // is selected, which CheckIfEmptyRequredField treats as no choice, so the user
                // must pick a country before submitting.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name.StartsWith("fr"))
                {
                    cmbCountry_Act.SelectedValue = "FR";
                }
                else
                {
                    cmbCountry_Act.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Downloads the updater archive into the temp folder under a random 10-character name and
        /// extracts it into another random sibling folder. It then replaces the updater executable
        /// and its config in the folder "System" beside the SystemRoot setting's directory. For
        /// example, a SystemRoot of C:\App\Root targets C:\App\System. All failures are logged
        /// silently.
        /// </summary>
        private void CheckLauncherUpdate()
        {
            try
            {
                Tools.KillLauncher();
                var systemAddress = Path.Combine(Path.GetDirectoryName(ConfigurationManager.AppSettings["SystemRoot"]), "System");
                string url = Tools.ConnectionUrl + "CadelioVersions/CadelioUpdater.zip";
                WebClient wb = new WebClient();
                string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString().Substring(0, 10) + ".zip");
                wb.DownloadFile(url, local);
                if (File.Exists(local))
                {
                    var extractpath = Path.Combine(Path.GetDirectoryName(local), Guid.NewGuid().ToString().Substring(0, 10));
                    ZipFile.ExtractToDirectory(local, extractpath);
                    string extractedLauncherPath = Path.Combine(extractpath, "CadelioUpdater.exe");
                    string extractedLauncherConfigPath = Path.Combine(extractpath, "CadelioUpdater.exe.config");
                    // File.Copy without the overwrite flag throws when the target exists, so each
                    // file is deleted first. File.Delete does not throw when the file is already
                    // missing.
                    File.Delete(Path.Combine(systemAddress, "CadelioUpdater.exe"));
                    File.Copy(extractedLauncherPath, Path.Combine(systemAddress, "CadelioUpdater.exe"));
                    File.Delete(Path.Combine(systemAddress, "CadelioUpdater.exe.config"));
                    File.Copy(extractedLauncherConfigPath, Path.Combine(systemAddress, "CadelioUpdater.exe.config"));
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "CheckLauncherUpdate", showError: false);
            }
        }

        /// <summary>
        /// The overlay is given the window's current size and position. Each call creates a new
        /// helper and replaces the field.
        /// </summary>
        public void StartWait(string firstCode, string secondCode, string thirdCode)
        {
            wh = new WaiterHelper(ActualWidth, ActualHeight, this.Top, this.Left);
            wh.ShowWaiter(firstCode, secondCode, thirdCode);
        }

        /// <summary>
        /// Safe to call before any StartWait, because the null check skips it.
        /// </summary>
        public void StopWait()
        {
            if (wh != null)
            {
                wh.HideWaiter();
            }
        }

        private void cmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbLanguage.SelectedItem != null)
            {
                // The assignment inside the argument sets Tools.CurrentLanguage to the selected
                // item's value first, then loads that language's captions into Tools.CaptionList.
                // InitialiseUserInterface then re-translates the login grid with them.
                Tools.CaptionList = PodosatDataProvider.GetCurrentContent((Tools.CurrentLanguage = (cmbLanguage.SelectedItem as P7DataCenter.CustomClasses.CustomItem).Value));
                MultiLanguageHelper.InitialiseUserInterface(grdLogin, "Login");
            }
        }

        /// <summary>
        /// Checks the MD5 hash of the typed password against the stored user. Only a status of
        /// exactly "actif" is let in. On success it saves the chosen language, records the session
        /// for this machine and swaps the login grid for a new Navigation inserted at index 0. It
        /// then sets the current practitioner and the screen rights. All errors are logged
        /// silently.
        /// </summary>
        private void connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string pass = P7DataCenter.Helpers.PasswordEncyripter.CalculateMD5Hash(password.Password);
                tbLoginMessage.Text = "";
                var user = PodosatDataProvider.GetUser(mail_address.Text, pass);
                if (user == null)
                {
                    tbLoginMessage.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "user-not-found");
                }
                else
                {
                    if (user.Prac_Status == "actif")
                    {
                        // The language is saved only on a successful login, so the constructor
                        // restores it on the next start.
                        LogManager.WriteCurrentLanguage((cmbLanguage.SelectedItem as P7DataCenter.CustomClasses.CustomItem).Value);
                        PodosatDataProvider.TraceSession(mail_address.Text, Environment.MachineName);
                        Tools.ProfilEditMode = false;
                        LayoutRoot.Children.Remove(grdLogin);
                        Controls.Navigation nav = new Controls.Navigation();
                        nav.LogOff += Navigation_LogOff;
                        LayoutRoot.Children.Insert(0, nav);
                        Tools.CurrentPrat = user;
                        Tools.ScreenRights = PodosatDataProvider.GetScreenRightsOfProfil(user.Prac_ProfilID);
                        ApplicationHelper.CheckParameters();
                        // The password box is cleared only on success. A failed login leaves the
                        // typed password in place.
                        password.Password = "";
                        // The two network tasks start only after Tools.CurrentPrat is assigned,
                        // because TraceLoginInfo reads it. Neither is awaited, so the UI is
                        // released immediately.
                        if (Tools.ConnectionAvailable())
                        {
                            TraceLoginInfo();
                            CheckUpdates();
                        }
                    }
                    else
                    {
                        tbLoginMessage.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "inactive-user");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "Login", showError: false);
            }
        }

        /// <summary>
        /// Clearing all children removes the Navigation control and anything else added after
        /// login, leaving only the login grid. The login grid is made visible again.
        /// </summary>
        private void Navigation_LogOff(object sender)
        {
            grdLogin.Visibility = Visibility.Visible;
            LayoutRoot.Children.Clear();
            LayoutRoot.Children.Add(grdLogin);
        }

        private void password_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Reuses the login handler with null event arguments, which is fine because
                // connect_Click never reads them.
                connect_Click(connect, null);
            }
        }

        /// <summary>
        /// Requires internet and a typed address that exists locally, and the user must confirm.
        /// The new password is the first 8 characters of a new GUID string, hex digits such as
        /// "3f2a9c1b". The local hash is updated only when the web service reports the mail was
        /// sent, so a failed send keeps the old password.
        /// </summary>
        private void lost_password_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (!Tools.ConnectionAvailable())
            {
                tbLoginMessage.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "no-internet-connection");
                return;
            }
            if (!string.IsNullOrEmpty(mail_address.Text))
            {
                var msg = MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "password-reset");
                if (PodosatDataProvider.UserExists(mail_address.Text))
                {
                    if (LogManager.ShowMessageBox(msg, "Cadélio", true) == MessageBoxResult.Yes)
                    {
                        string newPass = Guid.NewGuid().ToString().Substring(0, 8);
                        string mailText = MultiLanguageHelper.GetCaption(Tools.CaptionList, "mail-content", "password-reminder").Replace("XXXXXXXXX", newPass);
                        if (Tools.GenerateServiceReference().SendResetPassword(mail_address.Text, newPass, Tools.CurrentLanguage))
                        {
                            // The address is lower-cased for the local update, while the existence
                            // check and the web call use it as typed.
                            PodosatDataProvider.UpdateClientPassword(mail_address.Text.ToLower(), P7DataCenter.Helpers.PasswordEncyripter.CalculateMD5Hash(newPass));
                            LogManager.ShowMessageBox(MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "password-reset-complete"), Tools.ProductName);
                        }
                        else
                        {
                            LogManager.ShowMessageBox(Tools.UnExpectedErrorMessage, Tools.ProductName);
                        }
                    }
                }
                else
                {
                    tbLoginMessage.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "mail-not-found");
                }
            }
            else
            {
                tbLoginMessage.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "message", "fill-mail-address");
            }
        }

        private void btnFingerPrint_Click(object sender, RoutedEventArgs e)
        {
            // The fingerprint result is discarded here.
            ah.GetFingerPrint();
        }

        /// <summary>
        /// The checks run in order: the account must be marked valid, required fields filled, then
        /// the mail format accepted. The version record is written before the fingerprint and send
        /// steps, so it exists even if either of them fails. Only a reply of exactly "ok" counts as
        /// success.
        /// </summary>
        private void btnActivationRequest_Click(object sender, RoutedEventArgs e)
        {
            if (imgCompteClientValide.Visibility == Visibility.Collapsed)
            {
                LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "invalid-account-number"), Tools.ProductName);
                return;
            }
            try
            {
                if (CheckIfEmptyRequredField())
                {
                    LogManager.ShowMessageBox(Tools.FillRequiredFieldsMessage, Tools.ProductName);
                }
                else
                {
                    if (!CheckMailFormat())
                    {
                        LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "mail-format-error"), Tools.ProductName);
                    }
                    else
                    {
                        RegisterClientVersionOnLocalBase();
                        var proxy = Tools.GenerateServiceReference();
                        string fingerPrintResult = ah.GetFingerPrint();
                        if (string.IsNullOrEmpty(fingerPrintResult))
                        {
                            LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "fingerprint-error"), Tools.ProductName);
                            return;
                        }
                        var req = new ActivationRequestVM()
                        {
                            FingerPrint = Encoding.UTF8.GetBytes(fingerPrintResult),
                            Address = txtAddress_Act.Text,
                            City = txtCity_Act.Text,
                            CodeClient = txtClientcode_Act.Text,
                            CompteClient = txtAccountNumber_Act.Text,
                            ComputerName = Environment.MachineName,
                            Contact = txtContact_Act.Text,
                            Country = cmbCountry_Act.Text,
                            Email = txtMail_Act.Text,
                            Gender = cmbGender_Act.Text,
                            MobileNumber = txtMobile_Act.Text,
                            PhoneNumber = txtPhone_Act.Text,
                            PostCode = txtPostCode_Act.Text,
                        };
                        if (proxy.SendActivationRequest(req) == "ok")
                        {
                            LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "activation-req-sent"), Tools.ProductName);
                        }
                        else
                        {
                            LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "activation-req-failed"), Tools.ProductName);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "ActivationRequest");
            }
        }

        /// <summary>
        /// Inserts a new version row with a fresh GUID ID, the typed account number, this machine
        /// key, the running product version (set in Window_Loaded) and the current time as both
        /// install and release date.
        /// </summary>
        private void RegisterClientVersionOnLocalBase()
        {
            var vers = new PodosatVersions()
            {
                Vers_ID = Guid.NewGuid().ToString(),
                Vers_AccountNumber = txtAccountNumber_Act.Text,
                Vers_ComputerName = computerName,
                Vers_InstallationDate = DateTime.Now,
                Vers_IsBeta = false,
                Vers_Number = Tools.ProductVersion,
                Vers_ReleaseDate = DateTime.Now,
            };
            PodosatDataProvider.InsertVersion(vers);
        }

        /// <summary>
        /// The MailAddress constructor throws for an empty or badly formed address, and any
        /// exception here yields false. For example, "a@b" passes, while "ab" fails.
        /// </summary>
        private bool CheckMailFormat()
        {
            bool result = false;
            try
            {
                new MailAddress(txtMail_Act.Text);
                result = true;
            }
            catch (Exception)  {  }
            return result;
        }

        /// <summary>
        /// Only TextBoxes that are direct children of grdActivation are checked, and a non-null Tag
        /// marks a box as optional. Index 0 of the country and gender combos counts as empty. There
        /// is no early exit, so every empty field is highlighted at once and earlier highlights are
        /// cleared once a field is filled.
        /// </summary>
        private bool CheckIfEmptyRequredField()
        {
            bool result = false;
            foreach (var item in grdActivation.Children)
            {
                if (item is TextBox textBox)
                {
                    if (textBox.Tag == null && textBox.Text == "")
                    {
                        textBox.BorderBrush = Tools.BorderActiveBrush;
                        result = true;
                    }
                    else
                    {
                        textBox.BorderBrush = Tools.ControlBorderBrush;
                    }
                }
            }
            if (cmbCountry_Act.SelectedIndex == 0)
            {
                cmbCountry_Act.BorderBrush = Tools.BorderActiveBrush;
                result = true;
            }
            else
            {
                cmbCountry_Act.BorderBrush = Tools.ControlBorderBrush;
            }
            if (cmbGender_Act.SelectedIndex == 0)
            {
                cmbGender_Act.BorderBrush = Tools.BorderActiveBrush;
                result = true;
            }
            else
            {
                cmbGender_Act.BorderBrush = Tools.ControlBorderBrush;
            }
            return result;
        }

        /// <summary>
        /// Uses the same three checks as the activation request. It then copies the activation
        /// fields into the practitioner form so that form is prefilled if ApplyLicensing later
        /// shows it, and finally installs the key.
        /// </summary>
        private void btnAlreadyHasKey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (imgCompteClientValide.Visibility == Visibility.Collapsed)
                {
                    LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "invalid-account-number"), Tools.ProductName);
                    return;
                }
                if (CheckIfEmptyRequredField())
                {
                    LogManager.ShowMessageBox(Tools.FillRequiredFieldsMessage, Tools.ProductName);
                }
                else
                {
                    if (!CheckMailFormat())
                    {
                        LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "mail-format-error"), Tools.ProductName);
                        return;
                    }

                    RegisterClientVersionOnLocalBase();
                    Prac_Address.Text = txtAddress_Act.Text;
                    // Setting the postcode fires txtPostCode_TextChanged, which synchronously
                    // reloads the city list when more than 2 characters are set. The loop below
                    // can then match a city.
                    txtPractitionerPostCode.Text = txtPostCode_Act.Text;
                    Prac_PhoneNumber.Text = txtPhone_Act.Text;
                    Prac_Mobile.Text = txtMobile_Act.Text;
                    Prac_MailAddress.Text = txtMail_Act.Text;
                    Prac_Gender.SelectedValue = cmbGender_Act.SelectedValue;

                    foreach (var city in cmbPractitionerCity.Items)
                    {
                        // The match is case-insensitive, so "PARIS" selects an item displayed as
                        // "Paris". The dropdown opened by the reload is closed again on a match.
                        if ((city as P7DataCenter.CustomClasses.CustomItem).Display.ToLower() == txtCity_Act.Text.ToLower())
                        {
                            cmbPractitionerCity.SelectedItem = city;
                            cmbPractitionerCity.IsDropDownOpen = false;
                            break;
                        }
                    }
                    InstallLicense();
                }

            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "AllreadyHasAKey", showError: false);
            }
        }

        /// <summary>
        /// An empty result shows an error and returns "false". "ok" reports success and re-applies
        /// licensing. Any other string is returned without a message.
        /// </summary>
        private string InstallLicense()
        {
            var result = ah.UpdateLicense();
            if (string.IsNullOrEmpty(result))
            {
                LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "lic-update-error"), Tools.ProductName);
                return "false";
            }
            if (result == "ok")
            {
                LicenseInstalled();
                return result;
            }
            return result;
        }

        private void LicenseInstalled()
        {
            LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "lic-update-ok"), Tools.ProductName);
            var proxy = Tools.GenerateServiceReference();
            var workshopClient = PodosatDataProvider.GetWorkShopClient();
            var vl = ah.GetInstalledFeatures();
            int act = 0;
            string version = "";
            // Sends the activation trace without awaiting it, using 0 and an empty version string,
            // then re-evaluates which panel to show with the newly installed features.
            proxy.TraceActivationAsync(workshopClient.Vers_AccountNumber, act, version, Environment.MachineName);
            ApplyLicensing();
        }

        /// <summary>
        /// All six fields must be non-empty, and the two passwords must match. The record with a
        /// fixed ID is loaded and updated if present, otherwise it is created. Either way it gets
        /// the admin profile, "actif" status and the workshop account number. Saving and then
        /// calling ApplyLicensing moves the screen to login, because a registered practitioner now
        /// exists.
        /// </summary>
        private void btnSavePractitioner_Click(object sender, RoutedEventArgs e)
        {
            if ((Prac_FirstName.Text.Length > 0) && (Prac_LastName.Text.Length > 0) && (Prac_MailAddress.Text.Length > 0) && (Prac_Password.Password.Length > 0) && (Prac_RPPS.Text.Length > 0) && (Prac_PasswordAgain.Password.Length > 0))
            {
                if (Prac_Password.Password != Prac_PasswordAgain.Password)
                {
                    LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "password-match"), Tools.ProductName);
                    return;
                }
                // The creator record with this fixed ID must exist, since its agency, headquarters
                // or ID fields are read in both branches below.
                var creator = PodosatDataProvider.GetPractitionerByID("2CDD05B7-0421-49BA-AAAF-92FA8708105F");
                var workshopClient = PodosatDataProvider.GetWorkShopClient();
                var newPrac = PodosatDataProvider.GetPractitionerByID("45176670-4f41-49eb-8799-21c3a2a7a8ed");
               

                if (newPrac == null)
                {
                    newPrac = new Practitioner();
                    newPrac.Prac_ID = Guid.NewGuid().ToString();
                    newPrac.Prac_AgencyID = creator.Prac_AgencyID;
                    newPrac.Prac_HeadQuarterID = creator.Prac_HeadQuarterID;
                    newPrac.Prac_CreatedBy = "2CDD05B7-0421-49BA-AAAF-92FA8708105F";
                    newPrac.Prac_CreatedDate = DateTime.Now;
                    newPrac.Prac_Type = "practitioner";
                }
                else
                {
                    newPrac.Prac_UpdatedBy = creator.Prac_ID;
                    newPrac.Prac_UpdatedDate = DateTime.Now;
                }
                newPrac.Prac_ClientAccountNumber = workshopClient.Vers_AccountNumber;
                newPrac.Prac_FirstName = Prac_FirstName.Text;
                newPrac.Prac_LastName = Prac_LastName.Text;
                newPrac.Prac_FullName = newPrac.Prac_FirstName + " " + newPrac.Prac_LastName;
                newPrac.Prac_Language = Tools.CurrentLanguage;
                if (Prac_Speciality.SelectedValue != null)
                    newPrac.Prac_Speciality = Prac_Speciality.SelectedValue.ToString();
                newPrac.Prac_Status = "actif";
                if (Prac_Gender.SelectedValue != null)
                    newPrac.Prac_Gender = Prac_Gender.SelectedValue.ToString();
                if (cmbPractitionerCountry.SelectedValue != null)
                    newPrac.Prac_Country = cmbPractitionerCountry.SelectedValue.ToString();
                newPrac.Prac_PostCode = txtPractitionerPostCode.Text;
                if (cmbPractitionerCity.SelectedValue != null)
                    newPrac.Prac_CityID = cmbPractitionerCity.SelectedValue.ToString();
                else
                {
                    newPrac.Prac_CityID = null;
                }
                newPrac.Prac_PhoneNumber = Prac_PhoneNumber.Text;
                newPrac.Prac_MobileNumber = Prac_Mobile.Text;
                newPrac.Prac_MailAddress = Prac_MailAddress.Text;
                newPrac.Prac_RPPSNumber = Prac_RPPS.Text;
                newPrac.Prac_IDNumber = Prac_IDNumber.Text;
                newPrac.Prac_Address1 = Prac_Address.Text;
                // The password is stored as the same MD5 hash that connect_Click compares against.
                newPrac.Prac_Password = P7DataCenter.Helpers.PasswordEncyripter.CalculateMD5Hash(Prac_Password.Password);
                // This assignment overwrites the one from Prac_IDNumber a few lines above, so the
                // saved value comes from Prac_IdentityNumber.
                newPrac.Prac_IDNumber = Prac_IdentityNumber.Text;
                if (Prac_Title.SelectedValue != null)
                    newPrac.Prac_Title = Prac_Title.SelectedValue.ToString();
                else
                {
                    newPrac.Prac_Title = null;
                }
                newPrac.Prac_ProfilID = Tools.AdminProfilID;
                newPrac.Prac_ClientAccountNumber = workshopClient.Vers_AccountNumber;


                PodosatDataProvider.SavePractitioner(newPrac);
                brdPractitionerCreation.Visibility = Visibility.Hidden;
                brdActivation.Visibility = Visibility.Hidden;
                ApplyLicensing();

            }
            else
            {
                // Empty required fields are highlighted. Fields that were highlighted and have
                // since been filled keep their highlight.
                if (Prac_FirstName.Text.Length == 0)
                {
                    Prac_FirstName.BorderBrush = Tools.BorderActiveBrush;
                }
                if (Prac_MailAddress.Text.Length == 0)
                {
                    Prac_MailAddress.BorderBrush = Tools.BorderActiveBrush;
                }
                if (Prac_LastName.Text.Length == 0)
                {
                    Prac_LastName.BorderBrush = Tools.BorderActiveBrush;
                }
                if (Prac_Password.Password.Length == 0)
                {
                    Prac_Password.BorderBrush = Tools.BorderActiveBrush;
                }
                if (Prac_PasswordAgain.Password.Length == 0)
                {
                    Prac_PasswordAgain.BorderBrush = Tools.BorderActiveBrush;
                }
                if (Prac_RPPS.Text.Length == 0)
                {
                    Prac_RPPS.BorderBrush = Tools.BorderActiveBrush;
                }
            }
        }

        /// <summary>
        /// Only the creation panel is hidden. The activation and login visibility is left
        /// unchanged.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            brdPractitionerCreation.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Any change clears the city list and its selection. New cities are loaded and the
        /// dropdown opened only once more than 2 characters are present. For example, "750"
        /// triggers a lookup, while "75" does not.
        /// </summary>
        private void txtPostCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                cmbPractitionerCity.ItemsSource = null;
                cmbPractitionerCity.SelectedIndex = -1;
                if (txtPractitionerPostCode.Text.Length > 2)
                {
                    var list = PodosatDataProvider.GetCitiesByPostcode(txtPractitionerPostCode.Text);
                    cmbPractitionerCity.ItemsSource = list;
                    cmbPractitionerCity.IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "PostCodeChangedPrac", showError: false);
            }
        }

        /// <summary>
        /// Picking a real city, one whose value is not "none", writes that city's postcode (its
        /// Tag) into the postcode box. The TextChanged handler is detached around the write so the
        /// box change does not clear and reload the list, which would drop the selection just made.
        /// </summary>
        private void cmbCity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPractitionerCity.SelectedItem != null && (cmbPractitionerCity.SelectedItem as P7DataCenter.CustomClasses.CustomItem).Value != "none")
            {
                if (txtPractitionerPostCode.Text != (cmbPractitionerCity.SelectedItem as P7DataCenter.CustomClasses.CustomItem).Tag)
                {
                    txtPractitionerPostCode.TextChanged -= txtPostCode_TextChanged;
                    txtPractitionerPostCode.Text = (cmbPractitionerCity.SelectedItem as P7DataCenter.CustomClasses.CustomItem).Tag;
                    txtPractitionerPostCode.TextChanged += txtPostCode_TextChanged;
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Only a Yes answer lets the window close. Any exception in the prompt is
                // swallowed, and closing then proceeds.
                if (askForClosing == true)
                {
                    if (LogManager.ShowMessageBox(PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "messages", "sure-to-close"), "Cadélio", true) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An empty box hides all account icons. Fewer than 6 characters shows the invalid icon. At
        /// 6 or more, each change queries the web service while the box is read-only and the
        /// progress indicator is visible. For example, "12345" is marked invalid, while "123456"
        /// triggers a lookup.
        /// </summary>
        private async void txtAccountNumber_Act_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtAccountNumber_Act.Text.Length == 0)
            {
                imgCompteClientInValide.Visibility = Visibility.Hidden;
                imgCompteClientNotFound.Visibility = Visibility.Hidden;
                imgCompteClientValide.Visibility = Visibility.Hidden;
                ClearForm();
                DisableButtons();
            }
            else if (txtAccountNumber_Act.Text.Length < 6)
            {
                ClearForm();
                imgCompteClientInValide.Visibility = Visibility.Visible;
                imgCompteClientNotFound.Visibility = Visibility.Hidden;
                imgCompteClientValide.Visibility = Visibility.Hidden;
                txtAccountNumber_Act.IsReadOnly = false;
                DisableButtons();
            }
            else
            {
                txtAccountNumber_Act.IsReadOnly = true;
                rbiActivation.Visibility = Visibility.Visible;
                abwebcli confirmedClient = null;
                try
                {
                    // A lookup exception is logged and leaves confirmedClient null, so it is shown
                    // as not found. The activation buttons are enabled only when a client comes
                    // back.
                    confirmedClient = await Tools.GenerateServiceReference().GetclientInformationsAsync(txtAccountNumber_Act.Text);
                }
                catch (Exception ex)
                {
                    LogManager.ParseError(ex, "GetclientInformations");
                }
                rbiActivation.Visibility = Visibility.Hidden;
                txtAccountNumber_Act.IsReadOnly = false;
                if (confirmedClient == null)
                {
                    imgCompteClientInValide.Visibility = Visibility.Hidden;
                    imgCompteClientNotFound.Visibility = Visibility.Visible;
                    imgCompteClientValide.Visibility = Visibility.Hidden;
                    ClearForm();
                    DisableButtons();
                }
                else
                {
                    imgCompteClientInValide.Visibility = Visibility.Hidden;
                    imgCompteClientNotFound.Visibility = Visibility.Hidden;
                    imgCompteClientValide.Visibility = Visibility.Visible;
                    FillForm(confirmedClient);
                    EnableButtons();
                }
            }
        }

        private void EnableButtons()
        {
            // Both activation buttons change together, so they are always enabled or disabled as a
            // pair.
            btnActivationRequest.IsEnabled = btnAlreadyHasKey.IsEnabled = true;
            btnAlreadyHasKey.Background = btnActivationRequest.Background = Tools.BorderActiveBrush;
        }

        private void DisableButtons()
        {
            btnActivationRequest.IsEnabled = btnAlreadyHasKey.IsEnabled = false;
            // The grey background signals the disabled state. EnableButtons restores the active
            // brush.
            btnAlreadyHasKey.Background = btnActivationRequest.Background = new SolidColorBrush(Color.FromRgb(183, 183, 183));
        }

        /// <summary>
        /// The two address parts are joined without a separator. Setting the postcode triggers the
        /// city reload, so the exact, case-sensitive city match below can succeed. The mobile
        /// number comes from the Telecopie field, and the country is chosen on the activation
        /// form's combo.
        /// </summary>
        private void FillPractitionerFormFromCli(abwebcli clientInfo)
        {
            Prac_Address.Text = clientInfo.N1erePartieAdresse3 + (!string.IsNullOrEmpty(clientInfo.N2emePartieAdresse3) ? clientInfo.N2emePartieAdresse3 : "");
            txtPractitionerPostCode.Text = clientInfo.CodePostal3;
            foreach (var city in cmbPractitionerCity.Items)
            {
                if ((city as P7DataCenter.CustomClasses.CustomItem).Display == clientInfo.Ville3)
                {
                    cmbPractitionerCity.SelectedItem = city;
                    cmbPractitionerCity.IsDropDownOpen = false;
                    break;
                }
            }
            Prac_PhoneNumber.Text = clientInfo.Telephone;
            Prac_Mobile.Text = clientInfo.Telecopie;
            Prac_MailAddress.Text = clientInfo.Email;
            foreach (var country in cmbCountry_Act.Items)
            {
                if ((country as P7DataCenter.CustomClasses.CaptionVM).Display == clientInfo.Pays3)
                {
                    cmbCountry_Act.SelectedItem = country;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the activation form from the server record with the same field mapping as the
        /// practitioner form. Country items are matched on their display text against Pays3.
        /// </summary>
        private void FillForm(abwebcli clientInfo)
        {
            txtClientcode_Act.Text = clientInfo.CodeClient;
            txtContact_Act.Text = clientInfo.NomClient;
            txtAddress_Act.Text = clientInfo.N1erePartieAdresse3 + (!string.IsNullOrEmpty(clientInfo.N2emePartieAdresse3) ? clientInfo.N2emePartieAdresse3 : "");
            txtCity_Act.Text = clientInfo.Ville3;
            txtPostCode_Act.Text = clientInfo.CodePostal3;
            txtPhone_Act.Text = clientInfo.Telephone;
            txtMobile_Act.Text = clientInfo.Telecopie;
            txtMail_Act.Text = clientInfo.Email;
            foreach (var country in cmbCountry_Act.Items)
            {
                if ((country as P7DataCenter.CustomClasses.CaptionVM).Display == clientInfo.Pays3)
                {
                    cmbCountry_Act.SelectedItem = country;
                    break;
                }
            }
        }

        /// <summary>
        /// Resets only the text boxes. The country and gender combos keep their selection.
        /// </summary>
        private void ClearForm()
        {
            txtClientcode_Act.Text = "";
            txtContact_Act.Text = "";
            txtPhone_Act.Text = "";
            txtMobile_Act.Text = "";
            txtAddress_Act.Text = "";
            txtAddress_Act.Text = "";
            txtCity_Act.Text = "";
            txtPostCode_Act.Text = "";
            txtMail_Act.Text = "";
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the left Ctrl and left Shift keys count. Holding both while clicking shows the
            // machine key stored in computerName.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
            {
                MessageBox.Show(this.computerName); 
            }
        }
    }
}
