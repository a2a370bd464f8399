/*
 * Checks that only lines written between init and close reach the log file, in order. Each line
 * must carry its level, the class (the type name when written through LogWriter<T>) and the
 * method, with an error's code in parentheses.
 */
using System.IO;
using IC_Link;
using Xunit;

namespace ICLink.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void log_holds_level_class_and_method_from_init_to_close()
        {
            string folder = Directory.CreateTempSubdirectory("iclink").FullName;
            string path = Path.Combine(folder, "Instant Connect Installer.log");
            // close first so that no earlier init is still in effect; the before-init line must
            // then be dropped.
            Logger.close();
            Logger.log_info("before init", "App", "OnStartup");

            Logger.init("Instant Connect Installer", folder);
            Logger.log_info("Installer Start", "App", "OnStartup");
            LogWriter<LoggerTests>.log_trace("Begin to check network status", "thread_action");
            LogWriter<LoggerTests>.log_error("access denied", -2, "OnStartup");
            Logger.close();
            Logger.log_info("after close", "App", "OnExit");

            string[] lines = File.ReadAllLines(path);
            // Exactly three lines, because the lines before init and after close wrote nothing.
            Assert.Equal(3, lines.Length);
            // EndsWith skips the leading timestamp, which changes with every run.
            Assert.EndsWith("[INFO] App.OnStartup: Installer Start", lines[0]);
            Assert.EndsWith("[TRACE] LoggerTests.thread_action: Begin to check network status", lines[1]);
            Assert.EndsWith("[ERROR] LoggerTests.OnStartup: (-2) access denied", lines[2]);
            // close has released the writer, so the folder can be removed.
            Directory.Delete(folder, true);
        }
    }
}
