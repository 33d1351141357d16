/*
 * Runs sup_wermonitor.exe and Sup.exe as separate processes in a Sandbox and checks their effects
 * in the sandbox registry, event log and applist folder. Machine prepares a started server, Sup's
 * install folder and server path, a policy that keeps Sup from opening a window, and the two
 * product lists. ReportCrash writes a WER event for the monitor to find. Sup's starts are counted
 * from "Received arguments" entries in the same log, and WaitForSup polls for them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SupTests
{
    /// <summary>sup_wermonitor.exe, run from its exe as the scheduled task runs it, and Sup's platform check.</summary>
    [Collection("Windows")]
    public class WerMonitorTests
    {
        const string SupKey = @"SOFTWARE\Evritra\SUP";
        /// <summary>
        /// The LPU key, which the first test checks to see how the monitor treats an installed LPU.
        /// </summary>
        const string LpuKey = @"SOFTWARE\Evritra\LPU";

        static Sandbox Machine()
        {
            var box = new Sandbox();
            string url = box.StartServer();
            box.SetValue("LocalMachine", SupKey, "InstallDir", Sandbox.InstallDir);
            box.SetValue("LocalMachine", SupKey, "ServerPath", url);
            // Sup's search ends without a window: these runs look only at how Sup is started.
            box.SetValue("LocalMachine", @"SOFTWARE\Policies\Evritra\SUP", "PromptOnlyPatchFound", "YES");
            Directory.CreateDirectory(Path.Combine(box.Server, "applist"));
            PublishLists(box, "Test Product");
            return box;
        }

        static void PublishLists(Sandbox box, string productName)
        {
            File.WriteAllText(Path.Combine(box.Server, "applist", "mappingproduct.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<products>\n  <product path=\"tp.xml\" name=\"" + productName + "\" />\n</products>\n");
            File.WriteAllText(Path.Combine(box.Server, "applist", "tp.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<product>\n  <productInfo>\n    <mod name=\"app.exe\" version=\"1.0.0.1\" timestamp=\"0X5f000000\" />\n  </productInfo>\n</product>\n");
        }

        /// <summary>The host's part: Windows Error Reporting logs a crash (P1 to P9 at 5 to 13).</summary>
        static void ReportCrash(Sandbox box, string appName, string moduleName)
        {
            // The variable is process-wide, so it points at the sandbox's logs only for this write
            // and is restored in finally.
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + box.EventLogs);
            try
            {
                // After the event instance come the fourteen strings: the application's name,
                // version and link date, then the module's, then the last three strings, which
                // become /P7 to /P9.
                EventLog.WriteEvent("Windows Error Reporting", new EventInstance(1001, 0, EventLogEntryType.Information),
                    "0", "APPCRASH", "0", "", "", appName, "1.0.0.1", "5f000000", moduleName, "2.0.0.0", "5f000001", "c0000005", "00001234", "");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
            }
        }

        static int SupStarts(Sandbox box)
        {
            // One "Received arguments" entry is logged per Sup run, so counting them counts the
            // starts.
            return Regex.Matches(box.EventLogText(), "Received arguments").Count;
        }

        static void WaitForSup(Sandbox box, int runs)
        {
            // Polls up to 200 times at 100 ms, about 20 seconds, for the count and the "Return 2."
            // entry; on timeout it just returns, and the asserts that follow report the failure.
            for (int i = 0; i < 200 && (SupStarts(box) < runs || !box.EventLogText().Contains("Return 2.")); i++)
                Thread.Sleep(100);
        }

        string Applist(Sandbox box, string file)
        {
            // Folder under the all-users profile where the monitor keeps the downloaded lists and
            // werrecord.txt.
            return Path.Combine(box.AllUsers, "Evritra", "SUP", "applist", file);
        }

        [Fact]
        public void LpuIsDisabledWhereItIsInstalled()
        {
            using (var box = new Sandbox())
            {
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                // With no LPU key at all, the monitor writes no Enabled value.
                Assert.Null(box.GetValue("LocalMachine", LpuKey, "Enabled"));

                // Once LPU has an InstallDir, the monitor changes Enabled from YES to NO and
                // leaves InstallDir as it was.
                box.SetValue("LocalMachine", LpuKey, "InstallDir", @"C:\Program Files\LPU");
                box.SetValue("LocalMachine", LpuKey, "Enabled", "YES");
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                Assert.Equal("NO", box.GetValue("LocalMachine", LpuKey, "Enabled"));
                Assert.Equal(@"C:\Program Files\LPU", box.GetValue("LocalMachine", LpuKey, "InstallDir"));
            }
        }

        [Fact]
        public void ListsAreDownloadedAndNotFetchedAgainWithinSevenDays()
        {
            using (var box = Machine())
            {
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                Assert.Contains("Test Product", File.ReadAllText(Applist(box, "mappingproduct.xml")));
                Assert.Contains("app.exe", File.ReadAllText(Applist(box, "tp.xml")));
                // The last check time is stored as DateTime ticks, and it must lie within a minute
                // of now.
                long checkedAt = long.Parse(box.GetValue("LocalMachine", SupKey, "LastCheckTimeForSupportApp"));
                Assert.True(DateTime.Now.Ticks - checkedAt < TimeSpan.TicksPerMinute);

                // Renaming on the server a second later does not reach the local copy, because the
                // stored check time is recent.
                Thread.Sleep(1100);
                PublishLists(box, "Renamed Product");
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                Assert.Contains("Test Product", File.ReadAllText(Applist(box, "mappingproduct.xml")));

                // Moving the check time back 8 days, past the seven-day window, makes the next run
                // download the lists again.
                box.SetValue("LocalMachine", SupKey, "LastCheckTimeForSupportApp", DateTime.Now.AddDays(-8).Ticks.ToString());
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                Assert.Contains("Renamed Product", File.ReadAllText(Applist(box, "mappingproduct.xml")));
            }
        }

        [Fact]
        public void ACrashOfASupportedApplicationStartsSupOnce()
        {
            using (var box = Machine())
            {
                box.StartExplorer();
                ReportCrash(box, "app.exe", "mod.dll");
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                WaitForSup(box, 1);
                string log = box.EventLogText();
                // The title is quoted because it contains a space; the application and module
                // values come from the event.
                Assert.Contains("Sup.exe /tvt tp /title \"Test Product\" /appname app.exe /appversion 1.0.0.1 /applinkdate 5f000000 " +
                    "/modulename mod.dll /moduleversion 2.0.0.0 /modulelinkdate 5f000001 /P7 c0000005 /P8 00001234 /P9 0", log);
                // werrecord.txt keeps one line for the crash that was seen.
                Assert.Single(File.ReadAllLines(Applist(box, "werrecord.txt")));

                // Already in werrecord.txt: Sup is not started again.
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                // Gives a wrongly started Sup time to log, so that a second start would be
                // counted.
                Thread.Sleep(1000);
                Assert.Equal(1, SupStarts(box));
            }
        }

        [Fact]
        public void ACrashOfAnUnlistedModuleStartsNoSup()
        {
            using (var box = Machine())
            {
                box.StartExplorer();
                ReportCrash(box, "other.exe", "other.dll");
                Assert.Equal(0, box.Run("sup_wermonitor.exe", ""));
                Thread.Sleep(1000);
                Assert.Equal(0, SupStarts(box));
                // Neither other.exe nor other.dll is in tp.xml, so no Sup starts, but the crash is
                // still recorded.
                Assert.Single(File.ReadAllLines(Applist(box, "werrecord.txt")));
            }
        }

        [Fact]
        public void SupSkipsAPatchForAnotherPlatform()
        {
            using (var box = SupEngineTests.WithServer())
            {
                // Two updates for the same version with different platform lists; the first one
                // runs install.exe 7.
                box.PublishManifest("app.xml",
                    SupEngineTests.Update("1-0-0-1", "<InstallCmd ret=\"0\">install.exe 7</InstallCmd>", extra: "    <Platform>X86.WIN7PROFESSIONAL.*.*</Platform>\n") +
                    SupEngineTests.Update("1-0-0-1", extra: "    <Platform>X64.WINXP.*.*,*64.WIN7.SERVICEPACK0.*</Platform>\n"));
                box.Settings["PROCESSOR_ARCHITECTURE"] = "AMD64";
                // As AMD64, an update is logged as not for this platform and Sup exits 11; as x86,
                // Sup exits 21.
                Assert.Equal(11, box.Run("Sup.exe", "/calltype AUTO /manifest app.xml /appversion 1-0-0-1"));
                Assert.Contains("is not for this platform", box.EventLogText());

                box.Settings["PROCESSOR_ARCHITECTURE"] = "x86";
                Assert.Equal(21, box.Run("Sup.exe", "/calltype AUTO /manifest app.xml /appversion 1-0-0-1"));
            }
        }
    }
}
