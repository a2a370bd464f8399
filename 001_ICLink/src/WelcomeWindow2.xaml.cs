/*
 * Shows the welcome screen, blinking the IC Link image once per second from a DispatcherTimer. It
 * records its own screen position as the app-wide window position that other windows read. OK
 * opens the application's SettingGuideWindow2 and closes this window, while Close only closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Threading;

namespace IC_Link
{
    /// <summary>
    /// Interaction logic for WelcomeWindow2.xaml
    /// </summary>
    public partial class WelcomeWindow2 : Window
    {
        private DispatcherTimer timer_;
        private App app_ = (App)App.Current;
        public WelcomeWindow2()
        {
            InitializeComponent();
            
            // The timer is bound to this window's dispatcher, so its ticks run on the UI thread
            // and can change controls directly.
            timer_ = new DispatcherTimer(DispatcherPriority.Normal,this.Dispatcher);
            timer_.Tick += new EventHandler(timer__Tick);
            timer_.IsEnabled = true;
            timer_.Interval = new TimeSpan(0, 0, 0, 1);
            MouseLeftButtonDown += new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Other windows later read the stored Top and Left so they open at the same place.
            app_.GlobalWindowTop = Top;
            app_.GlobalWindowLeft = Left;
        }
        
        public  override void EndInit()
        {
            base.EndInit();
            (new Thread(() =>
            {
                // Sleeps half a second on a background thread before starting the timer;
                // IsBackground keeps this thread from holding the process open.
                Thread.Sleep(500);
                timer_.Start();

            }) { IsBackground = true }).Start();
        }

        bool icLinkVisible_ = false;
        void timer__Tick(object sender, EventArgs e)
        {
            // Toggling on each tick gives one second visible and one second hidden.
            icLinkVisible_ = !icLinkVisible_;
            imageICLink_.Visibility = icLinkVisible_ ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

        }
        
     

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            SettingGuideWindow2 settingGuideWindow = app_.SettingGuideWindow;
            settingGuideWindow.Show();
            Close();

        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer ends the blinking once the window is closed.
            timer_.Stop();
            MouseLeftButtonDown -= new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp -= new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
            base.OnClosed(e);
        }
      
    }
}
