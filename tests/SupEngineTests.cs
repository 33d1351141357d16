using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SupTests
{
    /// <summary>Sup.exe's engine, run from its exe with the switches its callers give.</summary>
    public class SupEngineTests
    {
        const string SupKey = @"SOFTWARE\Evritra\SUP";
        const string Crash = "/appname app.exe /appversion 1.0.0.1 /applinkdate 5f000000 /modulename mod.dll /moduleversion 2.0.0.0 /modulelinkdate 5f000001 /P7 a /P8 b /P9 c";

        internal static string Update(string version, string installCmd = "<InstallCmd ret=\"0\">install.exe 0</InstallCmd>",
            string reboot = "<CustomMode>false</CustomMode>\n    <Reboot>false</Reboot>", string severity = "Critical", string extra = "")
        {
            return "  <Update>\n    <Versions>\n      <Version>" + version + "</Version>\n    </Versions>\n" +
                "    <Description>Update for " + version + "</Description>\n    <Size>100</Size>\n    <ReleaseDate>2026-12-01</ReleaseDate>\n" +
                "    <Severity>" + severity + "</Severity>\n    <Longtime>false</Longtime>\n    <Path>patch.exe</Path>\n" +
                "    " + installCmd + "\n    " + reboot + "\n" + extra + "  </Update>\n";
        }

        internal static string Patch(string appName, string extra = "", string reboot = "false", string installCmd = "<InstallCmd ret=\"0\">install.exe 0</InstallCmd>")
        {
            return "  <Patch>\n    <Fixes>\n      <Event id=\"1\" MSFailurename=\"AppCrash\" MSFailureID=\"42\">\n" +
                "        <AppName>" + appName + "</AppName>\n        <AppVer>1.0.0.1</AppVer>\n        <AppLinkDate>5f000000</AppLinkDate>\n" +
                "        <ModName>mod.dll</ModName>\n        <ModVer>2.0.0.0</ModVer>\n        <ModLinkDate>5f000001</ModLinkDate>\n" +
                "        <P7 ignore=\"true\"></P7>\n        <P8 ignore=\"true\"></P8>\n        <P9 ignore=\"true\"></P9>\n      </Event>\n    </Fixes>\n" +
                "    <Description>Fix for " + appName + "</Description>\n    <Size>100</Size>\n    <ReleaseDate>2026-12-01</ReleaseDate>\n" +
                "    <Path>patch.exe</Path>\n    " + installCmd + "\n    <Reboot>" + reboot + "</Reboot>\n" + extra + "  </Patch>\n";
        }

        /// <summary>A sandbox whose server serves app.xml (update) and tp.manifest.xml (WER).</summary>
        internal static Sandbox WithServer(string quietFor = "QUIET")
        {
            var box = new Sandbox();
            string url = box.StartServer();
            box.SetValue("LocalMachine", SupKey, "ServerPath", url);
            box.SetValue("LocalMachine", SupKey, "ServerPathForUpdate", url);
            box.SetValue("LocalMachine", SupKey + @"\NotificationMethod", "Critical", quietFor);
            box.PublishPatch("patch.exe");
            return box;
        }

        static int AutoUpdate(Sandbox box, string version = "1-0-0-1")
        {
            return box.Run("Sup.exe", "/calltype AUTO /manifest app.xml /appversion " + version);
        }

        [Fact]
        public void DisabledByPolicyExitsWithFour()
        {
            using (var box = new Sandbox())
            {
                box.SetValue("LocalMachine", @"SOFTWARE\Policies\Evritra\SUP", "Enabled", "NO");
                Assert.Equal(4, box.Run("Sup.exe", "/tvt tp " + Crash));
                Assert.Contains("disabled by Active Directory", box.EventLogText());
                Assert.False(Directory.Exists(Path.Combine(box.AllUsers, "Evritra")));
            }
        }

        [Fact]
        public void InvalidUpdateParametersExitWithTwentyThree()
        {
            using (var box = new Sandbox())
            {
                Assert.Equal(23, AutoUpdate(box, "1-0-0"));
                Assert.Equal(23, box.Run("Sup.exe", "/calltype AUTO /manifest a/b.xml /appversion 1-0-0-1"));
                Assert.Equal(23, box.Run("Sup.exe", "/calltype AUTO /manifest app.xml"));
                Assert.Equal(23, box.Run("Sup.exe", "/calltype SOMETIMES /manifest app.xml /appversion 1-0-0-1"));
            }
        }

        [Fact]
        public void AutoUpdateFailuresGiveTheirCodes()
        {
            using (var box = WithServer())
            {
                Assert.Equal(17, AutoUpdate(box));
                Assert.Contains("no manifest found on server", box.EventLogText());

                box.PublishManifest("app.xml", Update("9-9-9-9"));
                Assert.Equal(18, AutoUpdate(box));

                box.PublishManifest("app.xml", Update("1-0-0-1"));
                File.Delete(Path.Combine(box.Server, "patch.exe"));
                Assert.Equal(20, AutoUpdate(box));

                box.PublishManifest("app.xml", Update("1-0-0-1").Replace("<Path>patch.exe", "<Path>http://127.0.0.1:" + Sandbox.FreePort() + "/patch.exe"));
                Assert.Equal(20, AutoUpdate(box));
            }
        }

        [Fact]
        public void AManifestFailingItsSignatureOrSchemaIsNotFound()
        {
            using (var box = WithServer())
            {
                box.PublishManifest("app.xml", Update("1-0-0-1"));
                string file = Path.Combine(box.Server, "app.xml");
                File.WriteAllText(file, File.ReadAllText(file).Replace("Update for", "Changed"));
                Assert.Equal(17, AutoUpdate(box));
                Assert.Contains("signature of the manifest is not valid", box.EventLogText());

                box.PublishManifest("app.xml", Update("1-0-0-1").Replace("<Size>100</Size>", "<Size>big</Size>"));
                Assert.Equal(17, AutoUpdate(box));
                Assert.Contains("does not fit its schema", box.EventLogText());
            }
        }

        [Fact]
        public void ServerNotAnsweringGivesNineteen()
        {
            using (var box = new Sandbox())
            {
                int port = Sandbox.FreePort();
                box.SetValue("LocalMachine", SupKey, "ServerPathForUpdate", "http://127.0.0.1:" + port);
                Assert.Equal(19, AutoUpdate(box));
                Assert.Contains("Failed to download manifest file from server", box.EventLogText());
            }
        }

        [Fact]
        public void QuietAutoUpdateInstallsThePatch()
        {
            using (var box = WithServer())
            {
                box.PublishManifest("app.xml", Update("1-0-0-1"));
                Assert.Equal(11, AutoUpdate(box));
                Assert.StartsWith("install 0 in " + box.AllUsers, File.ReadAllText(box.PatchTrace));
                Assert.Contains("quiet mode finished", box.EventLogText());

                box.PublishManifest("app.xml", Update("1-0-0-1", reboot: "<CustomMode>false</CustomMode>\n    <Reboot>true</Reboot>"));
                Assert.Equal(12, AutoUpdate(box));

                // Every word of an unquoted command, and the next Update with no space before it.
                box.PublishManifest("app.xml", Update("1-0-0-1", "<InstallCmd ret=\"0\">install.exe 0 /quiet /norestart</InstallCmd>"));
                Assert.Equal(11, AutoUpdate(box));
                Assert.Contains("install 0 /quiet /norestart in ", File.ReadAllText(box.PatchTrace));
                box.PublishManifest("app.xml", (Update("9-9-9-9") + Update("1-0-0-1")).Replace("</Update>\n  <Update>", "</Update><Update>"));
                Assert.Equal(11, AutoUpdate(box));
            }
        }

        [Theory]
        [InlineData("NeedReboot", 12)]
        [InlineData("NeedShutdown", 13)]
        [InlineData("ForceReboot", 14)]
        [InlineData("ForceShutdown", 15)]
        [InlineData("None", 11)]
        public void CustomModeRebootTypesGiveTheirCodes(string rebootType, int code)
        {
            using (var box = WithServer())
            {
                box.PublishManifest("app.xml", Update("1-0-0-1", reboot: "<CustomMode>true</CustomMode>\n    <Reboot>" + rebootType + "</Reboot>"));
                Assert.Equal(code, AutoUpdate(box));
            }
        }

        [Fact]
        public void InstallExitCodesAreCheckedAgainstRetAndRetFailure()
        {
            using (var box = WithServer())
            {
                box.PublishManifest("app.xml", Update("1-0-0-1", "<InstallCmd ret=\"0,100\" retFailure=\"5\">install.exe 100</InstallCmd>"));
                Assert.Equal(11, AutoUpdate(box));

                box.PublishManifest("app.xml", Update("1-0-0-1", "<InstallCmd ret=\"0\" retFailure=\"5\">install.exe 5</InstallCmd>"));
                Assert.Equal(21, AutoUpdate(box));
                Assert.Contains("SUP Failed to install update in auto mode", box.EventLogText());
                Assert.False(Directory.Exists(Path.Combine(box.AllUsers, "Evritra", "SUP", "ExtractFolder")));

                box.PublishManifest("app.xml", Update("1-0-0-1", "<InstallCmd ret=\"0\">install.exe 7</InstallCmd>"));
                Assert.Equal(21, AutoUpdate(box));

                box.PublishManifest("app.xml", Update("1-0-0-1", "<InstallCmd ret=\"0\" retFailure=\"5\">install.exe 7</InstallCmd>"));
                Assert.Equal(-1, AutoUpdate(box));
            }
        }

        [Fact]
        public void APatchAppliesOnlyWhenItsApplicabilityCommandSaysSo()
        {
            using (var box = WithServer())
            {
                const string install = "<InstallCmd ret=\"0\">install.exe 0</InstallCmd>";
                box.PublishManifest("app.xml", Update("1-0-0-1", "<ApplicabilityCmd ret=\"0\">patch.exe 1</ApplicabilityCmd>\n    " + install));
                Assert.Equal(18, AutoUpdate(box));
                Assert.Contains("does not apply to this PC", box.EventLogText());

                box.PublishManifest("app.xml", Update("1-0-0-1", "<ApplicabilityCmd ret=\"0\">patch.exe 0</ApplicabilityCmd>\n    " + install));
                Assert.Equal(11, AutoUpdate(box));
            }
        }

        [Fact]
        public void WerCrashWithoutPatchExitsWithTwoOnceSeenOrPromptOnly()
        {
            using (var box = WithServer())
            {
                box.PublishManifest("tp.manifest.xml", Patch("other.exe"));
                box.SetValue("CurrentUser", SupKey + @"\tp", "PromptOnlyPatchFound", "YES");
                Assert.Equal(2, box.Run("Sup.exe", "/tvt tp " + Crash));
                Assert.Contains("Failed to get available patch. Return 2.", box.EventLogText());
                string seen = "app.exe_1.0.0.1_5f000000_mod.dll_2.0.0.0_5f000001_a_b_c";
                Assert.Equal("", box.GetValue("CurrentUser", SupKey + @"\HisCrashInfo", seen));

                // Already seen: no window even where the user asks for one.
                box.SetValue("CurrentUser", SupKey + @"\tp", "PromptOnlyPatchFound", "NO");
                Assert.Equal(2, box.Run("Sup.exe", "/tvt tp " + Crash));
            }
        }

        [Fact]
        public void SelfUpdateInstallsRestartsAndGoesOnWithTheSameSwitches()
        {
            using (var box = WithServer())
            {
                string selfUpdator = "  <SelfUpdator>\n    <Version>99.0.0.0</Version>\n    <Path>patch.exe</Path>\n    <InstallCmd ret=\"0\">install.exe 0</InstallCmd>\n  </SelfUpdator>\n";
                box.PublishManifest("app.xml", selfUpdator + Update("1-0-0-1"));
                Assert.Equal(0, AutoUpdate(box));

                // The restarted run installs the update; wait for its trace line.
                for (int i = 0; i < 300 && !box.EventLogText().Contains("quiet mode finished"); i++)
                    Thread.Sleep(100);
                string[] trace = File.ReadAllLines(box.PatchTrace);
                Assert.Equal(2, trace.Length);
                Assert.Contains("/argsPath", trace[0]);
                Assert.DoesNotContain("/argsPath", trace[1]);
                string log = box.EventLogText();
                Assert.Contains("/continueafterselfupdate", log);
                Assert.Contains("quiet mode finished", log);
            }
        }
    }
}
