/*
 * Drives a WPF window through installing an Android package over adb. A delayed start lists the
 * attached devices, reads the device properties to check the model, uninstalls the package, then
 * installs the APK with replace. Each step runs as a command on its own ADBWorker, and each
 * worker's success callback parses the raw text output and either starts the next worker or shows
 * a status message and a set of buttons. The installState_ field records how far the sequence has
 * got, and isCancel_ marks that the exit prompt is showing; the Yes, No and Exit handlers read
 * both to pick between retrying, prompting, returning to the setting window and shutting the app
 * down. Closing the window cancels and disposes every worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;

namespace IC_Link
{
  /// <summary>
  /// InstallWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class InstallWindow2 : Window
  {
    /// <summary>
    /// Progress marker read by the Yes, No and Exit handlers. The shown code assigns only
    /// BEGINNING, FIND_DEVICE and CHECK_PRODUCT_OK; PENDING is the value before the first start.
    /// </summary>
    private enum InstallState
    {
      PENDING,
      BEGINNING,
      FIND_DEVICE,
      UNINSTALL,
      CHECK_PRODUCT_OK,
      INSTALL_OK,
    }

    /// <summary>
    /// One worker per adb step, so each step's output goes to its own success callback: device
    /// list, install, version query, property read and uninstall.
    /// </summary>
    private ADBWorker searchDeviceWorker_ = null;
    private ADBWorker installWorker_ = null;
    private ADBWorker launchAppWorker_ = null;
    private ADBWorker checkVersionWorker_ = null;
    private ADBWorker checkProductWorker_ = null;
    private ADBWorker unInstallWorker_ = null;
    private App app_ = (App)App.Current;
    /// <summary>
    /// Set by show_cancel_status and cleared by start_process; while true, Yes quits the app and No
    /// returns to the setting window, whatever installState_ holds.
    /// </summary>
    private bool isCancel_ = false;
    private SettingGuideWindow2 previousWindow_ = null;

    private InstallState installState_ = InstallState.PENDING;
    /// <summary>
    /// Quoted adb executable path shared by every command. For example, an ADBPath of C:\my tools
    /// gives "C:\my tools\adb", so a space in the path stays inside one argument.
    /// </summary>
    private string adbCommandBegin = string.Empty;

    public SettingGuideWindow2 PreviousWindow { set { previousWindow_ = value; } get { return previousWindow_; } }

    private static string productTag_ = "Product";
    /// <summary>
    /// Captures the model from a getprop line. For example, "[ro.product.model]: [Galaxy Nexus]"
    /// puts "Galaxy Nexus" in the Product group; building the group name from productTag_ keeps it
    /// in step with the later Groups lookup.
    /// </summary>
    private static string productPattern_ = @"\[ro.product.model\]\s*:\s*\[(?<" + productTag_ + @">[^\]]+)\]";
    private static string versionPattern_ = @"\d{1}.\d{1}";
    private static string errorMsg_ = "ErrorMsg";
    /// <summary>
    /// Captures the text after "Failure [" up to the closing bracket. For example, "Failure
    /// [INSTALL_FAILED_OLDER_SDK]" yields INSTALL_FAILED_OLDER_SDK in the ErrorMsg group.
    /// </summary>
    private static string install_error_pattern_ = @"Failure \[(?<" + errorMsg_ + @">[^\]]+)";
    /// <summary>
    /// Builds the six workers and hooks their callbacks. It must finish before EndInit's delayed
    /// start, because start_process uses adbCommandBegin and searchDeviceWorker_.
    /// </summary>
    public InstallWindow2()
    {
      // 初期化
      InitializeComponent();
      adbCommandBegin = string.Format("\"{0}\\adb\"", this.app_.ADBPath);

      searchDeviceWorker_ = new ADBWorker();
      this.searchDeviceWorker_.WorkerSupportsCancellation = true;
      this.searchDeviceWorker_.IsUsingKillServer = true;
      this.searchDeviceWorker_.OutputCallBack += this.show_status;
      this.searchDeviceWorker_.SuccessCallback += this.success_action_search;
      // The app-wide timeout is multiplied by 1000, so a setting of 30 gives 30000; the uninstall
      // worker below uses a fixed 10000 instead.
      this.searchDeviceWorker_.Timeout = app_.Timeout * 1000;

      this.checkVersionWorker_ = new ADBWorker();
      this.checkVersionWorker_.OutputCallBack += this.show_status;
      this.checkVersionWorker_.WorkerSupportsCancellation = true;
      this.checkVersionWorker_.IsUsingKillServer = true;
      this.checkVersionWorker_.SuccessCallback += this.success_action_check_version;
      this.checkVersionWorker_.Timeout = app_.Timeout * 1000;

      this.installWorker_ = new ADBWorker();
      this.installWorker_.WorkerSupportsCancellation = true;
      this.installWorker_.OutputCallBack += this.show_status;
      this.installWorker_.SuccessCallback += this.success_action_install;
      this.installWorker_.IsUsingKillServer = true;
      this.installWorker_.Timeout = app_.Timeout * 1000;

      this.launchAppWorker_ = new ADBWorker();
      this.launchAppWorker_.WorkerSupportsCancellation = true;
      this.launchAppWorker_.OutputCallBack += this.show_status;
      this.launchAppWorker_.SuccessCallback += this.success_action_launchApp;
      this.launchAppWorker_.Timeout = app_.Timeout * 1000;
      
      this.checkProductWorker_ = new ADBWorker();
      this.checkProductWorker_.WorkerSupportsCancellation = true;
      this.checkProductWorker_.OutputCallBack += this.show_status;
      this.checkProductWorker_.SuccessCallback += this.success_action_checkproduct;
      this.checkProductWorker_.WaitTime = 500;
      this.checkProductWorker_.Timeout = app_.Timeout * 1000;
      
      this.unInstallWorker_ = new ADBWorker();
      this.unInstallWorker_.WorkerSupportsCancellation = true;
      this.unInstallWorker_.OutputCallBack += this.show_status;
      this.unInstallWorker_.SuccessCallback += this.success_action_unInstall;
      this.unInstallWorker_.Timeout = 10000;

      // Cancel stays hidden from the start; the step callbacks and show_cancel_status also keep it
      // hidden.
      this.buttonCancel.Visibility = System.Windows.Visibility.Hidden;

      this.textBlock_CheckDetail.MouseEnter += textBlock_CheckDetail_MouseEnter;
      this.textBlock_CheckDetail.MouseLeave += textBlock_CheckDetail_MouseLeave;

      this.Left = app_.GlobalWindowLeft;
      this.Top = app_.GlobalWindowTop;

      MouseLeftButtonDown += app_.OnMouseLeftButtonDown;
      MouseLeftButtonUp += app_.OnMouseLeftButtonUp;
    }

    /// <summary>
    /// Hand cursor while over the detail link; MouseLeave clears the override, and OnClosed clears
    /// it too for the case where the click closes the window.
    /// </summary>
    void textBlock_CheckDetail_MouseEnter(object sender, MouseEventArgs e)
    {
      Mouse.OverrideCursor = Cursors.Hand;
    }

    void textBlock_CheckDetail_MouseLeave(object sender, MouseEventArgs e)
    {
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// ウィンドウが閉じられたとき
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosed(EventArgs e)
    {
      // Each worker is cancelled, disposed and set to null, so a callback that finishes after
      // closing finds no worker to start.
      if (installWorker_ != null)
      {
        this.installWorker_.CancelAsync();
        this.installWorker_.Dispose();
        this.installWorker_ = null;
      }

      if (this.launchAppWorker_ != null)
      {
        this.launchAppWorker_.CancelAsync();
        this.launchAppWorker_.Dispose();
        this.launchAppWorker_ = null;
      }

      if (this.searchDeviceWorker_ != null)
      {
        this.searchDeviceWorker_.CancelAsync();
        this.searchDeviceWorker_.Dispose();
        this.searchDeviceWorker_ = null;
      }
      
      if (this.checkVersionWorker_ != null)
      {
        this.checkVersionWorker_.CancelAsync();
        this.checkVersionWorker_.Dispose();
        this.checkVersionWorker_ = null;
      }

      if (this.unInstallWorker_ != null)
      {
        this.unInstallWorker_.CancelAsync();
        this.unInstallWorker_.Dispose();
        this.unInstallWorker_ = null;
      }

      if (this.checkProductWorker_ != null)
      {
        this.checkProductWorker_.CancelAsync();
        this.checkProductWorker_.Dispose();
        this.checkProductWorker_ = null;
      }

      // The guide window handed in through PreviousWindow is closed along with this one.
      if (this.previousWindow_ != null)
      {
        previousWindow_.Close();
        this.previousWindow_ = null;
      }
      MouseLeftButtonDown -= app_.OnMouseLeftButtonDown;
      MouseLeftButtonUp -= app_.OnMouseLeftButtonUp;
      // A click on the detail link closes this window under the pointer, and no MouseLeave follows.
      Mouse.OverrideCursor = null;

      base.OnClosed(e);
    }

    /// <summary>
    /// ウィンドウが表示開始
    /// </summary>
    public override void EndInit()
    {
      base.EndInit();

      // 表示完了後に開始したいのでベギニングに細工
      System.Action start = new System.Action(() =>
      {
        // Runs on the UI thread through Dispatcher.Invoke below, since start_process changes
        // controls.
        start_process();
      });
      // A one-second sleep on a separate thread delays the first device search until the window is
      // shown, without blocking the UI thread.
      System.Threading.Thread t = new Thread(
        new ThreadStart(() =>
        {
          this.installState_ = InstallState.BEGINNING;
          Thread.Sleep(1000);
          this.Dispatcher.Invoke(start, null);
        })
      );
      // A background thread does not keep the process alive if the app exits during that second.
      t.IsBackground = true;
      t.Start();
    }

    /// <summary>
    /// ステータスを表示
    /// </summary>
    /// <param name="block"></param>
    /// <param name="message"></param>
    private void show_status(System.Windows.Controls.TextBlock block, string message)
    {
      // Dispatcher.Invoke blocks until the text is set on the UI thread, so worker threads can
      // call this safely. The lambda writes the captured message and ignores its argument.
      System.Action<string> action = new Action<string>((x) =>
      {
        block.Text = message;
      });
      Dispatcher.Invoke(action, message);
    }

    private void show_status(string message)
    {
      this.show_status(this.textBlock_Status, message);
    }

    /// <summary>
    /// 検索結果
    /// </summary>
    private void success_action_search(object result)
    {
      // Reads "adb devices" output. Only the text between the "List of devices attached" header
      // and the last ">exit" is checked, so the header's own word "devices" cannot count as a
      // device.
      string commandResult = (string)result;

      string DEVICES = "List of devices attached";
      string EXIT = ">exit";
      bool isAttachedDevice = false;
      bool isOfflineDevice = false;
      int indexOfDevice = commandResult.IndexOf(DEVICES);
      int indexOfEnd = commandResult.LastIndexOf(EXIT);
      if ((indexOfDevice != -1) && (indexOfEnd != -1) && (indexOfDevice < indexOfEnd))
      {
        string deviceResult = commandResult.Substring(DEVICES.Length + indexOfDevice, indexOfEnd - (indexOfDevice + DEVICES.Length));
        // "offline" is tested first, so any offline entry wins even if another entry reads
        // "device". An entry with neither word counts as no device.
        if (deviceResult.Contains("offline"))
        {// だめ
          isOfflineDevice = true;
        }
        else if (deviceResult.Contains("device"))
        {// はい
          isAttachedDevice = true;
        }
      }
      // The spinner keeps running only on the attached path, where the next worker continues the
      // sequence.
      if (!isAttachedDevice)
      {
        WaitAnimation_.stop();
        WaitAnimation_.Visibility = Visibility.Hidden;
      }

      if (isAttachedDevice)
      {
        // After a short pause, FIND_DEVICE is recorded (in that state Exit quits the app) and the
        // full getprop dump goes to success_action_checkproduct.
        System.Threading.Thread.Sleep(300);
        this.installState_ = InstallState.FIND_DEVICE;

        // Install processに移動
        string command = string.Format("{0} shell getprop", this.adbCommandBegin);
        checkProductWorker_.RunWorkerAsync(command);
        return;
      }

      // Both failure branches show the OK button, which reruns start_process, and the detail link,
      // which goes to the setting window.
      if (isOfflineDevice)
      {
        this.show_status("Abnormal device link, please check USB port");
        this.textBlock_CheckDetail.Visibility = Visibility.Visible;
        this.buttonOk.Visibility = Visibility.Visible;
        this.buttonCancel.Visibility = Visibility.Hidden;
      }
      else
      {
        this.show_status(Properties.Resources.S_1_5_1_1);
        this.textBlock_CheckDetail.Visibility = Visibility.Visible;
        this.buttonOk.Visibility = Visibility.Visible;
        this.buttonCancel.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// APP削除の結果
    /// </summary>
    /// <param name="result"></param>
    private void success_action_unInstall(object result)
    {
      // Finds the echoed uninstall command in the output and cuts the reply up to the next
      // occurrence of ADBPath, the next echoed command line. Either "Success" or "Failure" lets
      // the install go ahead, so a device without the package still gets it installed.
      string commandResult = (string)result;

      bool isSuccess = false;
      string pattern = @"(Success|Failure)";
      string cmdUninstall = string.Format("{0} uninstall {1}", adbCommandBegin, app_.Package);
      int indexUninstall = commandResult.IndexOf(cmdUninstall);
      int iIndexEnd = commandResult.IndexOf(app_.ADBPath, indexUninstall + cmdUninstall.Length);
      if (iIndexEnd != -1)
      {
        string reply = commandResult.Substring(indexUninstall, iIndexEnd - indexUninstall);
        if (Regex.IsMatch(reply, pattern))
        {
          Match m = Regex.Match(reply, pattern);
          switch (m.Value.ToLower())
          {
            case "success":
            case "failure":
              isSuccess = true;
              break;
            default:
              break;
          }
          if (!isSuccess)
          {
            this.show_status("USB cable is not connected");
          }
        }
      }
      this.WaitAnimation_.stop();
      this.WaitAnimation_.Visibility = Visibility.Hidden;
      if (isSuccess)
      {
        this.start_install();
      }
      else
      {
        this.show_status(Properties.Resources.S_1_5_1_1);

        this.textBlock_CheckDetail.Visibility = Visibility.Visible;
        this.buttonOk.Visibility = Visibility.Visible;
        this.buttonCancel.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Productチェック
    /// </summary>
    /// <param name="result"></param>
    private void success_action_checkproduct(object result)
    {
      // Accepts only the three listed models, compared after trimming and upper-casing. For
      // example, " Galaxy Nexus" becomes "GALAXY NEXUS", which matches.
      string resultCommand = (string)result;
      Logger.log_info(resultCommand, this.Name, "success_action_checkproduct");
      bool isSuccess = false;

      if (Regex.IsMatch(resultCommand, productPattern_))
      {
        Match m = Regex.Match(resultCommand, productPattern_);
        string product = m.Groups[productTag_].Value;
        switch (product.Trim().ToUpper())
        {
          case "PADFONE":
          case "GALAXY NEXUS":
          case "ME171":
            isSuccess = true;
            Logger.log_trace(product, this.Name, "success_action_checkproduct");
            break;
          default:
            isSuccess = false;
            break;
        }
      }
      if (isSuccess == false)
      {
        this.WaitAnimation_.stop();
        this.WaitAnimation_.Visibility = Visibility.Hidden;
      }
      // An accepted model moves on to uninstalling the package before the install.
      if (isSuccess)
      {
        string command1 = string.Format("{0} uninstall {1}", this.adbCommandBegin, app_.Package);
        this.unInstallWorker_.RunWorkerAsync(command1);
      }
      else
      {
        // An unsupported model leaves only the Exit button; with installState_ at FIND_DEVICE,
        // Exit quits the app.
        this.show_status(Properties.Resources.S_1_3_6);
        this.buttonOk.Visibility = Visibility.Hidden;
        this.buttonCancel.Visibility = Visibility.Hidden;
        this.buttonExit.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Version関連
    /// </summary>
    /// <param name="result"></param>
    private void success_action_check_version(object result)
    {
      // Runs only after an install fails with INSTALL_FAILED_OLDER_SDK. It parses the release
      // number from the getprop output, then shows the install error message with Yes/No so the
      // user can retry or cancel.
      string commandResult = (string)result;
      string check = "* daemon started successfully *";
      // If the daemon banner is missing, IndexOf gives -1, so adding one starts the search at 0
      // and covers the whole output.
      int indexOfVersion = commandResult.IndexOf(check) + 1;
      string versionText = commandResult.Substring(indexOfVersion);
      double androidVersion = double.NaN;
      if (Regex.IsMatch(versionText, versionPattern_))
      {
        Match matchResult = Regex.Match(versionText, versionPattern_);
        double.TryParse(matchResult.Value, out androidVersion);
      }
      string displayMessage = string.Empty;

      if (double.IsNaN(androidVersion) == true)
      {
        displayMessage = Properties.Resources.S_1_6_1_1;
      }
      else
      {
        displayMessage = Properties.Resources.S_1_6_1_1;
      }

      this.show_status(Properties.Resources.S_1_8_1_1);
      this.show_status(this.textBlock_InstallError, displayMessage);

      this.buttonNo.Visibility = Visibility.Visible;
      this.buttonYes.Visibility = Visibility.Visible;
      this.buttonCancel.Visibility = Visibility.Hidden;
      this.WaitAnimation_.stop();
      this.WaitAnimation_.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// インストーと結果
    /// </summary>
    /// <param name="result"></param>
    private void success_action_install(object result)
    {
      // 結果把握
      string commandResult = (string)result;
      Logger.log_trace(commandResult, this.Name, "success_action_install");
      // Any "Success" in the output counts as installed; after a 1.5 second pause the completion
      // window opens and this one closes, which disposes the workers.
      if (commandResult.Contains("Success"))
      {
        System.Threading.Thread.Sleep(1500);

        CompleteWindow2 complete = new CompleteWindow2();
        // start the complete window
        complete.Show();

        // close current window
        this.Close();

        return;
      }

      string errorDetail = "Unknown Error";
      // The failure reason is taken from "Failure [...]"; without a match the text stays "Unknown
      // Error".
      Match match = Regex.Match(commandResult, install_error_pattern_);
      if (match.Success == true)
      {
        errorDetail = match.Groups[errorMsg_].Value;

        switch (errorDetail.ToUpper())
        {
          // Too old an Android release starts the version query instead of showing the error here;
          // success_action_check_version then shows the message.
          case "INSTALL_FAILED_OLDER_SDK":
            {
              string command1 = string.Format("{0} shell getprop ro.build.version.release", this.adbCommandBegin);
              this.checkVersionWorker_.RunWorkerAsync(command1);

              return;
            }

          default:
            break;
        }
      }
      else
      {
        errorDetail = "Unknown Error";
      }
      // Yes retries start_install, since installState_ is CHECK_PRODUCT_OK here; No opens the exit
      // prompt.
      this.show_status(Properties.Resources.S_1_8_1_1);
      this.show_status(this.textBlock_InstallError, errorDetail);

      this.buttonNo.Visibility = Visibility.Visible;
      this.buttonYes.Visibility = Visibility.Visible;
      this.buttonCancel.Visibility = Visibility.Hidden;
      this.WaitAnimation_.stop();
      this.WaitAnimation_.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// アプリ始まり
    /// </summary>
    /// <param name="result"></param>
    private void success_action_launchApp(object result)
      {
      // Treats "Starting: Intent" anywhere in the output, in any case, as a successful launch. On
      // failure it shows the raw adb output after a fixed message.
      bool isSuccess = false;
      // 結果把握
      string commandResult = (string)result;
      string success = "Starting: Intent";
      if (Regex.IsMatch(commandResult, success, RegexOptions.IgnoreCase))
      {
        isSuccess = true;
      }
      else
      {
        string errMsg = "Auto Launching Instant Connect failed" + "\r\n" + commandResult;
        show_status(errMsg);
        WaitAnimation_.stop();
        WaitAnimation_.Visibility = Visibility.Hidden;
      }
      if (isSuccess)
      {
        CompleteWindow2 complete = new CompleteWindow2();
        // start the complete window
        complete.Show();
        // wait 1.5 sec
        System.Threading.Thread.Sleep(1500);
        // close current window
        this.Close();
      }
    }

    /// <summary>
    /// 処理の開始
    /// </summary>
    private void start_process()
    {
      // Also used by the OK button to retry, so it resets isCancel_, the state, every choice
      // button and the error text before listing devices again.
      this.show_status("Connecting .... ");
      isCancel_ = false;
      this.installState_=InstallState.BEGINNING;
      this.textBlock_CheckDetail.Visibility = System.Windows.Visibility.Hidden;

      this.buttonNo.Visibility = System.Windows.Visibility.Hidden;
      this.buttonYes.Visibility = System.Windows.Visibility.Hidden;
      this.buttonExit.Visibility = System.Windows.Visibility.Hidden;
      this.buttonOk.Visibility = System.Windows.Visibility.Hidden;
      string command = string.Format("{0} devices", this.adbCommandBegin);
      this.searchDeviceWorker_.RunWorkerAsync(command);
      //Run Process
      this.WaitAnimation_.start();
      this.WaitAnimation_.Visibility = Visibility.Visible;
      textBlock_InstallError.Text = string.Empty;
    }

    private void start_install()
    {
      this.WaitAnimation_.start();
      this.WaitAnimation_.Visibility = Visibility.Visible;

      this.textBlock_CheckDetail.Visibility = System.Windows.Visibility.Hidden;
      this.buttonOk.Visibility = System.Windows.Visibility.Hidden;
      this.buttonNo.Visibility = System.Windows.Visibility.Hidden;
      this.buttonYes.Visibility = System.Windows.Visibility.Hidden;
      this.textBlock_InstallError.Text = string.Empty;

      this.show_status(Properties.Resources.S_1_7_1_1);

      // CHECK_PRODUCT_OK is recorded before the install runs, so a failed install lets Yes retry
      // and No prompt.
      this.installState_ = InstallState.CHECK_PRODUCT_OK;
      string currentDir = Environment.CurrentDirectory;
      // The APK is looked up by a fixed file name in the process's current directory, not the
      // executable's folder; install -r replaces an installed copy.
      string APK_PATH = System.IO.Path.Combine(currentDir, "Instant Connect.apk");
      string command1 = string.Format("{0} install -r \"{1}\"", this.adbCommandBegin, APK_PATH);
      this.installWorker_.RunWorkerAsync(command1);
    }

    private void show_cancel_status()
    {
      // Stops the spinner and shows only Yes and No. With isCancel_ set, Yes shuts the app down
      // and No goes back to the setting window. A worker still running is not cancelled here.
      this.show_status("The installation is not yet complete. Are you sure you want to exit?");
      this.buttonNo.IsEnabled = true;
      this.buttonYes.IsEnabled = true;

      this.WaitAnimation_.stop();
      this.WaitAnimation_.Visibility = Visibility.Hidden;
      this.buttonCancel.Visibility = Visibility.Hidden;
      this.buttonYes.Visibility = Visibility.Visible;
      this.buttonNo.Visibility = Visibility.Visible;
      this.textBlock_CheckDetail.Visibility = System.Windows.Visibility.Hidden;
      this.buttonExit.Visibility = System.Windows.Visibility.Hidden;
      this.buttonOk.Visibility = System.Windows.Visibility.Hidden;
      this.textBlock_InstallError.Text = string.Empty;
      isCancel_ = true;
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      this.show_cancel_status();
    }

    private void buttonYes_Click(object sender, RoutedEventArgs e)
    {
      // The exit prompt takes priority; otherwise Yes means retry only after a failed install.
      if (this.isCancel_)
      {
        this.quit_app();
        return;
      }
      switch (installState_)
      {
        case InstallState.CHECK_PRODUCT_OK:
          this.start_install();
          break;
        default:
          break;
      }
    }

    private void buttonNo_Click(object sender, RoutedEventArgs e)
    {
      // No at the exit prompt returns to setting; after a failed install it opens the exit prompt.
      if (this.isCancel_)
      {
        this.go_to_setting_window();
        return;
      }
      switch (installState_)
      {
        case InstallState.CHECK_PRODUCT_OK:
          this.show_cancel_status();
          break;
        default:
          break;
      }
    }

    private void buttonClose_Click(object sender, RoutedEventArgs e)
    {
      this.go_to_setting_window();
    }
    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      this.start_process();
    }

    /// <summary>
    /// If the app has no setting window, nothing happens and this window stays open. Otherwise it
    /// is placed at the shared position, shown, and this window closes.
    /// </summary>
    private void go_to_setting_window()
    {
      var setting = this.app_.SettingGuideWindow;
      if (setting != null)
      {
        setting.SetImage(1);
        setting.Top = this.app_.GlobalWindowTop;
        setting.Left = this.app_.GlobalWindowLeft;
        setting.Show();
        this.Close();
      }
    }

    /// <summary>
    /// Close runs OnClosed first, which cancels the workers and closes PreviousWindow, before the
    /// app shuts down.
    /// </summary>
    private void quit_app()
    {
      this.Close();
      this.app_.SettingGuideWindow.PreviousWindow = null;
      this.app_.Shutdown();
    }

    private void buttonExit_Click(object sender, RoutedEventArgs e)
    {
      //中止、キャンセルの場合は処理
      switch (installState_)
      {
        // During the install phase Exit asks first; after the model check rejects the device it
        // quits at once.
        case InstallState.CHECK_PRODUCT_OK:
          show_cancel_status();
          break;

        case InstallState.FIND_DEVICE:
          quit_app();
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Clicking the detail link returns to the setting window.
    /// </summary>
    private void textBlock_CheckDetail_LButtonDown(object sender, MouseButtonEventArgs e)
    {
      go_to_setting_window();
    }
  }
}
