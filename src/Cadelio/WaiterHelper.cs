/*
 * Shows a borderless, topmost, semi-transparent window holding a Waiter control at a given
 * position and size, with its three step captions taken from the "waiter" family of
 * Tools.CaptionList. Call the constructor, then ShowWaiter, then HideWaiter.
 */
using PodosatControls;
using System.Windows;
using System.Windows.Media;

namespace Cadelio
{
    /// <summary>
    /// Shows the Waiter control over the main window, with the captions of its three steps.
    /// </summary>
    public class WaiterHelper
    {
        private readonly Window window;
        private readonly Controls.Waiter waiter = new Controls.Waiter();

        public WaiterHelper(double width, double height, double top, double left)
        {
            // WPF allows AllowsTransparency only with WindowStyle.None; alpha 200 of 255 lets the
            // window beneath show faintly through the white.
            window = new Window()
            {
                Width = width,
                Height = height,
                Top = top,
                Left = left,
                WindowStartupLocation = WindowStartupLocation.Manual,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                ShowInTaskbar = false,
                Topmost = true,
                Content = waiter,
            };
        }

        public void ShowWaiter(string firstCode, string secondCode, string thirdCode)
        {
            // A code without a caption is shown as the code itself.
            waiter.tbCalcul.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "waiter", firstCode);
            waiter.tbGeneration.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "waiter", secondCode);
            waiter.tbFinalisation.Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "waiter", thirdCode);
            window.Show();
        }

        public void HideWaiter()
        {
            // A closed WPF Window cannot be shown again, so each helper serves one ShowWaiter and
            // HideWaiter pair.
            window.Close();
        }
    }
}
