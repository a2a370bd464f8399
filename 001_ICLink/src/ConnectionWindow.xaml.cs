/*
 * Shows a window at the App-wide stored position and sends left-button presses and releases to
 * App's handlers. On OK or close, it shows PreviousWindow at that position and then closes itself.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace IC_Link
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml: tells that joining the hotspot failed and
    /// leads back to the complete window.
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        private App app_ = (App)App.Current;

        public CompleteWindow2 PreviousWindow { get; set; }

        public ConnectionWindow()
        {
            InitializeComponent();
            Left = app_.GlobalWindowLeft;
            Top = app_.GlobalWindowTop;
            MouseLeftButtonDown += new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Fresh delegates remove the handlers because delegate equality compares target and
            // method, so these match the ones added in the constructor.
            MouseLeftButtonDown -= new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp -= new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
            base.OnClosed(e);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            go_to_previous_window();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            go_to_previous_window();
        }

        /// <summary>
        /// Both buttons end here. With no PreviousWindow set, the window only closes and nothing
        /// else is shown.
        /// </summary>
        private void go_to_previous_window()
        {
            if (PreviousWindow != null)
            {
                // The stored position is read again at this point, so the previous window appears
                // wherever App holds it now.
                PreviousWindow.Top = app_.GlobalWindowTop;
                PreviousWindow.Left = app_.GlobalWindowLeft;
                PreviousWindow.Show();
            }
            Close();
        }
    }
}
