/*
 * Runs the waiting screen shown while the app asks a connected Android device to turn on its
 * hotspot, then sends the user on to the next step. When the template is applied, a background
 * thread shows the waiting state, starts a second thread that asks the app to connect four times,
 * and blocks on waitHandle_ for up to 15 s. The handle is set by the app's connected-status
 * callback (through IsConnected) or by closing the window, and either wake returns to the main
 * window. On timeout the worker checks, in order, for an Android device, a device that still
 * answers, and the install check. It shows the screen for the first check that fails, or counts
 * one more failure and returns. The button handlers use isCancel_, isTryConnecting_ and
 * detect_no_android_device to decide where each click leads.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;

namespace IC_Link_Status
{
    public partial class UserEnableHotspotProcessWindow : Window
    {
        /// <summary>
        /// The shared application object supplies the ADB folder, the shared window position, the
        /// mouse handlers and the connect events used throughout.
        /// </summary>
        private App app_ = (App)App.Current;
        /// <summary>
        /// Milliseconds the worker waits for a connection before running the timeout checks: 15000
        /// is 15 s.
        /// </summary>
        private int tryConnectedTimeout_ = 15000;
        /// <summary>
        /// Count of timed-out attempts, starting at 0 unless a caller sets it; after a plain
        /// timeout it is raised by one and copied to previousControl_.
        /// </summary>
        public int FailedCount
        {
            get
            {
                return this.failedCount_;
            }
            set
            {
                this.failedCount_ = value;
            }
        }

        /// <summary>
        /// Created unsignaled in the constructor; OnClosed closes it and sets it to null, so every
        /// use outside the worker's wait first checks for null.
        /// </summary>
        private AutoResetEvent waitHandle_;

        private int failedCount_ = 0;
        /// <summary>
        /// True once the no-device screen has been shown; it makes OK return to the main window
        /// instead of shutting the app down.
        /// </summary>
        private bool detect_no_android_device = false;
        private UserEnableHotspotControl previousControl_;
        /// <summary>
        /// Set by Cancel and by closing the window; it decides what Yes and No do and how a woken
        /// worker leaves.
        /// </summary>
        private bool isCancel_ = false;
        /// <summary>
        /// True only while the worker is inside its wait, so No in the cancel state can put the
        /// waiting screen back.
        /// </summary>
        private bool isTryConnecting_ = false;
        public UserEnableHotspotControl PreviousControl
        {
            get
            {
                return this.previousControl_;
            }
            set
            {
                this.previousControl_ = value;
            }
        }
        private string ssid_ = System.String.Empty;
        /// <summary>
        /// Holds the status text from just before the latest show_status call, one step back only.
        /// </summary>
        private string previousStatus_ = System.String.Empty;
        private Window previousWindow_ = null;
        public Window PreviousWindow
        {
            get
            {
                return this.previousWindow_;
            }
            set
            {
                this.previousWindow_ = value;
            }
        }

        private string adbCommandBegin = null;
        private bool isConnected_ = false;

        public UserEnableHotspotProcessWindow()
        {
            this.InitializeComponent();
            // Wraps the adb path in quotes so it survives cmd.exe when ADBPath contains spaces,
            // e.g. ADBPath C:\my tools gives "C:\my tools\adb" with the quotes.
            this.adbCommandBegin = String.Format("\"{0}\\adb\"", this.app_.ADBPath);
            this.Top = app_.GlobalWindowTop;
            this.Left = app_.GlobalWindowLeft;
            // Removed again in OnClosed; the App may call it from another thread, which is why the
            // callback marshals to the dispatcher.
            app_.ConnectedStatusChangedCallback += connectedStatusCallback;
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.app_.OnMouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.app_.OnMouseLeftButtonUp);
            this.waitHandle_ = new AutoResetEvent(false);
        }

        public string SSID
        {
            get
            {
                return this.ssid_;
            }
            set
            {
                if (this.ssid_ != value)
                {
                    this.ssid_ = value;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return this.isConnected_;
            }
            set
            {
                if (this.isConnected_ != value)
                {
                    this.isConnected_ = value;
                    onPropertyChanged("IsConnected", value);
                }
            }
        }

        /// <summary>
        /// isCancel_ is set first so a worker that has not yet begun to wait skips the wait. The
        /// handle is then set to wake a waiting worker, and the 100 ms sleep gives it time to
        /// return before the handle is closed and nulled. The mouse handlers come off because new
        /// delegates with the same target and method compare equal.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.isCancel_ = true;
            if (this.waitHandle_ != null)
            {
                this.waitHandle_.Set();
                Thread.Sleep(100);
                this.waitHandle_.Close();
                this.waitHandle_ = null;
            }
            app_.ConnectedStatusChangedCallback -= connectedStatusCallback;
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(this.app_.OnMouseLeftButtonDown);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(this.app_.OnMouseLeftButtonUp);
            base.OnClosed(e);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the setter on the UI thread and blocks the caller until it is
        /// done, so IsConnected and the handle are only touched from the UI thread here.
        /// </summary>
        private void connectedStatusCallback(bool _value)
        {
            Action<bool> _delegate = delegate (bool x)
            {
                this.IsConnected = x;
            };
            this.Dispatcher.Invoke(_delegate, _value);
        }

        private void onPropertyChanged(string _propertyName, object _value)
        {
            switch (_propertyName)
            {
                case "IsConnected":
                    {
                        bool b = (bool)_value;
                        // Only a change to true wakes the worker; a change to false does nothing,
                        // and the setter calls this only when the value really changes.
                        if (b && this.waitHandle_ != null)
                        {
                            this.waitHandle_.Set();
                        }
                        return;
                    }
            }
        }

        public override void EndInit()
        {
            base.EndInit();
        }

        /// <summary>
        /// Each call starts a new worker thread, so the wait begins once the window's template is
        /// in place.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Thread thread = new Thread(this.thread_action);
            thread.IsBackground = true;
            thread.Start();
        }

        private void thread_action()
        {
            // Runs on the worker; show_start_process marshals its UI work, so it can be called
            // here.
            this.show_start_process();
            this.isTryConnecting_ = true;
            this.detect_no_android_device = false;
            Thread thread = new Thread(this.enable_hotspot_action);
            thread.IsBackground = true;
            thread.Start();
            // Returns true when the handle is set, either by IsConnected turning true or by
            // OnClosed, and at once when the window closed before this wait began (OnClosed has
            // then nulled the handle). It returns false only when the full timeout passes.
            bool isWoken = this.isCancel_ || this.waitHandle_.WaitOne(this.tryConnectedTimeout_);
            // Cleared as soon as the wait ends, so from now on No in the cancel state leaves the
            // window instead of restoring the waiting screen.
            this.isTryConnecting_ = false;
            if (isWoken)
            {
                Action action = delegate
                {
                    // isCancel_ is checked first: a close or Cancel returns to the main window at
                    // normal size, even if a connection arrived as well.
                    if (this.isCancel_)
                    {
                        this.quit_to_status_window();
                        return;
                    }
                    if (this.IsConnected)
                    {
                        // On a connection the main window is shown minimized and
                        // previousControl_'s failure count is reset to 0.
                        this.quit_to_status_window(true);
                        this.previousControl_.FailedCount = 0;
                    }
                };
                this.Dispatcher.Invoke(action);
                return;
            }
            // Runs on the UI thread, so the adb install check below holds the UI for at least the
            // one-second sleep inside it.
            Action timeoutAction = delegate
            {
                if (!this.app_.IsAndroidDeviceConnected)
                {
                    LogWriter<UserEnableHotspotProcessWindow>.log_info("app_.IsAndroidDeviceConnected == false", "thread_action");
                    this.detect_no_android_device = true;
                    this.show_no_android_device_found();
                    return;
                }
                // A device the app knew about but that no longer answers clears CurrentDeviceInfo
                // before the no-device screen is shown.
                if (!this.app_.check_device_connected())
                {
                    LogWriter<UserEnableHotspotProcessWindow>.log_info("app_.check_device_connected() == false", "thread_action");
                    this.app_.CurrentDeviceInfo = null;
                    this.detect_no_android_device = true;
                    this.show_no_android_device_found();
                    return;
                }
                if (!this.check_has_install_instant_connect())
                {
                    LogWriter<UserEnableHotspotProcessWindow>.log_info("app_.check_device_connected() == false", "thread_action");
                    this.show_notify_install();
                    return;
                }
                // Only reached when every check passes; e.g. a second plain timeout raises
                // FailedCount from 1 to 2 and hands 2 to previousControl_.
                this.FailedCount++;
                this.quit_to_status_window();
                this.previousControl_.FailedCount = this.FailedCount;
            };
            this.Dispatcher.Invoke(timeoutAction);
        }

        /// <summary>
        /// Runs on the UI thread from Cancel; the worker keeps waiting, and the Yes and No buttons
        /// now mean leave minimized and go back.
        /// </summary>
        private void show_cancel_status()
        {
            this.show_status(Properties.Resources.S_2_4_1);
            this.show_ErrorMessage(String.Empty);
            this.buttonNo.IsEnabled = true;
            this.buttonYes.IsEnabled = true;
            this.WaitAnimation_.stop();
            this.WaitAnimation_.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonCancel.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonYes.Visibility = System.Windows.Visibility.Visible;
            this.buttonNo.Visibility = System.Windows.Visibility.Visible;
            this.buttonOK.Visibility = System.Windows.Visibility.Collapsed;
            this.isCancel_ = true;
        }
        /// <summary>
        /// Leaves isCancel_ false, so Yes launches the installer; OK with detect_no_android_device
        /// false closes the window and shuts the app down.
        /// </summary>
        private void show_notify_install()
        {
            this.show_status(Properties.Resources.S_2_5_1);
            this.WaitAnimation_.stop();
            this.WaitAnimation_.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonCancel.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonYes.Visibility = System.Windows.Visibility.Visible;
            this.buttonNo.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonOK.Content = Properties.Resources.S_2_5_2;
            this.buttonOK.Visibility = System.Windows.Visibility.Visible;
        }

        private void show_status(string message)
        {
            // The old text is saved just before it is replaced, which is what
            // recovery_previous_status restores.
            Action<string> _delegate = delegate (string x)
            {
                this.previousStatus_ = textBlock_Status.Text;
                textBlock_Status.Text = message;
            };
            this.Dispatcher.Invoke(_delegate, message);
        }
        private void show_ErrorMessage(string message)
        {
            Action<string> _delegate = delegate (string x)
            {
                this.textBlock_InstallError.Text = message;
            };
            this.Dispatcher.Invoke(_delegate, message);
        }

        private void quit_to_status_window()
        {
            this.quit_to_status_window(false);
        }

        /// <summary>
        /// If the App has no MainWindow, nothing happens and this window stays open.
        /// </summary>
        private void quit_to_status_window(bool minimized)
        {
            Window mainWindow = this.app_.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.Top = app_.GlobalWindowTop;
                mainWindow.Left = app_.GlobalWindowLeft;
                mainWindow.Show();
                if (minimized)
                {
                    mainWindow.WindowState = WindowState.Minimized;
                }
                this.Close();
            }
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            // In the cancel state, No goes back to the waiting screen while the worker is still
            // waiting, and to the main window once the wait has ended.
            if (this.isCancel_)
            {
                if (this.isTryConnecting_)
                {
                    this.recovery_previous_status();
                    return;
                }
                this.quit_to_status_window();
                return;
            }
            // if thread have error. user can just exit and launch app again. 
            this.quit_to_status_window(true);
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            // In the cancel state Yes leaves with the main window minimized; otherwise Yes answers
            // the install prompt.
            if (this.isCancel_)
            {
                this.quit_to_status_window(true);
                return;
            }
            this.launch_status_installer();
        }

        private void launch_status_installer()
        {
            // The installer is looked up inside the ADB folder; when it is missing only OK stays
            // visible, and OK then shuts the app down unless the no-device flag is set.
            string installerPath = System.IO.Path.Combine(app_.ADBPath, Properties.Resources.STRING_IC_LINK_PATH);
            if (!File.Exists(installerPath))
            {
                this.show_ErrorMessage("Error : Can't find Install Connect Installer");
                this.show_status(string.Empty);
                this.buttonOK.Visibility = System.Windows.Visibility.Visible;
                this.buttonNo.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonYes.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = installerPath
            };
            // A failure to start is shown, and Yes may try again. Close only releases this handle
            // and does not stop a started installer.
            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                this.show_ErrorMessage("Error : " + ex.Message);
                return;
            }
            finally
            {
                process.Close();
            }
            // After a successful start the app closes and shuts down, leaving the installer to run
            // alone.
            this.Close();
            this.app_.Shutdown();
        }

        /// <summary>
        /// Undoes show_cancel_status. The status restored is the one saved before the cancel text,
        /// normally the waiting message, and isCancel_ is cleared so a later connection minimizes
        /// again.
        /// </summary>
        private void recovery_previous_status()
        {
            this.show_status(this.previousStatus_);
            this.show_ErrorMessage(String.Empty);
            this.buttonCancel.Visibility = System.Windows.Visibility.Visible;
            this.buttonNo.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonYes.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonOK.Visibility = System.Windows.Visibility.Collapsed;
            this.WaitAnimation_.start();
            this.WaitAnimation_.Visibility = System.Windows.Visibility.Visible;
            this.isCancel_ = false;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.quit_to_status_window();
        }

        private void show_start_process()
        {
            Action _delegate = delegate ()
            {
                this.show_status(Properties.Resources.S_2_3_1);
                this.show_ErrorMessage(String.Empty);
                this.buttonCancel.Visibility = System.Windows.Visibility.Visible;
                this.buttonNo.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonYes.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonOK.Visibility = System.Windows.Visibility.Collapsed;
                this.WaitAnimation_.start();
                this.WaitAnimation_.Visibility = System.Windows.Visibility.Visible;
            };
            this.Dispatcher.Invoke(_delegate);
        }

        private void show_no_android_device_found()
        {
            Action _delegate = delegate ()
            {
                this.show_status(Properties.Resources.S_2_3_1_1);
                this.show_ErrorMessage(String.Empty);
                this.buttonCancel.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonNo.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonYes.Visibility = System.Windows.Visibility.Collapsed;
                this.buttonOK.Visibility = System.Windows.Visibility.Visible;
                this.buttonOK.Content = Properties.Resources.S_1_8_5_5;
                this.WaitAnimation_.stop();
                this.WaitAnimation_.Visibility = System.Windows.Visibility.Collapsed;
            };
            this.Dispatcher.Invoke(_delegate);
            // Set again after the UI work, so OK's routing holds even when a caller has not
            // already set the flag.
            this.detect_no_android_device = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.show_cancel_status();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // OK has two meanings: after the no-device screen it returns to the main window, and
            // in every other state it ends the app.
            if (this.detect_no_android_device)
            {
                this.quit_to_status_window();
                return;
            }
            this.Close();
            this.app_.Shutdown();
        }

        /// <summary>
        /// Calls force_to_do_connect_event once with no argument, then with 3000, 4500 and 2000;
        /// the waiting thread does not wait for this thread to finish.
        /// </summary>
        private void enable_hotspot_action()
        {
            this.app_.force_to_do_connect_event();
            this.app_.force_to_do_connect_event(3000);
            this.app_.force_to_do_connect_event(4500);
            this.app_.force_to_do_connect_event(2000);
        }

        /// <summary>
        /// Through a hidden cmd.exe it pulls /sdcard/install.txt into temp.txt in the ADB folder,
        /// then lists device processes with adb shell ps. It returns true only when the pulled file
        /// exists, its first line trimmed and lowercased is "no", and the captured standard output
        /// matches app_.Package.
        /// </summary>
        private bool check_has_install_instant_connect()
        {
            bool result = false;
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            // Each handle is set when its stream ends; only the output handle is awaited, and the
            // error text is collected but never read.
            AutoResetEvent outputWaitHandle = new AutoResetEvent(false);
            AutoResetEvent errorWaitHandle = new AutoResetEvent(false);
            Action<object, DataReceivedEventArgs> outputHandler = delegate (object x, DataReceivedEventArgs e)
            {
                // Null Data marks the end of the stream. The lambda captures the local variable,
                // so once finally has nulled it, a late call skips Set; the catch covers a call
                // between Close and the null assignment.
                if (e.Data == null)
                {
                    try
                    {
                        if (outputWaitHandle != null)
                            outputWaitHandle.Set();
                    }
                    catch { }
                }
                else
                {
                    output.AppendLine(e.Data);
                }
            };
            Action<object, DataReceivedEventArgs> errorHandler = delegate (object sender, DataReceivedEventArgs e)
            {
                if (e.Data == null)
                {
                    try
                    {
                        if (errorWaitHandle != null)
                            errorWaitHandle.Set();
                    }
                    catch { }
                }
                else
                {
                    error.AppendLine(e.Data);
                }
            };
            DataReceivedEventHandler OutputHandler = new DataReceivedEventHandler(outputHandler);
            DataReceivedEventHandler ErrorHandler = new DataReceivedEventHandler(errorHandler);
            process.OutputDataReceived += OutputHandler;
            process.ErrorDataReceived += ErrorHandler;
            // The same file name is used on every run; it is deleted after reading only when it
            // has at least one line.
            string tempPath = System.IO.Path.Combine(app_.ADBPath, "temp.txt");
            string arg = string.Format("{0} pull \"{1}\" \"{2}\"", adbCommandBegin, "/sdcard/install.txt", tempPath);
            try
            {
                process.Start();
                process.StandardInput.AutoFlush = true;
                process.StandardInput.WriteLine(arg);
                process.StandardInput.WriteLine(string.Format("{0} shell ps", adbCommandBegin));
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // adb gets about one second before "exit" is sent, and cmd.exe gets up to 3 s
                // more; once it has exited, the last lines are given up to 1000 ms to arrive. A
                // cmd.exe still running then is ended with what it started.
                Thread.Sleep(1000);
                process.StandardInput.WriteLine("exit");
                // If cmd.exe exits within 3 s, up to 1000 ms more is allowed for the last output
                // lines; otherwise the process and its children are killed.
                if (process.WaitForExit(3000))
                {
                    outputWaitHandle.WaitOne(1000);
                }
                else
                {
                    process.Kill(true);
                }
            }
            catch (Exception ex)
            {
                // A failure to start or write to cmd.exe leaves the method after finally has run,
                // reaching timeoutAction and, through Dispatcher.Invoke, the worker thread.
                throw ex;
            }
            finally
            {
                process.ErrorDataReceived -= ErrorHandler;
                process.OutputDataReceived -= OutputHandler;
                outputWaitHandle.Close();
                outputWaitHandle = null;
                errorWaitHandle.Close();
                errorWaitHandle = null;
                if (process != null)
                {
                    process.Close();
                    process = null;
                }
            }
            if (!File.Exists(tempPath))
            {
                result = false;
            }
            else
            {
                string[] lines = null;
                try
                {
                    // A read failure is logged and leaves lines null, which gives false below.
                    lines = File.ReadAllLines(tempPath, Encoding.Default);
                }
                catch (Exception ex)
                {
                    Logger.log_error(ex.Message, -1, Name, "check_has_install_instant_connect");
                }
                if (lines == null || lines.Length == 0)
                {
                    result = false;
                }
                else
                {
                    // E.g. a file whose first line is " No " trims and lowercases to "no", so the
                    // result depends on the process list; any other first line gives false.
                    if (lines[0].Trim().ToLower() == "no")
                    {
                        // app_.Package is used as a regular expression, so a dot in it matches any
                        // character in the ps output.
                        if (Regex.IsMatch(output.ToString(), app_.Package))
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    try
                    {
                        File.Delete(tempPath);
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }
    }
}
