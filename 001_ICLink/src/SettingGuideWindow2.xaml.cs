/*
 * Runs a three-step guide slideshow that shows step images 1 to 3 with matching dot highlights and
 * step text. A DispatcherTimer advances the step every five seconds. index_ is the shared
 * position: set_image, the tick handler and the buttons all read or write it, so after a manual
 * jump the next automatic step follows from the chosen one. Every manual change stops and restarts
 * the timer so the new step stays on screen for a full interval. OK turns the window into an image
 * for InstallWindow2 and hides this one. Close returns to the previous window or ends the
 * application.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using IC_Link.Helper;

namespace IC_Link
{
    /// <summary>
    /// Interaction logic for SettingGuideWindow2.xaml
    /// </summary>
    public partial class SettingGuideWindow2 : Window
    {
        private DispatcherTimer timer_;
        private App app_ = (App)App.Current;
        public Window PreviousWindow
        {
            get { return previousWindow_; }
            set
            {
                // Re-setting DataContext makes bindings that read PreviousWindow update when a
                // different window is assigned.
                if (previousWindow_!=value)
                {
                    previousWindow_ = value;
                    DataContext = null;
                    DataContext = this;
                }
            }
        }
        private Window previousWindow_;
        public  SettingGuideWindow2()
        {
            this.InitializeComponent();
            timer_ = new DispatcherTimer();
            timer_.Interval = new TimeSpan(0, 0, 5);
            timer_.Tick += new EventHandler(timer__Tick);
            // Setting IsEnabled already starts the timer at construction; EndInit starts it again
            // after a one-second delay.
            timer_.IsEnabled = true;
            set_image(1);
            Left = app_.GlobalWindowLeft;
            Top = app_.GlobalWindowTop;
            MouseLeftButtonDown += new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
        }

        /// <summary>
        /// An index outside 1..3 leaves the picture unchanged but is still stored, so the next tick
        /// continues from it. For example, 0 is followed by step 1, and 5 by step 1.
        /// </summary>
        public void SetImage(int index)
        {
            if (index <= 3 && index >= 1)
            {
                set_image(index);
            }
            index_ = index;
            // Stopping before starting gives the chosen step a full five seconds before the tick
            // advances it.
            timer_.Stop();
            timer_.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            MouseLeftButtonDown -= new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp -= new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
            base.OnClosed(e);
        }

        public override void EndInit()
        {
            base.EndInit();
            (new Thread(() =>
            {
                // The start is issued from a background thread after a one-second sleep;
                // IsBackground keeps that thread from holding the process open.
                Thread.Sleep(1000);
                timer_.Start();

            }){ IsBackground = true }).Start();
        }

        int index_ = 1;
        void timer__Tick(object sender, EventArgs e)
        {
            // Wraps from 3 back to 1 so the steps run 1, 2, 3, 1, and so on; any value of 3 or
            // more restarts at 1.
            if (index_ >= 3)
            {
                index_ = 1;
            }
            else
            {
                index_++;
            }
            set_image(index_);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void buttonShowImage3__Click(object sender, RoutedEventArgs e)
        {
            set_image(3);
            timer_.Stop();
            timer_.Start();
        }

        private void buttonShowImage1__Click(object sender, RoutedEventArgs e)
        {
            set_image(1);
            timer_.Stop();
            timer_.Start();
        }

        private void buttonShowImage2__Click(object sender, RoutedEventArgs e)
        {
            set_image(2);
            timer_.Stop();
            timer_.Start();
        }

        /// <summary>
        /// The next button advances with the same wrap as the timer tick, for example from step 3
        /// to step 1.
        /// </summary>
        private void buttonShowImage__Click(object sender, RoutedEventArgs e)
        {
            if (index_ >= 3)
            {
                index_ = 1;
            }
            else
            {
                index_++;
            }
            set_image(index_);
            timer_.Stop();
            timer_.Start();
        }
      

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Stopping first keeps the step from changing while the bitmap is built and while the
            // window stays hidden.
            timer_.Stop();
            InstallWindow2 uiWindow = new InstallWindow2();
            // The BitmapSource built from this window at its Width and Height becomes the image
            // source of the new window's imageWindowBrush.
            BitmapSource bitmapSource 
                = ImageHelper.CreateBitmapSourceFromVisual(Width, Height, this, true);
            uiWindow.imageWindowBrush.ImageSource = bitmapSource;
            uiWindow.Show();
            // Hide, unlike Close, keeps this instance alive so it can be shown again.
            Hide();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // With no previous window there is nothing to return to, so closing ends the whole
            // application.
            if (previousWindow_ != null)
            {
                previousWindow_.Show();
                Hide();
            }
            else
            {
                Application.Current.Shutdown();
            }

        }

        private void buttonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void set_image(int index)
        {
            lock (this)
            {
                // Resource keys are built from the index; for example, index 2 reads
                // "BitmapImage2" and "BitmapImageDown2".
                string imageKey = string.Format("BitmapImage{0}", index);
                ImageContent_.ImageSource = Resources[imageKey] as ImageSource;
                // Storing the index here keeps the automatic sequence in step with button jumps;
                // after step 2 is shown, the next tick shows step 3.
                index_ = index;
                string downImageKey = string.Format("BitmapImageDown{0}", index_);
                // All three dots are reset to their normal images first, so only the current
                // step's dot shows its down image.
                ImageBrush1_.ImageSource = Resources["BitmapImageDot1"] as ImageSource;
                ImageBrush2_.ImageSource = Resources["BitmapImageDot2"] as ImageSource;
                ImageBrush3_.ImageSource = Resources["BitmapImageDot3"] as ImageSource;
                // An index outside 1 to 3 leaves every dot in its normal image and the step text
                // unchanged.
                switch (index_)
                {
                    case 1:
                        ImageBrush1_.ImageSource = Resources[downImageKey] as ImageSource;
                        textBlock_Step.Text = IC_Link.Properties.Resources.S_1_3_2;
                        break;
                    case 2:
                        ImageBrush2_.ImageSource = Resources[downImageKey] as ImageSource;
                        textBlock_Step.Text = IC_Link.Properties.Resources.S_1_3_3;
                        break;
                    case 3:
                        ImageBrush3_.ImageSource = Resources[downImageKey] as ImageSource;
                        textBlock_Step.Text = IC_Link.Properties.Resources.S_1_3_4;
                        break;
                    default:
                        break;
                }
            }
            
        }
    }
}
