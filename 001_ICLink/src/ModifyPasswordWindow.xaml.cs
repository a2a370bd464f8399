/*
 * Validates a new password typed twice. On success it hands the password to the calling
 * CompleteWindow2 and shows that window before closing. An empty or too-short entry blinks the
 * length hint through a one-second DispatcherTimer. A mismatch shows an error text and clears both
 * boxes, and both kinds of feedback can fire on one click. OutputPWD returns the confirmed text
 * only after a successful OK, so a caller reading it after Cancel or Close gets an empty string.
 * Windows opened from here are placed at the app-wide position held by App.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace IC_Link
{
    /// <summary>
    /// Interaction logic for ModifyPasswordWindow.xaml
    /// </summary>
    public partial class ModifyPasswordWindow : Window
    {
        private App app_ = (App)App.Current;
        /// <summary>
        /// Changing the value clears and re-sets DataContext so bindings on this window re-read
        /// every property; assigning an equal string does nothing.
        /// </summary>
        public string CurrentPWD
        {
            get { return currentPWD_; }
            set
            {
                if (currentPWD_ != value)
                {
                    currentPWD_ = value;
                    DataContext = null;
                    DataContext = this;
                }
            }
        }
        public string OutputPWD
        {
            get
            {
                // isChangeSuccess_ becomes true only in buttonOk_Click, after both the length and
                // match checks pass.
                if (isChangeSuccess_)
                {
                    return textBox_CheckNewPWD.Text;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        private string currentPWD_ = string.Empty;
        private bool isChangeSuccess_ = false;
        private DispatcherTimer timer_;
        private int index_ = 0;
        public ModifyPasswordWindow()
        {
            InitializeComponent();
            Left = app_.GlobalWindowLeft;
            Top = app_.GlobalWindowTop;
            MouseLeftButtonDown += new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
            // Setting IsEnabled starts the timer and the Stop below halts it again, so it stays
            // idle until buttonOk_Click starts it after a length error.
            timer_ = new DispatcherTimer();
            timer_.IsEnabled = true;
            timer_.Tick += new EventHandler(timer__Tick);
            timer_.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            timer_.Stop();
        }

        private void timer__Tick(object sender, EventArgs e)
        {
            DispatcherTimer t = sender as DispatcherTimer;
            if (t == null)
            {
                return;
            }
            // Ticks 1 to 6 alternate hidden (odd) and visible (even), giving three blinks over
            // about six seconds that end with the hint visible; tick 7 resets the counter and
            // stops the timer.
            index_++;
            if (index_ < 7)
            {
                if (index_ % 2 == 1)
                {
                    textBlock_MaxLength.Visibility = Visibility.Hidden;
                }
                else
                {
                    textBlock_MaxLength.Visibility = Visibility.Visible;
                }

            }
            else
            {
                index_ = 0;
                timer_.Stop();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Delegate removal matches on target and method, so these fresh delegate instances
            // detach the handlers added in the constructor.
            MouseLeftButtonDown -= new MouseButtonEventHandler(app_.OnMouseLeftButtonDown);
            MouseLeftButtonUp -= new MouseButtonEventHandler(app_.OnMouseLeftButtonUp);
            base.OnClosed(e);
        }

        public CompleteWindow2 PreviousWindow
        {
            get { return previousWindow_; }
            set
            {
                previousWindow_ = value;
            }
        }

        private CompleteWindow2 previousWindow_;
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            bool isMaxLengthError = false;
            bool isInconformityError = false;
            // A box counts as too short when it is empty or under 8 characters; for example
            // "abc1234" (7) fails and "abc12345" (8) passes.
            if (string.IsNullOrEmpty(textBox_CheckNewPWD.Text) || string.IsNullOrEmpty(textBox_NewPWD.Text))
            {
                isMaxLengthError = true;
            }
            if (textBox_NewPWD.Text.Length < 8 || textBox_CheckNewPWD.Text.Length < 8)
            {
                isMaxLengthError = true;
            }
            if (textBox_NewPWD.Text != textBox_CheckNewPWD.Text)
            {
                isInconformityError = true;
            }
            if (isMaxLengthError)
            {
                // Resetting the counter makes a new blink sequence start from the beginning even
                // if an earlier one is still running.
                index_ = 0;
                timer_.Start();
            }
            if (isInconformityError)
            {
                textBlock_ErrorMsg.Visibility = Visibility.Visible;
                // Clearing happens only on a mismatch, so a matching but too-short pair stays in
                // the boxes.
                reset();
            }
            if (isInconformityError || isMaxLengthError)
            {
                return;
            }
            isChangeSuccess_ = true;
            var previousWindow = PreviousWindow;
            if (previousWindow != null)
            {
                // Copies the confirmed password into the previous window's first password box
                // before showing it again.
                previousWindow.passWordBoxFirst_.Text = textBox_CheckNewPWD.Text;
                previousWindow.Top = app_.GlobalWindowTop;
                previousWindow.Left = app_.GlobalWindowLeft;
                previousWindow.Show();
            }
            Close();
        }

        private void reset()
        {
            textBox_NewPWD.Text = string.Empty;
            textBox_CheckNewPWD.Text = string.Empty;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            go_to_previous_window();
            Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            go_to_previous_window();
            Close();
        }

        /// <summary>
        /// Shared by Cancel and Close: it reshows the previous window at the app-wide position
        /// without passing a password; if none was set, this window simply closes.
        /// </summary>
        private void go_to_previous_window()
        {
            var previousWindow = PreviousWindow;
            if (previousWindow != null)
            {
                previousWindow.Top = app_.GlobalWindowTop;
                previousWindow.Left = app_.GlobalWindowLeft;
                previousWindow.Show();
            }
        }
    }
}
