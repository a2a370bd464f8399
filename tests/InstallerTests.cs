/*
 * xUnit tests that run ADBWorker, ADBWorker2, WifiWorker and WifiHelper against the Adb path,
 * Phone folder and networks from standIns_. They check what the callbacks receive and what is left
 * on disk. xUnit creates and disposes a new instance for each test, so each test has its own
 * standIns_. Every wait is capped at 60 s, so a hung worker fails the test instead of blocking the
 * run.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using IC_Link;
using Xunit;

namespace ICLink.Tests
{
    public class InstallerTests : IDisposable
    {
        private readonly StandIns standIns_ = new StandIns();

        public void Dispose()
        {
            standIns_.Dispose();
        }

        /// <summary>
        /// Set up as InstallWindow2 sets searchDeviceWorker_.
        /// </summary>
        private static ADBWorker search_device_worker()
        {
            // Every test sets Timeout, because at 0 the worker kills any shell that has not
            // already exited.
            ADBWorker worker = new ADBWorker();
            worker.WorkerSupportsCancellation = true;
            worker.IsUsingKillServer = true;
            worker.Timeout = 90 * 1000;
            return worker;
        }

        private static void wait(ManualResetEventSlim done)
        {
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the worker did not finish");
        }

        [Fact]
        public void search_device_lists_the_phone_after_a_fresh_adb_server()
        {
            ADBWorker worker = search_device_worker();
            string text = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => { text = (string)result; done.Set(); };
            // An adb server already runs: only kill-server makes the command start a fresh one.
            File.WriteAllText(Path.Combine(standIns_.Phone, "server"), string.Empty);

            // ADBWorker takes the text up to the second double quote as the adb path for
            // kill-server, so this relies on standIns_.Adb starting with a quoted path.
            worker.RunWorkerAsync(standIns_.Adb + " devices");
            wait(done);

            // cmd.exe echoes each typed line, so ">exit" marks where the echoed exit begins. The
            // daemon message must come before the device list, which shows the server was
            // restarted first.
            int list = text.IndexOf("List of devices attached");
            int end = text.LastIndexOf(">exit");
            Assert.InRange(text.IndexOf("* daemon started successfully *"), 0, list);
            Assert.True(list < end);
            Assert.Contains("STUB0123456789\tdevice", text.Substring(list, end - list));
        }

        [Fact]
        public void search_device_cancelled_or_without_a_shell_calls_no_success()
        {
            ADBWorker worker = search_device_worker();
            worker.WaitTime = 500;
            bool called = false;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => called = true;
            worker.OutputCallBack += message => called = true;
            worker.RunWorkerCompleted += (sender, e) => done.Set();

            worker.RunWorkerAsync(standIns_.Adb + " devices");
            // The cancel is requested during the 500 ms WaitTime. The command still runs, but
            // CancellationPending makes the result be dropped, so neither callback fires.
            worker.CancelAsync();
            wait(done);
            Assert.False(called);

            // Without cmd.exe the error reaches OutputCallBack only.
            string message = null;
            // The same event is reused, so it is reset and the wait below needs the second run's
            // completion.
            done.Reset();
            worker.OutputCallBack += text => message = text;
            string path = Environment.GetEnvironmentVariable("PATH");
            // With PATH pointing at the temp folder, cmd.exe cannot be found and Process.Start
            // throws. The exception message then reaches OutputCallBack. PATH is process-wide, so
            // the finally restores it.
            Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
            try
            {
                worker.RunWorkerAsync(standIns_.Adb + " devices");
                wait(done);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.False(string.IsNullOrEmpty(message));
        }

        [Fact]
        public void push_leaves_install_and_ssid2_on_the_phone()
        {
            string installPath = Path.Combine(standIns_.Folder, "install.txt");
            string ssidPath = Path.Combine(standIns_.Folder, "ssid2.txt");
            File.WriteAllLines(installPath, new[] { "yes" });
            File.WriteAllLines(ssidPath, new[] { "ICLink", "abcdefgh" });
            ADBWorker2 worker = new ADBWorker2();
            worker.Timeout = 90 * 1000;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => done.Set();

            // Four lines run one after another in one shell: two force-stops, then the two files
            // pushed to /sdcard. Each is preceded by 300 ms, so about 1.2 s pass before exit.
            worker.RunWorkerAsync(new string[] {
                string.Format("{0} shell am force-stop {1}", standIns_.Adb, "com.android.settings"),
                string.Format("{0} shell am force-stop {1}", standIns_.Adb, "com.unknown.iclink"),
                string.Format("{0} push \"{1}\" \"{2}\"", standIns_.Adb, installPath, "/sdcard/install.txt"),
                string.Format("{0} push \"{1}\" \"{2}\"", standIns_.Adb, ssidPath, "/sdcard/ssid2.txt") });
            wait(done);

            // Pushed files show up under sdcard in standIns_.Phone with the same lines.
            string sdcard = Path.Combine(standIns_.Phone, "sdcard");
            Assert.Equal(new[] { "yes" }, File.ReadAllLines(Path.Combine(sdcard, "install.txt")));
            Assert.Equal(new[] { "ICLink", "abcdefgh" }, File.ReadAllLines(Path.Combine(sdcard, "ssid2.txt")));
        }

        [Fact]
        public void shell_output_is_read_to_its_end()
        {
            ADBWorker2 worker = new ADBWorker2();
            worker.Timeout = 90 * 1000;
            string text = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => { text = (string)result; done.Set(); };

            // Lines that arrive after the shell has exited, as from a process that the command
            // started, are still read.
            worker.RunWorkerAsync(new string[] { "sh -c \"(sleep 0.3; echo last line) &\"" });
            wait(done);

            // TrimEnd drops the newline that AppendLine adds after the last line.
            Assert.EndsWith("last line", text.TrimEnd());
        }

        [Fact]
        public void command_past_its_timeout_is_ended_with_its_shell()
        {
            string late = Path.Combine(standIns_.Folder, "late");
            // The 2 s sleep outlasts the 500 ms Timeout, so the file is only made if the child of
            // the killed shell survives. Kill(true) ends the whole process tree.
            string command = string.Format("sh -c \"sleep 2; touch '{0}'\"", late);
            ADBWorker searchWorker = new ADBWorker();
            ADBWorker2 pushWorker = new ADBWorker2();
            CountdownEvent done = new CountdownEvent(2);
            foreach (ADBWorker worker in new ADBWorker[] { searchWorker, pushWorker })
            {
                worker.Timeout = 500;
                worker.RunWorkerCompleted += (sender, e) => done.Signal();
            }

            searchWorker.RunWorkerAsync(command);
            pushWorker.RunWorkerAsync(new string[] { command });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));

            // 3 s is longer than the 2 s sleep, so a surviving child would already have made the
            // file.
            Thread.Sleep(3000);
            Assert.False(File.Exists(late));
        }

        [Fact]
        public void join_waits_for_the_hotspot_gateway_and_leaves_the_profile()
        {
            standIns_.network_in_range("ICLink", "abcdefgh", "192.168.43.1");
            WifiWorker worker = new WifiWorker();
            worker.WorkerSupportsCancellation = true;
            object joined = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => { joined = result; done.Set(); };

            // The arguments come in the same order as the parameters of connect_by_no_encryption:
            // ssid, key, folder, authentication, encryption.
            worker.RunWorkerAsync(new object[] { "ICLink", "abcdefgh", standIns_.Folder, "WPAPSK", "AES" });
            wait(done);

            // Assert.Equal on object compares boxed values, so the result must be the bool true.
            Assert.Equal(true, joined);
            // The profile stays in Folder under the name that connect_by_no_encryption gives it.
            Assert.True(File.Exists(Path.Combine(standIns_.Folder, "Wi-Fi-ICLink.xml")));
        }

        [Fact]
        public void join_that_timed_out_leaves_no_success_for_the_next_try()
        {
            // In range, but its gateway is not the phone's hotspot address.
            standIns_.network_in_range("ICLink", "abcdefgh", "10.0.0.1");
            WifiWorker worker = new WifiWorker();
            // span_ is a private TimeSpan. It is set by reflection to 3 s so that each attempt
            // ends well within the 60 s wait.
            typeof(WifiWorker).GetField("span_", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(worker, TimeSpan.FromSeconds(3));
            object joined = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => { joined = result; done.Set(); };

            // Both runs use one worker, and the second must also report false, so nothing left
            // from the first attempt may turn into success.
            foreach (int attempt in new[] { 1, 2 })
            {
                done.Reset();
                worker.RunWorkerAsync(new object[] { "ICLink", "abcdefgh", standIns_.Folder, "WPAPSK", "AES" });
                wait(done);
                Assert.Equal(false, joined);
                // The first attempt's checking thread sees the quit flag within a second.
                Thread.Sleep(1500);
            }
        }

        [Fact]
        public void join_with_a_wrong_key_fails_and_joins_nothing()
        {
            standIns_.network_in_range("ICLink", "abcdefgh", "192.168.43.1");

            // The key 12345678 differs from the network's abcdefgh, so connect fails and no
            // interface reports ICLink as connected.
            Assert.False(WifiHelper.connect_by_no_encryption("ICLink", "12345678", standIns_.Folder, "WPAPSK", "AES"));
            Assert.False(WifiHelper.check_connected_with_specific_ssid("ICLink"));
            string ip = "unchanged";
            // With nothing connected, the MAC lookup yields an empty string and get_gate_way_ip
            // leaves ip as it was.
            WifiHelper.get_gate_way_ip(WifiHelper.get_mac_address_for_specific_connected_ssid("ICLink"), ref ip);
            Assert.Equal("unchanged", ip);
        }
    }
}
