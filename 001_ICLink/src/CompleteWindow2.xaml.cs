/*
 * Drives a phone's hotspot setup over ADB from one window, then hands off to a separate status
 * program on the PC. On display, it pulls the phone's SSID file with one worker and shows the name
 * in the status text, which the user can edit. The Connect click writes install.txt and ssid2.txt,
 * force-stops two packages and pushes both files. Each worker's success callback then starts the
 * next step: launch the app, wait, then join the network from the PC. A successful join saves the
 * SSID, adds shortcuts, starts the status program and shuts the application down; a failed join
 * hands over to ConnectionWindow.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using IC_Link.Helper;

using IWshRuntimeLibrary;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;

using IC_Link.Properties;

namespace IC_Link
{
    /// <summary>
    /// Interaction logic for CompleteWindow2.xaml
    /// </summary>
    public partial class CompleteWindow2 : Window
    {
        /// <summary>
        /// Shared application object that holds the ADB folder, the timeout, the package and
        /// activity names, the window position and the drag handlers. It is read through an `as`
        /// cast, so every use assumes the running application is an App.
        /// </summary>
        private App app_ = Application.Current as App;

        /// <summary>
        /// Pulls the phone-side SSID file into ssid.txt in the ADB folder; its success callback
        /// reads that copy.
        /// </summary>
        private ADBWorker getWifiInfoWorker_;
        /// <summary>
        /// Joins the PC to the phone's network. Its success callback receives a bool that picks the
        /// hand-off path.
        /// </summary>
        private WifiWorker connectWorker_;
        /// <summary>
        /// Runs the string array of four ADB commands built in the Connect click.
        /// </summary>
        private ADBWorker2 modifyWifiInfoWorker_;
        /// <summary>
        /// Runs the `am start` command; its string result is checked for the "already in front"
        /// warning.
        /// </summary>
        private ADBWorker launchAppWorker_;

        /// <summary>
        /// Quoted path to the adb executable, used as the start of every command line. For an ADB
        /// folder of C:\Tools it is "C:\Tools\adb" with the quotes included, so folders with spaces
        /// still work.
        /// </summary>
        private string adbCommandBegin = string.Empty;
        /// <summary>
        /// SSID last read from the phone or submitted by the user. It is written back to ssid.txt
        /// after a successful join.
        /// </summary>
        private string ssid_ = string.Empty;
        private string password_ = string.Empty;

        /// <summary>
        /// Drives the four-frame loading animation while the first pull runs.
        /// </summary>
        private DispatcherTimer timer_;
        /// <summary>
        /// Current frame number, kept in the range 1 to 4.
        /// </summary>
        private int index_ = 1;

        public CompleteWindow2()
        {
            InitializeComponent();

            // Built before the workers are set up, because OnApplyTemplate and the click handlers
            // all format their commands from it.
            adbCommandBegin = string.Format("\"{0}\\adb\"", app_.ADBPath);

            // All four workers share the same setup: cancellable, status text routed to
            // show_status, their own success callback, and app_.Timeout scaled by 1000 (a setting
            // of 30 gives 30000).
            getWifiInfoWorker_ = new ADBWorker();
            getWifiInfoWorker_.WorkerSupportsCancellation = true;
            getWifiInfoWorker_.OutputCallBack += show_status;
            getWifiInfoWorker_.SuccessCallback += this.success_action_getWifiInfo;
            getWifiInfoWorker_.Timeout = app_.Timeout * 1000;

            connectWorker_ = new WifiWorker();
            connectWorker_.WorkerSupportsCancellation = true;
            connectWorker_.OutputCallBack += show_status;
            connectWorker_.SuccessCallback += this.success_action_connectWifi;
            connectWorker_.Timeout = app_.Timeout * 1000;

            modifyWifiInfoWorker_ = new ADBWorker2();
            modifyWifiInfoWorker_.WorkerSupportsCancellation = true;
            modifyWifiInfoWorker_.OutputCallBack += show_status;
            modifyWifiInfoWorker_.SuccessCallback += this.success_action_modify_ssid_and_password;
            modifyWifiInfoWorker_.Timeout = app_.Timeout * 1000;

            launchAppWorker_ = new ADBWorker();
            launchAppWorker_.WorkerSupportsCancellation = true;
            launchAppWorker_.OutputCallBack += show_status;
            launchAppWorker_.SuccessCallback += this.success_action_launchApp;
            launchAppWorker_.Timeout = app_.Timeout * 1000;


            // Placeholder text that the pulled SSID replaces once success_action_getWifiInfo reads
            // a non-empty line.
            textBlock_Status.Text = "BriveriaICLink";
            // Default password text. success_action_getWifiInfo sets it again when the pull
            // completes.
            passWordBoxFirst_.Text = "12345678";

            // Opens at the shared position so that moving between windows keeps the same spot on
            // screen.
            Left = app_.GlobalWindowLeft;
            Top = app_.GlobalWindowTop;
            MouseLeftButtonDown += app_.OnMouseLeftButtonDown;
            MouseLeftButtonUp += app_.OnMouseLeftButtonUp;
        }

        public override void EndInit()
        {
            base.EndInit();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Once shown, the loading dots run while the phone's hotspot name is pulled;
            // success_action_getWifiInfo stops them and enables the buttons.
            timer_ = new DispatcherTimer();
            // 300 ms per frame, so one full cycle of four frames takes 1.2 s.
            timer_.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer_.Tick += new EventHandler(timer__Tick);
            timer_.Start();

            // The pulled copy goes to ssid.txt in the ADB folder, the same path that
            // success_action_getWifiInfo opens.
            getWifiInfoWorker_.RunWorkerAsync(string.Format("{0} pull {1} \"{2}\"",
                adbCommandBegin, Properties.Resources.STRING_SSID_FILE_PATH, Path.Combine(app_.ADBPath, "ssid.txt")));
        }

        private void timer__Tick(object sender, EventArgs e)
        {
            // Wraps after frame 4 and increments otherwise. Starting from 1, the ticks show frames
            // 2, 3, 4, 1, 2 and so on.
            if (this.index_ == 4)
            {
                this.index_ = 1;
            }
            else
            {
                index_++;
            }

            string keystr = string.Format("DotLoading{0}", index_);

            // Frames are looked up as window resources named DotLoading1 to DotLoading4. A missing
            // key gives a null source and a blank image.
            ImageLoading_.Source = this.Resources[keystr] as ImageSource;
        }

        /// <summary>
        /// Takes the first non-empty line of the pulled file, trimmed, as the SSID. If the file is
        /// missing or unreadable, the exception is swallowed and ssid_ stays empty, so the status
        /// text keeps its placeholder. The buttons are enabled either way.
        /// </summary>
        private void success_action_getWifiInfo(object result)
        {
            string outFilePath = Path.Combine(app_.ADBPath, "ssid.txt");

            FileStream sourceFile = null;
            StreamReader sr = null;

            try
            {
                sourceFile = System.IO.File.OpenRead(outFilePath);
                sr = new StreamReader(sourceFile);

                ssid_ = string.Empty;
                // Peek returns -1 at end of file, which ends the loop. A line that is only
                // whitespace is not empty, so it is trimmed and accepted as the SSID.
                while (sr.Peek() > 0)
                {
                    string tmp_str = sr.ReadLine();

                    if (!string.IsNullOrEmpty(tmp_str))
                    {
                        ssid_ = tmp_str.Trim();
                        break;
                    }
                }
            }
            catch (System.Exception)
            {

            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }

                if (sourceFile != null)
                {
                    sourceFile.Close();
                    sourceFile.Dispose();
                    sourceFile = null;
                }
            }

            if (!string.IsNullOrEmpty(ssid_))
            {
                // show_status marshals to the UI thread itself, so it is called here outside the
                // dispatched action.
                show_status(ssid_);
            }

            // The UI changes are run through the dispatcher so they reach the window's thread.
            // Stopping the timer here ends the loading animation.
            Action action = () =>
            {
                button_1_8_4_6.IsEnabled = true;
                button_1_8_4_7.IsEnabled = true;

                passWordBoxFirst_.Visibility = System.Windows.Visibility.Visible;
                passWordBoxFirst_.Text = "12345678";

                ImageLoading_.Visibility = System.Windows.Visibility.Hidden;
                this.timer_.Stop();
            };

            this.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// The worker's bool result chooses between two outcomes. False shows ConnectionWindow over
        /// a snapshot of this window and hides this one. True saves the SSID, adds shortcuts to the
        /// status program, starts it and shuts the application down.
        /// </summary>
        private void success_action_connectWifi(object result)
        {
            bool rb_result = (bool)result;

            if (!rb_result)
            {
                WaitAnimation_.stop();
                WaitAnimation_.Visibility = System.Windows.Visibility.Hidden;

                button_1_8_4_6.IsEnabled = true;
                button_1_8_4_7.IsEnabled = true;

                // The new window gets this window as PreviousWindow and a bitmap of its current
                // look as its background brush.
                ConnectionWindow con_win = new ConnectionWindow();
                con_win.PreviousWindow = this;

                BitmapSource image = ImageHelper.CreateBitmapSourceFromVisual(Width, Height, this, true);

                con_win.imageWindowBrush.ImageSource = image;

                con_win.Show();

                this.Hide();
            }
            else
            {
                // On success, the submitted SSID overwrites ssid.txt in the ADB folder. Write
                // errors are ignored so that the hand-off still continues.
                string ssid = this.ssid_;
                string ssidPath = System.IO.Path.Combine(app_.ADBPath, "ssid.txt");

                StreamWriter sw = null;

                try
                {
                    sw = new StreamWriter(ssidPath, false);
                    sw.WriteLine(ssid);
                    sw.Flush();
                }
                catch
                {

                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                        sw.Dispose();
                        sw = null;
                    }
                }


                // The status program's path comes from a resource string joined to the ADB folder.
                // It is used as the target of both shortcuts and as the process started below.
                string statusPath = Path.Combine(app_.ADBPath, Properties.Resources.STRING_IC_LINK_STATUS_PATH);
                create_shortcut_to_desktop(statusPath, this.app_.ADBPath);
                create_shortcut_for_pin_to_taskbar(statusPath, this.app_.ADBPath);

                // Half-second pause between creating the shortcuts and starting the status
                // program.
                System.Threading.Thread.Sleep(500);
                Process proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = Path.Combine(app_.ADBPath, Properties.Resources.STRING_IC_LINK_STATUS_PATH),
                        WorkingDirectory = app_.ADBPath
                    }
                };

                try
                {
                    // A launch failure is shown in a message box. The code still goes on to close
                    // the window and shut the application down.
                    proc.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Run Instant Connect Status Failed : \r\n {0}", 
                        ex.Message));
                }
                finally
                {
                    if (proc != null)
                    {
                        // Close frees this Process object's handle only; the started program keeps
                        // running.
                        proc.Close();
                        proc = null;
                    }
                }


                // Close runs OnClosed, which cancels and disposes the workers, and then the
                // application shuts down.
                Action action = () =>
                {
                    this.Close();
                    this.app_.Shutdown();

                    WaitAnimation_.stop();
                    WaitAnimation_.Visibility = System.Windows.Visibility.Hidden;
                };

                this.Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Runs after the four commands from the Connect click finish. It waits 1.5 s, then starts
        /// the app's activity with `am start -n package/activity`, which hands control to
        /// success_action_launchApp.
        /// </summary>
        private void success_action_modify_ssid_and_password(object result)
        {
            System.Threading.Thread.Sleep(1500);

            string pkg = this.app_.Package;
            string act = this.app_.Activity;

            string command = string.Format("{0} shell am start -n {1}/{2}",
                adbCommandBegin,
                pkg,
                act);

            launchAppWorker_.RunWorkerAsync(command);
        }

        /// <summary>
        /// Decides from adb's output whether the launch counts as a fresh start. If adb reports
        /// that the activity was only brought to the front, the wait animation stops and the
        /// buttons come back, with no join. Otherwise the local install.txt and ssid2.txt are
        /// deleted, the code waits 8 s, and the PC joins with WPA-PSK and AES.
        /// </summary>
        private void success_action_launchApp(object result)
        {
            bool try_connect = false;

            string fromADBStr = (string)result;

            string targetStr = "Warning: Activity not started, its current task has been brought to the front";

            // The warning text is used as a regex pattern. Its dots match any character, so the
            // literal message still matches, and case is ignored.
            if (!Regex.IsMatch(fromADBStr, targetStr, RegexOptions.IgnoreCase))
            {
                try_connect = true;
            }
            else
            {
                WaitAnimation_.stop();
                WaitAnimation_.Visibility = System.Windows.Visibility.Hidden;

                button_1_8_4_6.IsEnabled = true;
                button_1_8_4_7.IsEnabled = true;
            }

            if (try_connect)
            {
                // Both deletions ignore errors, so a locked file does not stop the join.
                string ssid2Path = Path.Combine(app_.ADBPath, "ssid2.txt");
                if (System.IO.File.Exists(ssid2Path))
                {
                    try
                    {
                        System.IO.File.Delete(ssid2Path);
                    }
                    catch
                    {
                    }
                }

                string installPath = Path.Combine(app_.ADBPath, "install.txt");
                if (System.IO.File.Exists(installPath))
                {
                    try
                    {
                        System.IO.File.Delete(installPath);
                    }
                    catch
                    {
                    }
                }

                // Fixed 8-second wait after the launch and before the PC tries to join.
                System.Threading.Thread.Sleep(8000);

                string encrypt = "WPAPSK";
                string encryptType = "AES";

                // The password is read from the box at this point, so it is the value submitted
                // with the click unless it has changed since.
                string password = this.passWordBoxFirst_.Text;

                if (connectWorker_ != null && !connectWorker_.IsBusy)
                {
                    // Argument order is SSID, password, ADB folder, authentication, cipher. The
                    // SSID is the one pushed to the phone, not the status text that worker messages
                    // may have replaced since. The worker is skipped if the window has closed (it
                    // is then null) or if a join is already running.
                    connectWorker_.RunWorkerAsync(new object[] {
                                    ssid_, password, app_.ADBPath, encrypt, encryptType
                                });
                }
            }
        }

        /// <summary>
        /// Can be called from any thread. It synchronously invokes the update on the window's
        /// dispatcher and passes the message through.
        /// </summary>
        private void show_status(string message)
        {
            Action<string> action = (x) =>
            {
                // textBlock_Status doubles as the SSID field. Every worker message lands here, and
                // the Connect click reads this same text back as the SSID.
                textBlock_Status.Text = message;
            };

            this.Dispatcher.Invoke(action, message);
        }

        /// <summary>
        /// Cancels, disposes and nulls each worker, so callbacks that check for null skip a closed
        /// window. It then removes the drag handlers added in the constructor.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (getWifiInfoWorker_ != null)
            {
                getWifiInfoWorker_.CancelAsync();
                getWifiInfoWorker_.Dispose();
                getWifiInfoWorker_ = null;
            }

            if (connectWorker_ != null)
            {
                connectWorker_.CancelAsync();
                connectWorker_.Dispose();
                connectWorker_ = null;
            }

            if (modifyWifiInfoWorker_ != null)
            {
                modifyWifiInfoWorker_.CancelAsync();
                modifyWifiInfoWorker_.Dispose();
                modifyWifiInfoWorker_ = null;
            }

            if (launchAppWorker_ != null)
            {
                launchAppWorker_.CancelAsync();
                launchAppWorker_.Dispose();
                launchAppWorker_ = null;
            }

            this.MouseLeftButtonDown -= app_.OnMouseLeftButtonDown;
            this.MouseLeftButtonUp -= app_.OnMouseLeftButtonUp;
            base.OnClosed(e);
        }

        /// <summary>
        /// Opens ModifyPasswordWindow in place of this one. It passes the current password text,
        /// the shared position, a snapshot for the background, and this window as PreviousWindow to
        /// return to.
        /// </summary>
        private void button_1_8_4_6_Click(object sender, RoutedEventArgs e)
        {
            ModifyPasswordWindow mpWin = new ModifyPasswordWindow();

            BitmapSource image = ImageHelper.CreateBitmapSourceFromVisual(Width, Height, this, true);

            mpWin.imageWindowBrush.ImageSource = image;

            mpWin.CurrentPWD = this.passWordBoxFirst_.Text;

            mpWin.Top = this.app_.GlobalWindowTop;
            mpWin.Left = this.app_.GlobalWindowLeft;

            mpWin.PreviousWindow = this;

            mpWin.Show();
            this.Hide();
        }

        /// <summary>
        /// The only check on the SSID is that the status text is not empty. The error message is
        /// set every time but shown only in that case.
        /// </summary>
        private void button_1_8_4_7_Click(object sender, RoutedEventArgs e)
        {
            string errorMsg = "SSID is incorrect, please enter 1~16 characters.";

            textBlock_ErrorMsg.Text = errorMsg;

            if (string.IsNullOrEmpty(this.textBlock_Status.Text))
            {
                textBlock_ErrorMsg.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            else
            {
                textBlock_ErrorMsg.Visibility = System.Windows.Visibility.Hidden;
            }

            // If the worker is already busy, no commands are queued, but the wait animation still
            // starts and both buttons are disabled.
            if (modifyWifiInfoWorker_ != null && !modifyWifiInfoWorker_.IsBusy)
            {
                string ssid = this.textBlock_Status.Text;
                string password = this.passWordBoxFirst_.Text;
                // Records the submitted SSID for the join step, because the status text can later
                // be replaced by worker messages.
                this.ssid_ = ssid;

                // install.txt holds a single line "yes". ssid2.txt holds the SSID on its first
                // line and the password on its second. Both are overwritten and pushed to /sdcard
                // on the phone.
                string installPath = System.IO.Path.Combine(this.app_.ADBPath, "install.txt");
                StreamWriter sw = new StreamWriter(installPath, false);
                sw.WriteLine("yes");
                sw.Flush();
                sw.Close();
                sw.Dispose();


                string ssidPath = System.IO.Path.Combine(app_.ADBPath, "ssid2.txt");
                StreamWriter sw2 = new StreamWriter(ssidPath, false);
                sw2.WriteLine(ssid);
                sw2.WriteLine(password);
                sw2.Flush();
                sw2.Close();
                sw2.Dispose();


                // The commands run in array order: force-stop Settings, force-stop the app
                // package, then push the two files.
                string command_fd_1 = string.Format("{0} shell am force-stop {1}", adbCommandBegin, "com.android.settings");
                string command_fd_2 = string.Format("{0} shell am force-stop {1}", adbCommandBegin, app_.Package);

                string command_push_install = string.Format("{0} push \"{1}\" \"{2}\"",
                                                adbCommandBegin, installPath, "/sdcard/install.txt");

                string command_push_ssid2 = string.Format("{0} push \"{1}\" \"{2}\"",
                                                adbCommandBegin, ssidPath, "/sdcard/ssid2.txt");

                modifyWifiInfoWorker_.RunWorkerAsync(new string[]{ command_fd_1, command_fd_2, command_push_install, command_push_ssid2});
            }

            WaitAnimation_.start();
            WaitAnimation_.Visibility = System.Windows.Visibility.Visible;

            button_1_8_4_6.IsEnabled = false;
            button_1_8_4_7.IsEnabled = false;
        }

        private void buttonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.app_.Shutdown();
        }

        /// <summary>
        /// Writes an Internet-shortcut (.url) file to the Start Menu's Programs\Startup folder,
        /// named after the target file without its extension. Any existing file with that name is
        /// deleted first, with errors ignored.
        /// </summary>
        private bool create_shortcut_to_system_startup_folder(string targetExePath, string workingDir)
        {
            bool retb = false;

            // Takes the text between the last backslash and the last dot. For C:\Tools\Status.exe,
            // pos1 is 9 and pos2 is 15, which gives "Status". A path with no backslash or no dot
            // returns false.
            int pos1 = targetExePath.LastIndexOf("\\") + 1;

            if (pos1 <= 0)
                return retb;

            int pos2 = targetExePath.LastIndexOf(".");
            if (pos2 < 0)
                return retb;

            string fileName = targetExePath.Substring(pos1, pos2 - pos1);

            string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string startUpFolder = Path.Combine(startMenuPath, "Programs\\Startup");
            string fileFullPath = Path.Combine(startUpFolder, fileName + ".url");

            //Remove previous one
            if (System.IO.File.Exists(fileFullPath))
            {
                try
                {
                    System.IO.File.Delete(fileFullPath);
                }
                catch
                {
                }
            }

            using (StreamWriter sw = new StreamWriter(fileFullPath, false))
            {
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine("URL=file:///" + targetExePath);
                sw.WriteLine(string.Format("{0}={1}", "WorkingDirectory", workingDir));
                sw.WriteLine("IconIndex=0");
                string icon = targetExePath.Replace('\\', '/');
                sw.WriteLine("IconFile=" + icon);
                sw.Flush();
                sw.Close();
            }

            retb = true;
            return retb;
        }

        /// <summary>
        /// path :
        /// %appdata%\Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar
        /// </summary>
        /// <param name="targetExePath"></param>
        /// <param name="workingDir"></param>
        /// <returns></returns>
        private bool create_shortcut_for_pin_to_taskbar(string targetExePath, string workingDir)
        {
            bool retb = false;

            int pos1 = targetExePath.LastIndexOf("\\") + 1;

            if (pos1 <= 0)
                return retb;

            int pos2 = targetExePath.LastIndexOf(".");
            if (pos2 < 0)
                return retb;

            string fileName = targetExePath.Substring(pos1, pos2 - pos1);

            // Creates a .lnk shortcut through the Windows Script Host COM shell in the user's
            // pinned-taskbar folder, and creates the folder if it is missing. The target's own
            // icon is used, and an existing .lnk with that name is overwritten by Save.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folderPath = Path.Combine(appDataPath, @"Microsoft\Internet Explorer\Quick Launch\User Pinned\Taskbar");

            if (!Directory.Exists(folderPath))
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch
                {
                }
            }

            WshShell shell = new WshShell();
            string fileFullPath = Path.Combine(folderPath, fileName + ".lnk");

            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(fileFullPath);
            shortcut.WorkingDirectory = workingDir;
            shortcut.TargetPath = targetExePath;
            shortcut.IconLocation = targetExePath;
            shortcut.Save();

            retb = true;
            return retb;
        }

        /// <summary>
        /// Writes the same kind of .url file as the startup variant, but to the user's desktop,
        /// deleting any earlier copy first. The name is derived the same way.
        /// </summary>
        private bool create_shortcut_to_desktop(string targetExePath, string workingDir)
        {
            bool retb = false;
            
            int pos1 = targetExePath.LastIndexOf("\\") + 1;

            if (pos1 <= 0)
                return retb;

            int pos2 = targetExePath.LastIndexOf(".");
            if (pos2 < 0)
                return retb;

            string fileName = targetExePath.Substring(pos1, pos2 - pos1);

            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            string fileFullPath = Path.Combine(desktopPath, fileName + ".url");

            //Remove previous one
            if (System.IO.File.Exists(fileFullPath))
            {
                try
                {
                    System.IO.File.Delete(fileFullPath);
                }
                catch
                {
                }
            }

            using (StreamWriter sw = new StreamWriter(fileFullPath, false))
            {
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine("URL=file:///" + targetExePath);
                sw.WriteLine("IconIndex=0");
                string icon = targetExePath.Replace('\\', '/');
                sw.WriteLine("IconFile=" + icon);
                sw.WriteLine(string.Format("{0}={1}", "WorkingDirectory", workingDir));
                sw.Flush();
                sw.Close();
            }

            // retb is never set to true in this method, so it returns false on every path. The
            // caller ignores the result.
            return retb;
        }
    }
}
