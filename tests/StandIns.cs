using System;
using System.IO;
using Xunit;

// The stand-ins keep their state in folders named by environment variables, which every test sets.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ICLink.Tests
{
    /// <summary>
    /// A working folder (the programs' ADBPath) with adb in it, a fresh phone and a fresh Wi-Fi
    /// adapter, and stubs/ first on PATH for cmd.exe, adb and netsh.
    /// </summary>
    public class StandIns : IDisposable
    {
        public static readonly string StubsFolder = find_stubs();

        public string Folder { get; }
        public string Phone { get; }
        public string Adapter { get; }
        /// <summary>
        /// The adb prefix as the windows form it: the quoted "folder\adb".
        /// </summary>
        public string Adb { get; }

        public StandIns()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(StubsFolder + Path.PathSeparator))
                Environment.SetEnvironmentVariable("PATH", StubsFolder + Path.PathSeparator + path);

            Folder = Directory.CreateTempSubdirectory("iclink").FullName;
            Phone = Path.Combine(Folder, "phone");
            Adapter = Path.Combine(Folder, "adapter");
            Directory.CreateDirectory(Path.Combine(Phone, "sdcard"));
            Directory.CreateDirectory(Path.Combine(Adapter, "range"));
            Environment.SetEnvironmentVariable("ADB_STUB_HOME", Phone);
            Environment.SetEnvironmentVariable("NETSH_STUB_HOME", Adapter);
            File.CreateSymbolicLink(Path.Combine(Folder, "adb"), Path.Combine(StubsFolder, "adb"));
            Adb = string.Format("\"{0}\\adb\"", Folder);
        }

        /// <summary>
        /// Puts a network in range of the adapter.
        /// </summary>
        public void network_in_range(string ssid, string key, string gateway)
        {
            File.WriteAllLines(Path.Combine(Adapter, "range", ssid), new[] { key, gateway });
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private static string find_stubs()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, "stubs");
        }
    }
}
