using P7DataCenter;
using System.Configuration;
using System.Windows;

namespace Cadelio
{
    /// <summary>
    /// The start of Cadélio: opens the login window on the base that the settings name.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A window adds itself to Windows when constructed and leaves it when closed, so an empty
        /// list means MainWindow closed during construction; the app then shuts down instead of
        /// showing it.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set before any window is built so every data call, the login included, uses this
            // base; a missing "Cadelio" entry throws here.
            PodosatDataProvider.ConnectionString = ConfigurationManager.ConnectionStrings["Cadelio"].ConnectionString;
            var window = new MainWindow();
            if (Windows.Count > 0)
            {
                window.Show();
            }
            else
            {
                Shutdown();
            }
        }
    }
}
