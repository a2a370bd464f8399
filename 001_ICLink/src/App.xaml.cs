/*
 * Serves as the installer's application object, showing WelcomeWindow2 at startup and opening and
 * closing the Logger around the run. It holds fixed settings that other code reads: the adb
 * folder, a 90-unit timeout, package and activity names, and a settable minimum version. It also
 * holds a single settings guide window that is created on first use and closed on exit. Screen DPI
 * scale rates are available, along with a shared window position kept in application resources,
 * which the public drag handlers update.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;


namespace IC_Link
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
        // デバイス コンテキストのパラメータ
        private const int LOGPIXELSX = 88;    // 論理的な X 方向の DPI
        private const int LOGPIXELSY = 90;    // 論理的な Y 方向の DPI

        public string ADBPath {
            get { return adbPath_; }
        }
        public int Timeout {
            get { return timeout_; }
        }
        public string Package {
            get { return package_; }
        }
        public string Activity {
            get { return activity_; }
        }
        public double MinimumVersion {
            get { return minimumVersion_; }
            set { minimumVersion_ = value; }
        }

        /// <summary>
        /// Double-checked lock on the static syncRoot_ lets callers on any thread get the one
        /// shared SettingGuideWindow2, created on first access rather than at startup.
        /// </summary>
        public SettingGuideWindow2 SettingGuideWindow {
            get {
                if (settingGuideWindow_ == null) {
                    lock(syncRoot_) {
                        if(settingGuideWindow_ == null) {
                            settingGuideWindow_ = new SettingGuideWindow2();
                        }
                    }
                }
                return settingGuideWindow_;
            }
        }

        /// <summary>
        /// Captured when App is constructed, so the working directory at launch becomes the adb and
        /// log folder even if the current directory changes later.
        /// </summary>
        private string adbPath_ = Environment.CurrentDirectory;
        private int timeout_ = 90;
        private string package_ = "com.unknown.iclink";
        private string activity_ = "com.unknown.iclink.IC_LINK";
        private double minimumVersion_ = 2.2;
        private double _dpiX = 96.0;
        private double _defaultDpiX = 96.0;
        private double _dpiY = 96.0;
        private double _defaultDpiY = 96.0;
        private SettingGuideWindow2 settingGuideWindow_ = null;
        private static object syncRoot_ = new Object();


        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int Index);
        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr Hwnd);
    
        
        /* 開始時起動イベントの上書き */
        protected override void OnStartup(StartupEventArgs e)
        {
            // 起動するWindowが複数ある場合、起動value_type_の先頭を指定する。
            StartupUri = new Uri("WelcomeWindow2.xaml", UriKind.RelativeOrAbsolute);

            // The logger is initialised before the first log_info call and before base.OnStartup.
            Logger.init("Instant Connect Installer", ADBPath);
            Logger.log_info("Installer Start\r\n", this.GetType().Name, "OnStartup");
            
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e) {
            // The guide window is closed only if it was ever created, and the field is then
            // cleared. Logging happens before Logger.close so the close entry is still written.
            if(settingGuideWindow_ != null) {
                settingGuideWindow_.Close();
                settingGuideWindow_ = null;
            }
            Logger.log_info("Installer Close\r\n\r\n", this.GetType().Name, "OnExit");
            Logger.close();
            base.OnExit(e);
        }

        /// <summary>
        /// Until this runs, _dpiX and _dpiY stay at 96, so both rates are 1.0.
        /// </summary>
        void GetDpiSetting() {
            var hdc = GetDC(IntPtr.Zero);
            _dpiX = GetDeviceCaps(hdc, LOGPIXELSX);
            _dpiY = GetDeviceCaps(hdc, LOGPIXELSY);
        }
        /// <summary>
        /// Scale relative to 96 DPI. For example, at 144 logical DPI the rate is 144 / 96 = 1.5.
        /// </summary>
        public double get_x_rate { get { return _dpiX / _defaultDpiX; } }
        public double get_y_rate { get { return _dpiY / _defaultDpiY; } }

        private bool isPressed_ = false;
        /// <summary>
        /// isPressed_ is set here so that OnMouseLeftButtonUp stores a position only for a drag
        /// that this handler started.
        /// </summary>
        public void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                var w = sender as Window;
                if (w != null) {
                    this.isPressed_ = true;
                    w.DragMove();
                    // DragMove returns once the button is released, and that release raises no
                    // MouseLeftButtonUp, so the dragged position is stored here.
                    this.OnMouseLeftButtonUp(sender, e);
                }
            }
        }
        public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (this.isPressed_) {
                var w = sender as Window;
                if (w != null) {
                    this.GlobalWindowTop = w.Top;
                    this.GlobalWindowLeft = w.Left;
                    this.isPressed_ = false;
                }
            }
        }

        /// <summary>
        /// The getter unboxes the resource value, so it throws if the key is missing or holds
        /// anything but a double. The setter locks the App instance.
        /// </summary>
        public double GlobalWindowTop {
            get {
                return (double)Resources["GlobalWindowTop"];
            }
            set {
                lock (this) {
                    this.Resources["GlobalWindowTop"] = value;
                }
            }
        }
        public double GlobalWindowLeft {
            get {
                return (double)Resources["GlobalWindowLeft"];
            }
            set {
                lock (this) {
                    this.Resources["GlobalWindowLeft"] = value;
                }
            }
        }
	}
}
