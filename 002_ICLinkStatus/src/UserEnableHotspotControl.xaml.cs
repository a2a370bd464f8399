/*
 * A WPF control for one step of enabling a hotspot. It shows the SSID taken from ssid.txt in the
 * app's ADB folder, takes SSID and connection changes from App callbacks, and cycles a picture
 * through the BitmapImage1 to BitmapImage3 resources once a second. On OK it opens
 * UserEnableHotspotProcessWindow over a snapshot of itself and hides its parent window. Bindings
 * are refreshed by setting DataContext to null and then back to the control itself. ParentWindow
 * must be assigned before OK is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IC_Link.Helper;
using System.Threading;
using System.IO;
using IC_Link_Status.Properties;
using System.Text.RegularExpressions;
namespace IC_Link_Status
{
    /// <summary>
    /// Interaction logic for UserEnableHotspotControl.xaml
    /// </summary>
    public partial class UserEnableHotspotControl : UserControl
    {
        /// <summary>
        /// These are the same colours Boolean2BrushConverter uses; here they paint the runs of the
        /// step text.
        /// </summary>
        private static Brush whiteBrush = new SolidColorBrush(Color.FromArgb(255, 45, 45, 45));
        private static Brush redBrush = new SolidColorBrush(Color.FromArgb(255, 239, 115, 63));
        /// <summary>
        /// The setter rebuilds textBlock_Step from resource S_2_2_1 and colours each occurrence of
        /// S_2_2_1_KEYWORD. When the count is above zero the keyword is drawn with redBrush; at
        /// zero or below every run uses whiteBrush. For example, the text "Please replug USB now"
        /// with the keyword "replug USB" gives the runs "Please " (white), "replug USB" (red) and "
        /// now" (white).
        /// </summary>
        public int FailedCount
        {
            get
            {
                return failedCount_;
            }
            set
            {
                failedCount_ = value;
                if (failedCount_ > 0)
                {
                    HighLightReplugUSB = true;
                    textBlock_Step.Inlines.Clear();
                    // The keyword is used as a regular-expression pattern, and each match is put
                    // back as the literal keyword text.
                    var myRuns = System.Text.RegularExpressions.Regex.Split(Properties.Resources.S_2_2_1, Properties.Resources.S_2_2_1_KEYWORD);
                    for (int i = 0; i < myRuns.Length; ++i)
                    {
                        var e = myRuns[i];
                        var t = new Run(e) { Foreground = UserEnableHotspotControl.whiteBrush };
                        textBlock_Step.Inlines.Add(t);
                        // Each gap between two pieces marks one match, so the keyword goes after
                        // every piece except the last.
                        if (i < myRuns.Length - 1)
                        {
                            t = new Run(Properties.Resources.S_2_2_1_KEYWORD) { Foreground = UserEnableHotspotControl.redBrush };
                            textBlock_Step.Inlines.Add(t);
                        }
                    }
                }
                else
                {
                    HighLightReplugUSB = false;
                    textBlock_Step.Inlines.Clear();
                    var myRuns = System.Text.RegularExpressions.Regex.Split(Properties.Resources.S_2_2_1, Properties.Resources.S_2_2_1_KEYWORD);
                    for (int i = 0; i < myRuns.Length; ++i)
                    {
                        var e = myRuns[i];
                        var t = new Run(e) { Foreground = UserEnableHotspotControl.whiteBrush };
                        textBlock_Step.Inlines.Add(t);
                        if (i < myRuns.Length - 1)
                        {
                            t = new Run(Properties.Resources.S_2_2_1_KEYWORD) { Foreground = UserEnableHotspotControl.whiteBrush };
                            textBlock_Step.Inlines.Add(t);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Cycles 1, 2, 3, 1; the first tick shows BitmapImage2 because the index is increased
        /// before it is used.
        /// </summary>
        private int index_ = 1;

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the calling thread waits until the setter has run.
        /// </summary>
        private void SSIDCallback(string value)
        {
            // The app's polling thread raises this; the bindings are renewed on the UI thread.
            this.Dispatcher.Invoke(new Action(() => { this.SSID = value; }));
        }
        public Window ParentWindow
        {
            get
            {
                return parentWindow_;
            }
            set
            {
                parentWindow_ = value;
            }
        }
        /// <summary>
        /// Starts true; only a real change triggers the DataContext refresh in onPropertyChanged.
        /// </summary>
        public bool DetectNoUSBConnect
        {
            get
            {
                return detectNoUSBConnect_;
            }
            set
            {
                if (this.detectNoUSBConnect_ != value)
                {
                    this.detectNoUSBConnect_ = value;
                    this.onPropertyChanged("DetectNoUSBConnect");
                }
            }
        }
        public bool IsConnected
        {
            get
            {
                return isConnected_;
            }
            set
            {
                if (this.isConnected_ != value)
                {
                    this.isConnected_ = value;
                    this.onPropertyChanged("IsConnected", value);
                }
            }
        }

        /// <summary>
        /// Moves the app's connected-status report onto this control's dispatcher the same way
        /// SSIDCallback does, passing the value as the delegate argument.
        /// </summary>
        private void connectedStatusCallback(bool _value)
        {
            Action<bool> action = new Action<bool>(x =>
            {
                this.IsConnected = x;
            });
            this.Dispatcher.Invoke(action, _value);
        }

        private bool detectNoUSBConnect_ = true;
        private bool isConnected_;
        private bool highLightReplugUSB_ = false;
        private Window parentWindow_ { set; get; }
        private int failedCount_ { set; get; }

        /// <summary>
        /// Unlike the other setters, this one refreshes DataContext even when the value has not
        /// changed.
        /// </summary>
        public bool HighLightReplugUSB
        {
            get
            {
                return highLightReplugUSB_;
            }
            set
            {
                this.highLightReplugUSB_ = value;
                // Clearing DataContext and setting it again makes bindings that use it as their
                // source read every property again.
                this.DataContext = null;
                this.DataContext = this;
            }
        }
        public string SSID
        {
            set
            {
                if (this.ssid_ != value)
                {
                    this.ssid_ = value;
                    this.onPropertyChanged("SSID");
                }
            }
            get
            {
                return this.ssid_;
            }
        }
        private string ssid_ = string.Empty;

        private void onPropertyChanged(string _propertyName, object _value)
        {
        }
        DispatcherTimer timer_ = null;
        /// <summary>
        /// Evaluated before the constructor body, so get_ssid can use ADBPath; the explicit cast
        /// throws if Application.Current is not an App.
        /// </summary>
        App app_ = (IC_Link_Status.App)App.Current;
        public UserEnableHotspotControl()
        {
            InitializeComponent();
            // The file value is only the starting point; later SSIDCallback calls replace it.
            this.SSID = this.get_ssid();
            app_.ConnectedStatusChangedCallback += this.connectedStatusCallback;
            app_.SSIDChangedCallback += this.SSIDCallback;

            timer_ = new DispatcherTimer();
            timer_.Tick += new EventHandler(timer__Tick);
            timer_.IsEnabled = true;
            // This gives a one-second tick on the UI thread.
            timer_.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Unloaded comes when the window that holds this control closes: the app stops
            // calling into it and the picture stops cycling.
            this.Unloaded += (sender, e) =>
            {
                timer_.Stop();
                app_.ConnectedStatusChangedCallback -= this.connectedStatusCallback;
                app_.SSIDChangedCallback -= this.SSIDCallback;
            };
        }

        /// <summary>
        /// Stopping and restarting around the swap makes the next second count from after the
        /// picture change. Any exception from the resource lookup or the assignment is swallowed,
        /// so cycling goes on.
        /// </summary>
        private void timer__Tick(object sender, EventArgs e)
        {
            timer_.Stop();
            if (index_ == 3)
            {
                index_ = 1;
            }
            else
            {
                index_++;
            }
            try
            {
                // For example, index 3 looks up the resource "BitmapImage3"; a missing key yields
                // a null ImageSource through the as cast.
                string name = string.Format("BitmapImage{0}", index_);
                ImageContent_.ImageSource = this.Resources[name] as System.Windows.Media.ImageSource;
            }
            catch
            {

            }
            timer_.Start();
        }

        /// <summary>
        /// Raises the Click routed event on buttonOk two seconds later on the UI thread, as if the
        /// user had clicked it. A background thread does the waiting so the UI stays responsive,
        /// and it does not keep the process alive.
        /// </summary>
        public void start_checking()
        {
            Action action = () =>
            {
                System.Windows.RoutedEventArgs x = new RoutedEventArgs();
                x.RoutedEvent = System.Windows.Controls.Primitives.ButtonBase.ClickEvent;
                x.Source = this;
                this.buttonOk.RaiseEvent(x);
            };
            new Thread(() =>
            {
                Thread.Sleep(2000);
                this.Dispatcher.Invoke(action, null);
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Only these two names trigger a refresh; any other name is ignored.
        /// </summary>
        private void onPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "DetectNoUSBConnect":
                case "SSID":
                    this.DataContext = null;
                    this.DataContext = this;
                    break;
            }
        }
        /// <summary>
        /// Passes the process window a bitmap of this control at the parent window's size as its
        /// background, the app's current SSID and FailedCount, and references back to this control
        /// and its window. ParentWindow is used without a null check here.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            var process_window = new UserEnableHotspotProcessWindow();
            var sourcePrev = ImageHelper.CreateBitmapSourceFromVisual(ParentWindow.Width, ParentWindow.Height, this, true);
            process_window.imageWindowBrush.ImageSource = sourcePrev;
            process_window.Show();
            process_window.SSID = app_.SSID;
            process_window.FailedCount = FailedCount;
            process_window.PreviousWindow = this.ParentWindow;
            process_window.PreviousControl = this;
            // The parent is hidden rather than closed, and stays referenced through PreviousWindow
            // and PreviousControl.
            this.ParentWindow.Hide();
        }
        /// <summary>
        /// Returns the trimmed first non-empty line of ssid.txt, or an empty string if the file is
        /// missing or unreadable. For example, the content "\n  MyNet \n" skips the empty first
        /// line and returns "MyNet". A line of only spaces passes the empty check and trims to "".
        /// Peek also ends the loop at end of file (-1) or on a '\0' character (0).
        /// </summary>
        private string get_ssid()
        {
            string ssid = string.Empty;
            string path = System.IO.Path.Combine(app_.ADBPath, "ssid.txt");
            FileStream fileStream = null;
            StreamReader streamReader = null;
            try
            {
                fileStream = File.OpenRead(path);
                streamReader = new StreamReader(fileStream);
                while (streamReader.Peek() > 0)
                {
                    string tmp = streamReader.ReadLine();
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        ssid = tmp.Trim();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                ssid = string.Empty;
            }
            finally
            {
                // Closing the reader also closes fileStream; the second block covers a failure
                // after the file opened but before the reader existed.
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                    streamReader = null;
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
            return ssid;
        }

        /// <summary>
        /// Does nothing when no parent window has been assigned.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.parentWindow_ != null)
                this.parentWindow_.Close();
        }
    }
}
