using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PodosatControls
{
    /// <summary>
    /// The main menu: a button for each part of the program that the profile may open, and one for the update when there is one.
    /// </summary>
    public class PodosatHorizontalMenu : UserControl
    {
        private readonly StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
        private readonly Button btnUpdate;

        public PodosatHorizontalMenu()
        {
            foreach (string menu in new[] { "home", "patients", "consultation", "print", "statistics", "settings", "workshop" })
            {
                var button = NewButton(menu);
                button.Click += (s, e) =>
                {
                    ActiveMenu = menu;
                    Highlight();
                    Click?.Invoke(this);
                };
            }
            btnUpdate = NewButton("update");
            btnUpdate.Visibility = Visibility.Collapsed;
            btnUpdate.Background = Tools.BorderActiveBrush;
            btnUpdate.Click += (s, e) => Tools.LoginWindow.ShowUpdateWindow();
            Content = panel;
            Loaded += (s, e) =>
            {
                foreach (Button button in panel.Children)
                {
                    button.Content = MultiLanguageHelper.GetCaption(Tools.CaptionList, "menu", (string)button.Tag);
                    if (button != btnUpdate)
                    {
                        button.Visibility = Tools.ScreenRights.Contains((string)button.Tag) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                Highlight();
            };
        }

        /// <summary>
        /// Occurs when a part of the program is chosen.
        /// </summary>
        public event Action<object> Click;

        /// <summary>
        /// The part of the program that is open.
        /// </summary>
        public string ActiveMenu { get; private set; } = "home";

        public Visibility UpdateButtonVisibility
        {
            get { return btnUpdate.Visibility; }
            set { btnUpdate.Visibility = value; }
        }

        /// <summary>
        /// Marks the consultation as open, for a consultation that another page started.
        /// </summary>
        public void ActivateConsultation()
        {
            ActiveMenu = "consultation";
            Highlight();
        }

        /// <summary>
        /// Marks no part as open, for a page that the menu does not lead to.
        /// </summary>
        public void ResetMenu()
        {
            ActiveMenu = "";
            Highlight();
        }

        /// <summary>
        /// Adds a menu button for a part of the program; its caption is set when the menu is loaded.
        /// </summary>
        private Button NewButton(string menu)
        {
            var button = new Button() { Tag = menu, Margin = new Thickness(2), Padding = new Thickness(10, 4, 10, 4) };
            panel.Children.Add(button);
            return button;
        }

        private void Highlight()
        {
            foreach (Button button in panel.Children)
            {
                button.FontWeight = (string)button.Tag == ActiveMenu ? FontWeights.Bold : FontWeights.Normal;
            }
        }
    }

    /// <summary>
    /// A number typed, or stepped with the arrow keys and the wheel.
    /// </summary>
    public class PodosatNumericUpDown : TextBox
    {
        public double Value
        {
            get { return double.TryParse(Text, out double value) ? value : 0; }
            set { Text = value.ToString(); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value += e.Key == Key.Up ? 1 : -1;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Value += Math.Sign(e.Delta);
            e.Handled = true;
        }
    }

    /// <summary>
    /// A line of a list, that raises Clicked.
    /// </summary>
    public class ListItem : ContentControl
    {
        public ListItem(string text)
        {
            Content = text;
            Cursor = Cursors.Hand;
            Margin = new Thickness(4);
        }

        public event RoutedEventHandler Clicked;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Clicked?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The page of a part that is not ready yet.
    /// </summary>
    public class UnderConstruction : ContentControl
    {
        public UnderConstruction()
        {
            Content = new TextBlock()
            {
                Text = MultiLanguageHelper.GetCaption(Tools.CaptionList, "display", "under-construction"),
                FontSize = 24,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }
    }
}

namespace PodosatControls.SecondaryControls.Statistics
{
    /// <summary>
    /// A button of a side menu, that shows the menu caption of its name.
    /// </summary>
    public class StatisticsMenuButton : ContentControl
    {
        public StatisticsMenuButton()
        {
            Cursor = Cursors.Hand;
            Margin = new Thickness(10, 6, 10, 6);
            Loaded += (s, e) => Content = MultiLanguageHelper.GetCaption(Tools.CaptionList, "menu", Name);
        }

        public event Action<object> Click;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Click?.Invoke(this);
        }
    }
}
