// Stand-ins for the pages of Cadélio's other modules (home, agenda, patients, consultations, statistics,
// workshop, settings, synchronisation, print models, licence keys), which are not part of this repository:
// plain pages that show which page they stand for, with the members that the shell calls.
using P7DataCenter;
using PodosatControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Modules
{
    /// <summary>
    /// A plain page that shows the name of the page it stands for.
    /// </summary>
    public class ModulePage : UserControl
    {
        protected readonly StackPanel Panel = new StackPanel() { Margin = new Thickness(20) };

        public ModulePage()
        {
            Panel.Children.Add(new TextBlock() { Text = GetType().Name, FontSize = 20 });
            Content = Panel;
        }

        /// <summary>
        /// Adds a button to the page.
        /// </summary>
        protected void AddButton(string text, Action click)
        {
            var button = new Button() { Content = text, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
            button.Click += (s, e) => click();
            Panel.Children.Add(button);
        }
    }
}

namespace PodosatHome
{
    public class ucHome : Modules.ModulePage
    {
        public ucHome()
        {
            AddButton("Agenda", () => AgendaClicked?.Invoke(this));
        }

        public event Action<object> AgendaClicked;
    }
}

namespace PodosatAgenda
{
    public class ucAgenda : Modules.ModulePage
    {
        public ucAgenda()
        {
            AddButton("Home", () => HomeClicked?.Invoke(this));
        }

        public event Action<object> HomeClicked;
    }
}

namespace PodosatPatients
{
    /// <summary>
    /// Stands for the patients' module, which starts a consultation from a scanned barcode through the navigation.
    /// </summary>
    public class PatientsMain : Modules.ModulePage
    {
        public PatientsMain(PodosatHorizontalMenu menu)
        {
            AddButton("Barcode consultation", () => Tools.NavigationPage.LoadConsultationsFromExternalPage(new Modules.ModulePage()));
        }
    }
}

namespace PodosatConsultations
{
    public class ConsultationTray : Modules.ModulePage
    {
        public ConsultationTray(Tools.Location location)
        {
            Panel.Children.Add(new TextBlock() { Text = location.ToString() });
        }

        public void AddUserControlFromExternalPage(UserControl uc)
        {
            Panel.Children.Add(uc);
        }
    }
}

namespace PodosatStatistics
{
    public class StatisticsMain : Modules.ModulePage { }
}

namespace PodosatAtelier.Cart
{
    public class Cart : Modules.ModulePage { }
}

namespace PodosatSettings
{
    public class AboutPage : Modules.ModulePage { }
    public class BackupRestorePage : Modules.ModulePage { }
    public class MyAccount : Modules.ModulePage { }
    public class ExportImport : Modules.ModulePage { }
    public class ImportMultiSite : Modules.ModulePage { }
    public class ClikodocConfiguration : Modules.ModulePage { }
}

namespace PodosatSettings.Personnalisation
{
    public class Personnalisation : Modules.ModulePage { }
}

namespace PodosatSettings.Prescriptor
{
    public class PrescriptorMainPage : Modules.ModulePage { }
}

namespace PodosatSettings.Practitioner
{
    public class PractitionerMainPage : Modules.ModulePage { }
}

namespace PodosatSynch
{
    public class Synchroniser : Modules.ModulePage { }

    public class FreeStepSynchroniser : Modules.ModulePage
    {
        public FreeStepSynchroniser(Practitioner practitioner)
        {
            Panel.Children.Add(new TextBlock() { Text = practitioner.Prac_FullName });
        }
    }
}

namespace PodosatControls.SecondaryControls.ProfilConfiguration
{
    public class ProfilEditor : Modules.ModulePage { }
}

namespace PodosatControls.SecondaryControls.Mail
{
    public class MailAccountController : Modules.ModulePage { }
}

namespace CadelioReportModul
{
    public class ModelList : Modules.ModulePage { }
}

namespace PodosatLicenseManager
{
    public class InstalLicense : Modules.ModulePage { }
}
