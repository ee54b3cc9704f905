/*
 * Builds the settings screen: a menu of buttons and one content grid that shows a single settings
 * page at a time. The constructor sets the menu buttons' visibility in two passes, first by who
 * the current practitioner is and then by which licensed options are available, so the option
 * checks can hide a button the first pass showed. Each menu handler replaces the grid's content
 * with a newly created page, and the Loaded handler puts the account page in place as the starting
 * view.
 */
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PodosatControls;
using PodosatControls.SecondaryControls.Statistics;
using PodosatSettings;
using PodosatSettings.Personnalisation;
using PodosatSynch;
using PodosatControls.SecondaryControls.ProfilConfiguration;
using PodosatLicenseManager;
using PodosatControls.SecondaryControls.Mail;
using PodosatSettings.Prescriptor;
using PodosatSettings.Practitioner;
using CadelioReportModul;

namespace Cadelio.Controls
{
    public partial class Settings : UserControl
    {

        /// <summary>
        /// A branch leaves any button it does not touch at its XAML visibility. btnProfils and
        /// btnPersonnalisation are only ever collapsed here, and btnBackup, btnImportPatients and
        /// btnExportPatients are set only by the option checks below.
        /// </summary>
        public Settings()
        {
            InitializeComponent();

            // A practitioner whose mail address equals this exact string gets every restricted
            // button, including both synchronisation buttons and licence key installation, which
            // no other branch makes visible.
            if (Tools.CurrentPrat.Prac_MailAddress=="it-support@vendor.example")
            {

                btnSynchro.Visibility = System.Windows.Visibility.Visible;                
                btnSynchroFreeStep.Visibility = System.Windows.Visibility.Visible;
                btnPractitioners.Visibility = System.Windows.Visibility.Visible;
                btnImpressionList.Visibility = System.Windows.Visibility.Visible;
                btnPrescriber.Visibility = System.Windows.Visibility.Visible;
                btnMailConfiguration.Visibility = System.Windows.Visibility.Visible;
                btnInstallKeys.Visibility = System.Windows.Visibility.Visible;
            }
            else if(Tools.CurrentPrat.Prac_ProfilID==Tools.AdminProfilID)
            {

                // Administrator profile: the management buttons are shown, while synchronisation
                // and key installation stay hidden.
                btnPractitioners.Visibility = System.Windows.Visibility.Visible;
                btnImpressionList.Visibility = System.Windows.Visibility.Visible;
                btnPrescriber.Visibility = System.Windows.Visibility.Visible;
                btnMailConfiguration.Visibility = System.Windows.Visibility.Visible;
                btnInstallKeys.Visibility = System.Windows.Visibility.Collapsed;
                
                btnSynchro.Visibility = System.Windows.Visibility.Collapsed;
                btnSynchroFreeStep.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Any other profile loses all management, synchronisation and personalisation
                // buttons. Only buttons the XAML shows and no branch collapses, such as about and
                // account, remain.
                btnProfils.Visibility = System.Windows.Visibility.Collapsed;
                btnPractitioners.Visibility = System.Windows.Visibility.Collapsed;
                btnImpressionList.Visibility = System.Windows.Visibility.Collapsed;
                btnPrescriber.Visibility = System.Windows.Visibility.Collapsed;
                btnMailConfiguration.Visibility = System.Windows.Visibility.Collapsed;

                btnSynchro.Visibility = System.Windows.Visibility.Collapsed;
                btnSynchroFreeStep.Visibility = System.Windows.Visibility.Collapsed;

                btnPersonnalisation.Visibility = System.Windows.Visibility.Collapsed;
                btnInstallKeys.Visibility = System.Windows.Visibility.Collapsed;
            }
            
            #region check option

            // The option checks run after the profile branches and only collapse, apart from the
            // online agenda button, so an unavailable option hides its button for every profile,
            // the first branch included.
            if (!Tools.OptionAvailable(31))
            {
                btnPractitioners.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Tools.OptionAvailable(32))
            {
                btnProfils.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Tools.OptionAvailable(8))
            {
                btnPrescriber.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Tools.OptionAvailable(29))
            {
                btnImpressionList.Visibility = System.Windows.Visibility.Collapsed;
            }

             if (!Tools.OptionAvailable(33))
            {
                btnPersonnalisation.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Tools.OptionAvailable(34))
            {
                btnBackup.Visibility = System.Windows.Visibility.Collapsed;
            }
            
            if (!Tools.OptionAvailable(35))
            {
                btnMailConfiguration.Visibility = System.Windows.Visibility.Collapsed;
            }

            // One option governs both patient import and export, so they appear or disappear
            // together.
            if (!Tools.OptionAvailable(36))
            {
                btnImportPatients.Visibility = System.Windows.Visibility.Collapsed;
                btnExportPatients.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!Tools.OptionAvailable(22))
            {
                btnSynchroFreeStep.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The online agenda button is set in both directions here and nowhere else, so it
            // ignores the profile: it shows when either of the two options is available.
            if (Tools.OptionAvailable(40) || Tools.OptionAvailable(42))
            {
                btnOnlineAgenda.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnOnlineAgenda.Visibility = System.Windows.Visibility.Collapsed;
            }

            #endregion
        }

        

        #region Menu events

        /// <summary>
        /// Every menu handler clears the grid and then adds a new instance of its page, so only one
        /// page is shown at a time and returning to a section builds its page anew rather than
        /// reusing the earlier one.
        /// </summary>
        private void btnAbout_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new AboutPage());
        }

        private void btnBackup_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new BackupRestorePage());
        }
        
        private void btnSynchro_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new Synchroniser());
        }

        private void btnPersonnalisation_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new Personnalisation());
        }
        
        private void btnAccount_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new MyAccount());
        }

        private void btnPrescriber_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new PrescriptorMainPage());
        }

       

        #endregion

        /// <summary>
        /// Adds the account page without clearing first, making it the initial content before any
        /// menu button is clicked; btnAccount_Click shows the same page later.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            grdContainer.Children.Add(new MyAccount());
        }

        private void btnSynchroFreeStep_Click(object sender)
        {
            grdContainer.Children.Clear();
            // Unlike the other pages, this one is given the current practitioner from Tools.
            grdContainer.Children.Add(new FreeStepSynchroniser(Tools.CurrentPrat));
        }

        private void btnPractitioners_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new PractitionerMainPage());

        }

        private void btnImpression_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new CadelioReportModul.ModelList());
        }

        private void btnMailConfiguration_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new MailAccountController());
        }

        private void btnProfils_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new ProfilEditor());
        }

        private void btnExportPatients_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new ExportImport());
        }

        private void btnImportPatients_Click(object sender)
        {
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new ImportMultiSite());
        }


        private void btnInstallKeys_Click(object sender)
        {
            grdContainer.Children.Clear();
            // Reachable only through btnInstallKeys, which the constructor makes visible only in
            // the mail address branch.
            grdContainer.Children.Add(new InstalLicense());
        }

        private void btnOnlineAgenda_Click(object sender)
        {
            grdContainer.Children.Clear();
            // Both agenda options lead to this same configuration page; the constructor does not
            // tell them apart.
            grdContainer.Children.Add(new ClikodocConfiguration());
        }
    }
}
