/*
 * Waiting indicator control that starts its wait storyboard as soon as it is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Cadelio.Controls
{
    public partial class Waiter : UserControl
    {
        Storyboard sbWait;
        Storyboard sbStopWait;

        public Waiter()
        {
            InitializeComponent();
            // The storyboards are looked up in the resources once, at construction, so Loaded can
            // start one without searching again.
            sbWait = (Storyboard)TryFindResource("sbWait");
            sbStopWait = (Storyboard)TryFindResource("sbStopWait");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            sbWait.Begin();
        }
    }
}
