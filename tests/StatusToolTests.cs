/*
 * Tests the Wi-Fi code referenced through the status alias against the stubbed adapter. One test
 * joins a hotspot, clears the adapter's join and profiles, then rejoins from the saved profile
 * XML. The other runs the background worker and waits for its success callback. Each test gets its
 * own StandIns, deleted on Dispose.
 */
extern alias status;

using System;
using System.IO;
using System.Threading;
using Xunit;
using StatusWifiHelper = status::IC_Link.WifiHelper;
using StatusWifiWorker = status::IC_Link_Status.WifiWorker;

namespace ICLink.Tests
{
    public class StatusToolTests : IDisposable
    {
        /// <summary>
        /// Built per test instance, so every test starts with an empty phone and adapter, and the
        /// stub environment variables point at them.
        /// </summary>
        private readonly StandIns standIns_ = new StandIns();

        public void Dispose()
        {
            standIns_.Dispose();
        }

        [Fact]
        public void saved_profile_rejoins_the_hotspot_named_in_ssid_txt()
        {
            standIns_.network_in_range("ICLink", "abcdefgh", "192.168.43.1");
            Assert.True(IC_Link.WifiHelper.connect_by_no_encryption("ICLink", "abcdefgh", standIns_.Folder, "WPAPSK", "AES"));
            // Another day: the adapter is off the hotspot and no longer holds the profile.
            File.Delete(Path.Combine(standIns_.Adapter, "joined"));
            Directory.Delete(Path.Combine(standIns_.Adapter, "profiles"), true);
            Assert.False(StatusWifiHelper.check_connected_with_specific_ssid("ICLink"));

            // Relies on the profile XML that the first join left in the working folder.
            Assert.True(StatusWifiHelper.connect_by_profile_and_ssid("ICLink", Path.Combine(standIns_.Folder, "Wi-Fi-ICLink.xml")));
            Assert.True(StatusWifiHelper.check_connected_with_specific_ssid("ICLink"));
            Assert.False(StatusWifiHelper.check_connected_with_specific_ssid("Other"));
        }

        [Fact]
        public void wifi_worker_joins_and_exports_the_profile()
        {
            standIns_.network_in_range("ICLink", "abcdefgh", "192.168.43.1");
            StatusWifiWorker worker = new StatusWifiWorker();
            object joined = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SuccessCallback += result => { joined = result; done.Set(); };

            // Arguments follow connect_by_no_encryption's order: SSID, key, working folder,
            // authentication, encryption.
            worker.RunWorkerAsync(new object[] { "ICLink", "abcdefgh", standIns_.Folder, "WPAPSK", "AES" });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));

            // joined is an object, so only a boxed true passes.
            Assert.Equal(true, joined);
            Assert.True(StatusWifiHelper.check_connected_with_specific_ssid("ICLink"));
            Assert.Contains("<keyMaterial>abcdefgh</keyMaterial>", File.ReadAllText(Path.Combine(standIns_.Folder, "Wi-Fi-ICLink.xml")));
        }
    }
}
