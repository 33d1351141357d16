using System.IO;
using Xunit;

namespace SupTests
{
    /// <summary>001, 002, 003 and 005, each run from its exe the way the installer runs it.</summary>
    public class SetupProgramsTests
    {
        const string LogFolder = "Evritra-System Update Patch/Admin";

        [Fact]
        public void EventLogSetupRegistersTheSourceAndUninstallRemovesTheLog()
        {
            using (var box = new Sandbox())
            {
                Assert.Equal(0, box.Run("SupEventLogSetup.exe", ""));
                Assert.True(Directory.Exists(Path.Combine(box.EventLogs, LogFolder, "System Update Patch")));

                Assert.Equal(0, box.Run("SupEventLogUninstall.exe", ""));
                Assert.False(Directory.Exists(Path.Combine(box.EventLogs, LogFolder)));
                // No log left: nothing was deleted.
                Assert.Equal(1, box.Run("SupEventLogUninstall.exe", ""));
            }
        }

        [Fact]
        public void EventLogSetupGivesMinusOneWhenTheRegistrationThrows()
        {
            using (var box = new Sandbox())
            {
                File.WriteAllText(Path.Combine(box.EventLogs, LogFolder.Split('/')[0]), "a file where the log folder goes");
                Assert.Equal(-1, box.Run("SupEventLogSetup.exe", ""));
            }
        }

        [Fact]
        public void EulaFlagIsSetCreatingTheMissingKeys()
        {
            using (var box = new Sandbox())
            {
                const string key = @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General";
                Assert.Equal(0, box.Run("seteulaflag.exe", ""));
                Assert.Equal("true", box.GetValue("LocalMachine", key, "EULAAccepted"));

                box.SetValue("LocalMachine", key, "EULAAccepted", "false");
                box.Run("seteulaflag.exe", "");
                Assert.Equal("true", box.GetValue("LocalMachine", key, "EULAAccepted"));
            }
        }

        [Fact]
        public void TaskCreatorRegistersTheMonitorTaskAndDeletesIt()
        {
            using (var box = new Sandbox())
            {
                box.SetValue("LocalMachine", @"SOFTWARE\Evritra\SUP", "InstallDir", Sandbox.InstallDir);
                string task = Path.Combine(box.Tasks, "TVT", "EvritraWERMonitor");
                string temp = Directory.CreateDirectory(Path.Combine(box.Dir, "temp")).FullName;
                box.Settings["TMPDIR"] = temp;

                Assert.Equal(0, box.Run("sup_scheduletaskcreator.exe", "create"));
                string xml = File.ReadAllText(task);
                Assert.Contains("<Command>\"" + Path.Combine(Sandbox.InstallDir, "sup_wermonitor.exe") + "\"</Command>", xml);
                Assert.Contains("Windows Error Reporting", xml);
                Assert.Empty(Directory.GetFileSystemEntries(temp));
                Assert.False(Directory.Exists(Path.Combine(box.AllUsers, "Evritra")));

                Assert.Equal(0, box.Run("sup_scheduletaskcreator.exe", "other"));
                Assert.True(File.Exists(task));

                Assert.Equal(0, box.Run("sup_scheduletaskcreator.exe", "delete"));
                Assert.False(File.Exists(task));
            }
        }

        [Fact]
        public void TaskCreatorDoesNothingWithoutInstallDir()
        {
            using (var box = new Sandbox())
            {
                Assert.Equal(0, box.Run("sup_scheduletaskcreator.exe", "create"));
                Assert.Empty(Directory.GetFileSystemEntries(box.Tasks));
                Assert.Empty(Directory.GetFileSystemEntries(box.AllUsers));
            }
        }
    }
}
