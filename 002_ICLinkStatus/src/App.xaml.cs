/*
 * Tracks two links for this app: a Wi-Fi connection to the SSID named in ssid.txt, and an Android
 * phone attached by USB. A background thread polls the Wi-Fi state every 2 seconds and pushes
 * changes through callbacks and the connect icon resource. WMI events for USB devices being added
 * or removed drive adb probes. Probe results are parsed from adb output and stored as the current
 * device record, which the removal handler clears. Handlers, the record setter and the
 * window-position setters all share lock(this), and adbCommandBegin must be built before any probe
 * runs.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Management;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;

namespace IC_Link_Status
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Named semaphore held for the whole process. Its name is the assembly name, so a second
        /// launch of the same assembly finds the name already taken.
        /// </summary>
        private static readonly Semaphore singleInstanceWatcher_;
        /// <summary>
        /// True only when this process created the named semaphore, that is, when no other instance
        /// holds it.
        /// </summary>
        private static readonly bool createdNew_;
        /// <summary>
        /// Marker used as the USB model when a probe is not tied to a disk drive, as with the
        /// startup probe. The removal handler checks such records through adb rather than by drive
        /// model.
        /// </summary>
        private static readonly string usbModelWithoutEvent_ = "NONE";

        public string ADBPath
        {
            get
            {
                return adbPath_;
            }
        }

        public int Timeout
        {
            get
            {
                return timeout_;
            }
        }

        public string Package
        {
            get
            {
                return package_;
            }
        }

        public string Activity
        {
            get
            {
                return activity_;
            }
        }

        /// <summary>
        /// Fixed at the current directory when the app starts. It is the folder for adb, ssid.txt,
        /// the Wi-Fi profile files and the log. The adb output parsers also search for it to find
        /// where the device list ends.
        /// </summary>
        private string adbPath_ = Environment.CurrentDirectory;
        /// <summary>
        /// Only read through Timeout; nothing in this class uses it.
        /// </summary>
        private int timeout_ = 90;
        /// <summary>
        /// Exposed with Activity for other code; this class does not use either value.
        /// </summary>
        private string package_ = "com.unknown.iclink";
        private string activity_ = "com.unknown.iclink.IC_LINK";
        /// <summary>
        /// Runs on the polling thread, because the SSID setter is only called from
        /// check_connect_thread_action.
        /// </summary>
        private Action<string> SSIDChangedCallback_ = null;
        public Action<string> SSIDChangedCallback
        {
            get { return this.SSIDChangedCallback_; }
            set { this.SSIDChangedCallback_ = value; }
        }

        private string ssid_ = string.Empty;
        public string SSID
        {
            get
            {
                return this.ssid_;
            }
            set
            {
                // Notifies only on a change. Reading the same SSID every 2 seconds triggers the
                // callback once, on the first change.
                if (this.ssid_ != value)
                {
                    this.ssid_ = value;
                    if (this.SSIDChangedCallback != null)
                    {
                        this.SSIDChangedCallback(value);
                    }
                }
            }
        }

        private ManagementEventWatcher insertWatcher_ = null;
        private ManagementEventWatcher deleteWatcher_ = null;
        /// <summary>
        /// Quoted adb executable path used as the start of every adb command. It is null until
        /// OnStartup builds it.
        /// </summary>
        private string adbCommandBegin = null;

        /// <summary>
        /// Unlike the SSID callback, this one is invoked on every IsConnected assignment, which
        /// means every 2 seconds, even when the value is unchanged.
        /// </summary>
        private Action<bool> connectedStatusChangedCallback_ = null;

        public Action<bool> ConnectedStatusChangedCallback
        {
            get { return this.connectedStatusChangedCallback_; }
            set { this.connectedStatusChangedCallback_ = value; }
        }

        static App()
        {
            // Initial count 0 and maximum 1. The semaphore is never waited on or released here; it
            // exists only to claim the name.
            singleInstanceWatcher_ = new Semaphore(0, 1, Assembly.GetExecutingAssembly().GetName().Name, out createdNew_);
            if (!createdNew_)
            {
                // Runs in the static constructor, so a second instance ends before any window or
                // thread is created.
                Environment.Exit(-1);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before base.OnStartup so the base startup loads MainWindow.xaml as the main
            // window.
            this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

            this.isConnected_ = false;

            base.OnStartup(e);

            // Background thread, so the Wi-Fi polling loop cannot keep the process alive after the
            // app exits.
            this.thread_ = new Thread(this.check_connect_thread_action);
            this.thread_.IsBackground = true;
            this.thread_.Start();

            // The path is quoted so that a directory with spaces survives cmd parsing. For
            // example, "C:\My Tools" becomes "\"C:\My Tools\adb\"". It must be set before the
            // probe thread started below and before the first insert event.
            this.adbCommandBegin = string.Format("\"{0}\\adb\"", this.ADBPath);

            //ADB device 
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            // Requests the privileges enabled on the WMI connection for these event queries.
            scope.Options.EnablePrivileges = true;
            try
            {
                WqlEventQuery query2 =  new WqlEventQuery();
                query2.EventClassName = "__InstanceCreationEvent";
                // WMI polls for new instances once per second, so an insert event can arrive up to
                // a second after the device appears.
                query2.WithinInterval = new TimeSpan(0, 0, 1);
                // An instance of this association class appears for each device attached to a USB
                // controller. One plugged phone can therefore raise several events.
                query2.Condition =  @"TargetInstance ISA 'Win32_USBControllerdevice'";
                this.insertWatcher_ = new ManagementEventWatcher(scope, query2);
                this.insertWatcher_.EventArrived  += new EventArrivedEventHandler(this.WaitForInsertUSBEvent);
                this.insertWatcher_.Start();
            }
            catch (ManagementException managementException)
            {
                // Failure is only logged. Without this watcher, detection relies on the startup
                // probe below.
                LogWriter<App>.log_error(managementException.Message, -1, "OnStartup");
            }

            ManagementScope scope2 = new ManagementScope(@"root\CIMV2");
            scope2.Options.EnablePrivileges = true;
            try
            {
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                query.WithinInterval = new TimeSpan(0, 0, 1);
                query.Condition =  @"TargetInstance ISA 'Win32_USBControllerdevice'";
                this.deleteWatcher_ = new ManagementEventWatcher(scope2, query);
                this.deleteWatcher_.EventArrived += new EventArrivedEventHandler(this.WaitForRemoveUSBEvent);
                this.deleteWatcher_.Start();
            }
            catch (ManagementException managementException)
            {
                LogWriter<App>.log_error(managementException.Message, -2, "OnStartup");
            }

            // One probe at startup, tagged with the "NONE" marker, so a phone already plugged in
            // before launch is found without an insert event.
            Thread thread = new Thread(this.detect_usb_is_android_device);
            thread.IsBackground = true;
            thread.Start(App.usbModelWithoutEvent_);

            //log
            Logger.init("InstantConnect", this.ADBPath);
            Logger.enable(1);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Flag read by the polling loop after each 2-second wait.
            this.isQuitThread_ = true;
            if (this.insertWatcher_ != null)
            {
                // Each watcher is stopped before it is disposed, and the field is nulled so this
                // cleanup runs once.
                this.insertWatcher_.Stop();
                this.insertWatcher_.Dispose();
                this.insertWatcher_ = null;
            }
            if (this.deleteWatcher_ != null)
            {
                this.deleteWatcher_.Stop();
                this.deleteWatcher_.Dispose();
                this.deleteWatcher_ = null;
            }

            Logger.close();
            base.OnExit(e);
        }

        private bool isConnected_ = false;

        public bool IsConnected
        {
            get
            {
                return this.isConnected_;
            }
            set
            {
                // Icon update and minimizing happen only on a real change. The callback below runs
                // on every assignment.
                if ( this.isConnected_ != value)
                {
                    this.isConnected_ = value;
                    this.SetConnectedIcon(this.isConnected_);
                    if (value)
                    {
                        // The setter runs on the polling thread, so MainWindow is reached through
                        // the Dispatcher. The window is minimized each time the link becomes
                        // connected.
                        this.Dispatcher.Invoke(new Action(() => { this.MainWindow.WindowState = WindowState.Minimized; }), null);
                    }
                }
                if (this.connectedStatusChangedCallback_ != null)
                {
                    this.connectedStatusChangedCallback_(value);
                }
            }
        }

        /// <summary>
        /// WiFi check
        /// </summary>
        private Thread thread_ = null;
        /// <summary>
        /// Set by OnExit. The polling loop ends at its next wake-up.
        /// </summary>
        private bool isQuitThread_ = false;
        private void check_connect_thread_action()
        {
            // Nothing ever signals this event, so WaitOne(2000) acts as a 2-second sleep between
            // polls.
            AutoResetEvent waiting = new AutoResetEvent(false);
            while (isQuitThread_ == false)
            {
                // Any failure in reading the SSID or checking the link is swallowed, so polling
                // continues and the previous state stays as it was.
                try
                {
                    this.SSID = get_ssid();
                    // An empty SSID (ssid.txt missing or blank) gives false without calling
                    // WifiHelper.
                    this.IsConnected = !string.IsNullOrEmpty(this.SSID) &&
                                        WifiHelper.check_connected_with_specific_ssid(this.SSID);
                }
                catch
                {
                }
                waiting.WaitOne(2000);
            }
            if (waiting != null)
            {             
                waiting.Close();
                waiting = null;
            }
        }

        private void SetConnectedIcon_imp(bool connected)
        {
            try
            {
                if (connected)
                {
                    // Points the ConnectStateIcon key at one of two existing resources. A missing
                    // key or a failed assignment is ignored.
                    this.Resources["ConnectStateIcon"] = this.Resources["ConnectedIcon"];
                }
                else
                {
                    this.Resources["ConnectStateIcon"] = this.Resources["UnConnectedIcon"];
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marshals the icon change to the UI thread. Invoke is synchronous, so the polling thread
        /// waits until the resource is replaced.
        /// </summary>
        private void SetConnectedIcon(bool connected)
        {
            Action<bool> action = new Action<bool>(this.SetConnectedIcon_imp);
            try
            {
                if (this.Dispatcher != null)
                {
                    this.Dispatcher.Invoke(action, new object[] { connected });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Current Android device record. successCallback sets it after a probe, and the USB
        /// removal handler clears it.
        /// </summary>
        private AndroidDeviceInfo currentDeviceInfo_ = null;
        public AndroidDeviceInfo CurrentDeviceInfo
        {
            get
            {
                return this.currentDeviceInfo_;
            }
            set
            {
                //thread-safe
                lock (this)
                {
                    this.currentDeviceInfo_ = value;
                }
            }
        }

        public bool IsAndroidDeviceConnected
        {
            // True as soon as any device record exists, whatever its Status.
            get { return !(null == this.currentDeviceInfo_); }
        }

        public void WaitForInsertUSBEvent(object sender, EventArrivedEventArgs e)
        {
            // Only WMI watchers are handled, because the watcher is stopped and restarted below.
            ManagementEventWatcher watcher = sender as ManagementEventWatcher;
            if (null == watcher)
            {
                return;
            }

            //lock
            lock (this)
            {
                try
                {
                    // The watcher is stopped while drives are scanned, so events raised during the
                    // scan do not queue more handlers. It is restarted after the scan.
                    watcher.Stop();
                    // Scans every disk drive, not only the new device, and starts one probe per
                    // drive. With two drives listed, two adb probes run.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        // A drive without a model gives an empty string. The marker then becomes
                        // "====USBModel=====", which usbModelPattern cannot match, so that probe
                        // never records a device.
                        string deviceModel = drive["Model"] == null ? string.Empty : drive["Model"].ToString();
                        // Each iteration captures its own deviceModel, so every probe thread gets
                        // the model of its own drive.
                        Action act = new Action( () => { 
                            Thread thread = new Thread(this.detect_usb_is_android_device);
                            thread.IsBackground = true;
                            thread.Start(deviceModel);
                        });
                        // Invoke blocks this handler, still inside lock(this), until the UI thread
                        // has started the probe thread.
                        this.Dispatcher.Invoke(act, null);
                    }
                    watcher.Start();
                }
                catch (Exception exception)
                {
                    LogWriter<App>.log_error(exception.Message, -1, "WaitForInsertUSBEvent");
                }
            }
        }


        public void WaitForRemoveUSBEvent(object sender, EventArrivedEventArgs e)
        {
            ManagementEventWatcher watcher = sender as ManagementEventWatcher;
            if (null == watcher)
            {
                return;
            }

            lock (this)
            {
                // In this handler the restart comes after the catch, so the watcher resumes
                // even when the scan throws.
                watcher.Stop();
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    string disModel;
                    // Set when any listed drive still reports the model of the recorded device.
                    bool isModelListed = false;
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        disModel = drive["Model"] == null ? string.Empty : drive["Model"].ToString();

                        //check null
                        if (null == this.CurrentDeviceInfo)
                        {
                            continue;
                        }

                        // A device recorded from a drive model stays while a drive listed by WMI
                        // still reports that model, and is cleared after the scan otherwise. One
                        // recorded with "NONE" is cleared only when adb no longer reports a device
                        // in the "device" state; when no drives are listed, it stays.
                        if (disModel == this.CurrentDeviceInfo.USBModel)
                        {
                            isModelListed = true;
                        }
                        else if (this.CurrentDeviceInfo.USBModel == App.usbModelWithoutEvent_)
                        {
                            // Runs adb synchronously, once for each drive whose model differs,
                            // until one check reports no connected device. An exception here lands
                            // in the catch below, and the record is kept.
                            if (false == this.check_device_connected())
                            {
                                LogWriter<App>.log_info(
                                                        string.Format("Remove Android device {0} with USBModel : {1}",
                                                        this.CurrentDeviceInfo.ProductTag, this.CurrentDeviceInfo.USBModel),
                                                        "WaitForRemoveUSBEvent"
                                                        );
                                this.CurrentDeviceInfo = null;
                            }
                        }
                    }
                    // Example: the record holds model "XYZ Android", and the drives now list only
                    // "Disk A". The flag stays false, so the record is cleared.
                    if (!isModelListed && null != this.CurrentDeviceInfo && this.CurrentDeviceInfo.USBModel != App.usbModelWithoutEvent_)
                    {
                        LogWriter<App>.log_info(
                                                string.Format("Remove Android device {0} with USBModel : {1}", 
                                                this.CurrentDeviceInfo.ProductTag,  this.CurrentDeviceInfo.USBModel),
                                                "WaitForRemoveUSBEvent"
                                                );
                        this.CurrentDeviceInfo = null;
                    }
                }
                catch (Exception exception)
                {
                    LogWriter<App>.log_error(exception.Message, -1, "WaitForRemoveUSBEvent");
                }
                watcher.Start();
            }
        }

        /// <summary>
        /// Runs "adb devices" through cmd and returns true only when the first device line found
        /// has the status "device". Failures inside the process run are rethrown to the caller.
        /// </summary>
        public bool check_device_connected()
        {
            Process cmd = new Process();
            cmd.StartInfo.FileName = "cmd.exe";
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.RedirectStandardInput = true;
            cmd.StartInfo.RedirectStandardOutput = true;
            cmd.StartInfo.RedirectStandardError = true;
            cmd.StartInfo.CreateNoWindow = true;

            var output = new StringBuilder();
            var error = new StringBuilder();
            // Each handle is signalled when its stream ends, which is the callback with null Data.
            var outputWaitHandle = new AutoResetEvent(false);
            var errorWaitHandle = new AutoResetEvent(false);
            // The callback captures the variable, not the handle. After the finally block sets the
            // variable to null, a late end-of-stream callback skips Set, and the try/catch covers
            // a handle already closed.
            Action<Object, DataReceivedEventArgs> OutputOnAct = (object x, DataReceivedEventArgs e) =>
            {
                if (e.Data == null)
                {
                    try
                    {
                        if (null != outputWaitHandle)
                        {
                            outputWaitHandle.Set();
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    output.AppendLine(e.Data);
                }
            };
            Action<Object, DataReceivedEventArgs> ErrorOnAct = (object sender, DataReceivedEventArgs e) =>
            {
                if (e.Data == null)
                {
                    try
                    {
                        if (null != errorWaitHandle)
                        {
                            errorWaitHandle.Set();
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    error.AppendLine(e.Data);
                }
            };
            DataReceivedEventHandler OutputOn = new DataReceivedEventHandler(OutputOnAct);
            DataReceivedEventHandler ErrorOn = new DataReceivedEventHandler(ErrorOnAct);

            cmd.OutputDataReceived += OutputOn;
            cmd.ErrorDataReceived += ErrorOn;

            // The quoted path lets cmd run adb from a folder whose name has spaces.
            var command = string.Format("{0} devices", this.adbCommandBegin);
            try
            {
                cmd.Start();
                // AutoFlush sends each line to cmd at once, so the command runs before "exit" is
                // written.
                cmd.StandardInput.AutoFlush = true;
                cmd.StandardInput.WriteLine(command);
                cmd.BeginOutputReadLine();
                cmd.BeginErrorReadLine();

                // "exit" makes cmd end after adb has run. WaitForExit bounds the wait at 3000 ms;
                // once cmd has exited, the last lines are given up to 1000 ms to arrive. A cmd
                // still running then is ended with what it started.
                cmd.StandardInput.WriteLine("exit");
                if (cmd.WaitForExit(3000))
                {
                    outputWaitHandle.WaitOne(1000);
                }
                else
                {
                    // Ends cmd together with its child processes, which includes a hung adb.
                    cmd.Kill(true);
                }
            }
            catch (Exception e)
            {
                // Rethrows to the caller. The removal handler catches it and logs it.
                throw e;
            }
            finally
            {
                // Handlers are detached before the handles are closed, so output arriving late
                // cannot reach disposed objects.
                cmd.ErrorDataReceived -= ErrorOn;
                cmd.OutputDataReceived -= OutputOn;
                outputWaitHandle.Close();
                outputWaitHandle = null;
                errorWaitHandle.Close();
                errorWaitHandle = null;
                if (null != cmd)
                {
                    cmd.Close();
                    cmd = null;
                }
            }

            // Example: "...adb\" devices\r\nList of devices
            // attached\r\n0123ABCD\tdevice\r\n\r\nC:\Tools>exit" gives "0123ABCD\tdevice", where
            // C:\Tools stands for ADBPath. The search starts after the header, so the echoed
            // command line is excluded. Its "adb devices" text would otherwise match
            // devicePattern_ as device "adb".
            var result = output.ToString();
            var patternBegin = "List of devices attached";
            var indexBegin = result.IndexOf(patternBegin);
            if (indexBegin == -1)
            {
                Logger.log_info(
                    "[adb device] execute adb failed",
                    typeof(App).Name,
                    "check_device_connected"
                );
                return false;
            }

            indexBegin += patternBegin.Length;
            // The device list ends where ADBPath next appears, that is, in the cmd prompt echoed
            // after adb finishes.
            var indexEnd = result.IndexOf(this.ADBPath, indexBegin);
            var deviceAndStatus = result.Substring(indexBegin, (indexEnd - indexBegin)).Trim();
            if (string.IsNullOrEmpty(deviceAndStatus))
            {
                return false;
            }

            if (!Regex.IsMatch(deviceAndStatus, App.devicePattern_))
            {
                LogWriter<App>.log_info(
                            "[adb device] no device detect",
                            "check_device_connected");
                return false;
            }

            Match match = Regex.Match(deviceAndStatus, App.devicePattern_);
            // Only the first match counts. With several devices attached, the status of the first
            // one decides the result.
            string status = match.Groups[App.status_].Value;

            // "0123ABCD\tunauthorized" never reaches this switch, because it fails the pattern
            // above. "offline" returns false.
            switch (status.ToLower())
            {
                case "device":
                    return true;
                default:
                    return false;
            }
        }

        private static string device_ = "Device";
        private static string status_ = "Status";
        /// <summary>
        /// Matches a run of word characters, optional whitespace, then "device" or "offline". Any
        /// other adb state, such as "unauthorized", does not match.
        /// </summary>
        private static string devicePattern_ = @"(?<" + device_ + ">[\\w]+)\\s*(?<" + status_ + ">(device|offline))";

        private static string productTag_ = "Product";
        /// <summary>
        /// Reads the value of a getprop line. For example, "[ro.product.model]: [ME171]" gives
        /// "ME171".
        /// </summary>
        private static string productPattern_ = @"\[ro.product.model\]\s*:\s*\[(?<" + productTag_ + ">[^\\]]+)\\]";

        private static string usbModel_ = "USBMODEL";
        /// <summary>
        /// This pattern reads back the marker built as the third entry of commands. For example,
        /// "====USBModel=NONE====" gives "NONE". A model that contains '=' does not match.
        /// </summary>
        private static string usbModelPattern = @"====USBModel=(?<" + usbModel_ + ">[^=]+)====";

        /// <summary>
        /// The model travels inside the command array and comes back in the report, so concurrent
        /// probes do not share state. Only the report handed to successCallback is used from here.
        /// </summary>
        private void detect_usb_is_android_device(object data)
        {
            string deviceDescription = (string)data;
            string[] commands = new string[] {
                string.Format("{0} devices", this.adbCommandBegin),
                string.Format("{0} shell getprop", this.adbCommandBegin),
                string.Format("====USBModel={0}====", deviceDescription.Trim())
            };
            ADBWorker2 work = new ADBWorker2();
            work.WorkerSupportsCancellation = true;
            work.Timeout = 10000;
            work.WaitTime = 0;
            work.SuccessCallback += this.successCallback;
            work.RunWorkerAsync(commands);
        }

        /// <summary>
        /// Parses the probe report the same way check_device_connected parses its output. On status
        /// "device", it takes the product model and the USB marker from the text after the device
        /// list, then records the device.
        /// </summary>
        private void successCallback(object result)
        {
            string report = (string)result;
            var patternBegin = "List of devices attached";
            var indexBegin = report.IndexOf(patternBegin);
            if (indexBegin == -1)
            {
                Logger.log_info(
                    "[adb device] execute adb failed",
                    typeof(App).Name,
                    "successCallback"
                );
                return;
            }

            indexBegin += patternBegin.Length;
            // As in check_device_connected, the device list ends at the next occurrence of
            // ADBPath.
            var indexEnd = report.IndexOf(this.ADBPath, indexBegin);
            var deviceAndStatus = report.Substring(indexBegin, (indexEnd - indexBegin)).Trim();
            if (string.IsNullOrEmpty(deviceAndStatus))
            {
                return;
            }

            if (!Regex.IsMatch(deviceAndStatus, App.devicePattern_))
            {
                LogWriter<App>.log_info(
                            "[adb device] no device detect",
                            "successCallback");
                return;
            }

            Match match = Regex.Match(deviceAndStatus, App.devicePattern_);
            string status = match.Groups[status_].Value;

            switch (status.ToLower())
            {
                //手機已插入
                case "device":
                    //get base information
                    string productName = string.Empty,
                        usbModelName = string.Empty,
                        tmpString = report.Substring(indexEnd);
                    // Short-circuit: the marker is read only when the product is on the accepted
                    // list.
                    if (get_product_string(report.Substring(indexEnd), ref productName) &&
                        get_usbModel_string(tmpString, ref usbModelName))
                    {
                        // Replaces any earlier record through the setter's lock. DetectTime is the
                        // local time the report was parsed.
                        this.CurrentDeviceInfo = new AndroidDeviceInfo
                        {
                            ProductTag = productName,
                            USBModel = usbModelName,
                            Status = status,
                            DetectTime = DateTime.Now
                        };
                        LogWriter<App>.log_info(
                            string.Format("Get Android device : {0}", this.CurrentDeviceInfo),
                            "successCallback");
                    }
                    else
                    {
                        LogWriter<App>.log_info("Abnormal device link occurred", "successCallback");
                    }
                    break;
                // An offline phone leaves any existing record unchanged.
                case "offline":
                    //do nothing
                    break;
            }
        }

        /// <summary>
        /// Returns false and leaves usbModel unchanged when no marker is present. Otherwise it
        /// takes the first marker.
        /// </summary>
        private bool get_usbModel_string(string src, ref string usbModel)
        {
            bool result = false;
            if (!Regex.IsMatch(src, App.usbModelPattern))
            {
                return result;
            }
            Match match = Regex.Match(src, App.usbModelPattern);
            usbModel = match.Groups[usbModel_].Value;
            result = true;
            return result;
        }

        private bool get_product_string(string src, ref string productName)
        {
            bool result = false;
            if (!Regex.IsMatch(src, App.productPattern_))
            {
                return result;
            }
            Match match = Regex.Match(src, App.productPattern_);
            string tmpPro = match.Groups[productTag_].Value;
            // Accepts only three models, compared case-insensitively after trimming. productName
            // keeps the original text. For example, "Galaxy Nexus " becomes "GALAXY NEXUS" and
            // matches, while "Pixel" returns false and the link is logged as abnormal.
            switch (tmpPro.Trim().ToUpper())
            {
                case "PADFONE":
                case "GALAXY NEXUS":
                case "ME171":
                    productName = tmpPro;
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Does nothing when already connected. Otherwise it waits under lock(this), then checks
        /// again, because the polling thread may have connected meanwhile. The profile file name
        /// comes from the SSID: "Home" gives "&lt;ADBPath&gt;\Wi-Fi-Home.xml". While it sleeps, the
        /// USB handlers and the device record setter wait on the same lock.
        /// </summary>
        public void force_to_do_connect_event(int timeout)
        {
            if (this.IsConnected == true)
            {
                return;
            }
            //lock
            lock (this)
            {
                if (timeout > 0)
                {
                    Thread.Sleep(timeout);
                }
                if (this.IsConnected == true)
                {
                    return;
                }
                string ssid = get_ssid();
                string filePath = System.IO.Path.Combine(this.ADBPath, string.Format("Wi-Fi-{0}.xml", ssid));
                WifiHelper.connect_by_profile_and_ssid(ssid, filePath);
            }
        }

        /// <summary>
        /// Default wait of 7000 ms before trying the profile connection.
        /// </summary>
        public void force_to_do_connect_event()
        {
            int timeout = 7000;
            force_to_do_connect_event(timeout);
        }

        /// <summary>
        /// Returns the first non-empty line of ssid.txt, trimmed. A missing or unreadable file
        /// gives an empty string, because the exception is swallowed.
        /// </summary>
        private string get_ssid()
        {
            string ssid = string.Empty;
            string path = System.IO.Path.Combine(this.ADBPath, "ssid.txt");
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                fs = File.OpenRead(path);
                sr = new StreamReader(fs);
                // Peek returns -1 at the end of the file, which ends the loop.
                while (sr.Peek() > 0)
                {
                    string current = sr.ReadLine();
                    if (!(string.IsNullOrEmpty(current)))
                    {
                        ssid = current.Trim();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (null != sr)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }
                if (null != fs)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
            return ssid;
        }

        /// <summary>
        /// True only during a drag started below, so a stray button-up does not store a position.
        /// </summary>
        private bool isPressed_ = false;

        public void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is allowed only while not connected.
            if (e.LeftButton == MouseButtonState.Pressed && !this.IsConnected)
            {
                Window win = sender as Window;
                if (win != null)
                {
                    this.isPressed_ = true;
                    win.DragMove();
                    // DragMove returns once the button is released, and that release raises no
                    // MouseLeftButtonUp, so the dragged position is stored here.
                    this.OnMouseLeftButtonUp(sender, e);
                }
            }
        }

        public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isPressed_)
            {
                Window win = sender as Window;
                if (win != null)
                {
                    // The position is stored in application resources, where code reading
                    // GlobalWindowTop and GlobalWindowLeft can find it.
                    this.GlobalWindowTop = win.Top;
                    this.GlobalWindowLeft = win.Left;
                    this.isPressed_ = false;
                }
            }
        }

        public double GlobalWindowTop
        {
            get
            {
                // Expects the resource to exist and to hold a double; otherwise the cast throws.
                return (double)this.Resources["GlobalWindowTop"];
            }
            set
            {
                //lock
                lock (this)
                {
                    // Uses the same lock(this) as the USB handlers and the device record setter.
                    this.Resources["GlobalWindowTop"] = value;
                }
            }
        }

        public double GlobalWindowLeft
        {
            get
            {
                return (double)this.Resources["GlobalWindowLeft"];
            }
            set
            {
                //thread-safe
                lock (this)
                {
                    this.Resources["GlobalWindowLeft"] = value;
                }
            }
        }
    }
}
