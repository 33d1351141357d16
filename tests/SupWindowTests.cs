/*
 * Drives Sup's window flows inside the test process. Each test publishes a manifest on a sandbox
 * server, resets Sup's static state with WindowHost.Reset and starts the WER or update path with
 * StartWer or StartUpdate. It then plays a script through WindowHost.Run: each step pairs a
 * readiness check, polled on a timer, with an action run on the message loop, so a step that opens
 * a modal dialog lets the next step handle it. Results are read from Environment.ExitCode or
 * ConfigManager.SUPReturnCode. The balloon test runs its own message loop from Program's tray icon
 * handler, and BalloonLast orders it last.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Evritra.SystemUpdatePatch;
using Evritra.SystemUpdatePatch.Gui;
using Evritra.SystemUpdatePatch.SupEnvironment;
using Xunit;

namespace SupTests
{
    /// <summary>Sup.exe's window flows, started the way Program starts them and driven by their controls.</summary>
    [Collection("Windows")]
    [TestCaseOrderer("SupTests.BalloonLast", "SupTests")]
    public class SupWindowTests
    {
        /// <summary>
        /// Sup's settings key: under LocalMachine it holds the server settings that Reset copies,
        /// and under CurrentUser it holds the user's saved choices.
        /// </summary>
        const string SupKey = @"SOFTWARE\Evritra\SUP";

        /// <summary>
        /// Builds the WER-mode command line that Program receives, with /tvt tp and /title
        /// TestProduct fixed; each test passes its own application name, which matches a published
        /// patch only where the test expects one.
        /// </summary>
        static string Crash(string appName)
        {
            return "/tvt tp /title TestProduct /appname " + appName + " /appversion 1.0.0.1 /applinkdate 5f000000 /modulename mod.dll /moduleversion 2.0.0.0 /modulelinkdate 5f000001 /P7 a /P8 b /P9 c";
        }

        /// <summary>
        /// A null action becomes a no-op, so a step can simply wait until a form shows before the
        /// next step is allowed to run.
        /// </summary>
        static (Func<bool>, Action) Step(Func<bool> ready, Action act = null)
        {
            return (ready, act ?? (() => { }));
        }

        static (Func<bool>, Action) CloseDialog(string typeName)
        {
            // The dialog is looked up again inside the action because the action runs later on the
            // message loop, after the readiness check has passed.
            return Step(() => WindowHost.Dialog(typeName) != null, () => WindowHost.Dialog(typeName).Close());
        }

        static Control Control(string name)
        {
            // Searches the child form MainForm currently shows; Find uses Single, so a missing or
            // duplicated name throws, and Run turns that into a test failure.
            return WindowHost.Find<Control>(WindowHost.Child, name);
        }

        [Fact]
        public void WerPatchIsInstalledInTheWindow()
        {
            using (var server = SupEngineTests.WithServer())
            {
                // The patch follows another with no space between them.
                server.PublishManifest("tp.manifest.xml", (SupEngineTests.Patch("other.exe") + SupEngineTests.Patch("install1.exe", reboot: "true")).Replace("</Patch>\n  <Patch>", "</Patch><Patch>"));
                WindowHost.Reset(server);
                // A true result means Program would go on to open the window; with AskBeforeSearch
                // left at NO, the patch search has already run inside StartWer.
                Assert.True(WindowHost.StartWer(Crash("install1.exe")));
                // The install form shows, its label names the /title value, and then the closing
                // message box is dismissed; Run returns only after MainForm closes.
                WindowHost.Run(
                    Step(() => WindowHost.Showing("InstallPatchForm")),
                    Step(() => Control("labelInstalling").Text.Contains("TestProduct")),
                    CloseDialog("MessageBoxForm"));
                // The matching patch was published with reboot set to true, and for that case the
                // exit code is expected to be 10.
                Assert.Equal(10, Environment.ExitCode);
                // The trace file is named by SUP_PATCH_TRACE, which WindowHost sets; its contents
                // show that the patch's install command actually ran.
                Assert.Contains("install 0", File.ReadAllText(WindowHost.Machine.PatchTrace));
                // Environment.ExitCode belongs to the whole process, so it is put back to 0 for
                // the tests that follow and for the host's own exit.
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void AFailedInstallShowsInstallFailThenResultFail()
        {
            using (var server = SupEngineTests.WithServer())
            {
                // The command runs with 5, the value given as retFailure, so the install ends in
                // failure instead of success.
                server.PublishManifest("tp.manifest.xml", SupEngineTests.Patch("install2.exe", installCmd: "<InstallCmd ret=\"0\" retFailure=\"5\">install.exe 5</InstallCmd>"));
                WindowHost.Reset(server);
                Assert.True(WindowHost.StartWer(Crash("install2.exe")));
                // The InstallFailMessageBox is dismissed with OK first, and only then does
                // MainForm show ResultFailForm, whose Close button ends the window.
                WindowHost.Run(
                    Step(() => WindowHost.Dialog("InstallFailMessageBox") != null, () => ((Button)WindowHost.Find<Button>(WindowHost.Dialog("InstallFailMessageBox"), "btn_OK")).PerformClick()),
                    Step(() => WindowHost.Showing("ResultFailForm"), () => ((Button)Control("btn_Close")).PerformClick()));
                Assert.Equal(2, Environment.ExitCode);
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void PreNotificationShowsTheCrashAndSearchInstallsThePatch()
        {
            using (var server = SupEngineTests.WithServer())
            {
                server.PublishManifest("tp.manifest.xml", SupEngineTests.Patch("ask1.exe"));
                // Reset copies this value into the machine store, so StartWer skips the search and
                // returns true, and the PreNotificationForm asks the user first.
                server.SetValue("LocalMachine", SupKey, "AskBeforeSearch", "YES");
                WindowHost.Reset(server);
                Assert.True(WindowHost.StartWer(Crash("ask1.exe")));
                WindowHost.Run(
                    Step(() => WindowHost.Showing("PreNotificationForm"), () =>
                    {
                        Assert.Contains("TestProduct", Control("label2").Text);
                        // Joins the text of every control in crashInfoPanel1, so the checks find
                        // the application and module names whichever label holds them.
                        string panel = string.Join(" ", Control("crashInfoPanel1").Controls.Cast<Control>().Select(c => c.Text));
                        Assert.Contains("ask1.exe", panel);
                        Assert.Contains("mod.dll", panel);
                        Assert.True(Control("label4").Visible);
                        ((Button)Control("btn_Details")).PerformClick();
                        Assert.False(Control("label4").Visible);
                        Assert.True(Control("label5").Visible);
                        Assert.Equal(315, MainForm.Instance.ClientSize.Height);
                        ((Button)Control("btn_Details")).PerformClick();
                        Assert.True(Control("label4").Visible);
                        ((Button)Control("button1")).PerformClick();
                    }),
                    Step(() => WindowHost.Showing("InstallPatchForm")),
                    CloseDialog("MessageBoxForm"));
                // This patch carries no reboot argument, and the exit code stays 0, unlike the
                // reboot case in the first test.
                Assert.Equal(0, Environment.ExitCode);
            }
        }

        [Fact]
        public void PreNotificationCancelExitsWithTwo()
        {
            using (var server = SupEngineTests.WithServer())
            {
                server.SetValue("LocalMachine", SupKey, "AskBeforeSearch", "YES");
                WindowHost.Reset(server);
                Assert.True(WindowHost.StartWer(Crash("ask2.exe")));
                WindowHost.Run(
                    Step(() => WindowHost.Showing("PreNotificationForm"), () =>
                    {
                        // As the form's CancelButton, button2 is also what Esc triggers, so both
                        // paths end with exit code 2.
                        Assert.Same(Control("button2"), ((Form)WindowHost.Child).CancelButton);
                        ((Button)Control("button2")).PerformClick();
                    }));
                Assert.Equal(2, Environment.ExitCode);
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void ResultFailFormChecksTheTextAndSavesTheChoice()
        {
            using (var server = SupEngineTests.WithServer())
            {
                // The only patch is for other.exe, so the search for nopatch1.exe fails; StartWer
                // still returns true because, after a fresh Reset, neither PromptOnlyPatchFound
                // nor IsCrashOccured holds.
                server.PublishManifest("tp.manifest.xml", SupEngineTests.Patch("other.exe"));
                WindowHost.Reset(server);
                Assert.True(WindowHost.StartWer(Crash("nopatch1.exe")));
                WindowHost.Run(
                    Step(() => WindowHost.Showing("ResultFailForm"), () =>
                    {
                        // In the WER variant label4 shows and label2 is hidden; the manual test
                        // below expects the opposite.
                        Assert.True(Control("label4").Visible);
                        Assert.False(Control("label2").Visible);
                        Assert.False(Control("btn_Send").Enabled);
                        // Send stays disabled for whitespace-only text and becomes enabled once
                        // there is any other text.
                        Control("richTextBox1").Text = "   ";
                        Assert.False(Control("btn_Send").Enabled);
                        // At 256 characters the text is too long: clicking Send opens
                        // CharacterLimitMessageBox instead of sending.
                        Control("richTextBox1").Text = new string('x', 256);
                        Assert.True(Control("btn_Send").Enabled);
                        ((CheckBox)Control("cbDoNotNotified")).Checked = true;
                        ((Button)Control("btn_Send")).PerformClick();
                    }),
                    Step(() => WindowHost.Dialog("CharacterLimitMessageBox") != null, () =>
                    {
                        WindowHost.Find<Button>(WindowHost.Dialog("CharacterLimitMessageBox"), "btn_OK").PerformClick();
                    }),
                    Step(() => WindowHost.Dialog("CharacterLimitMessageBox") == null, () =>
                    {
                        Assert.Equal("ResultFailForm", WindowHost.Child.GetType().Name);
                        Control("richTextBox1").Text = "it crashed while printing";
                        ((Button)Control("btn_Send")).PerformClick();
                    }));
                Assert.Equal(2, Environment.ExitCode);
                // Because cbDoNotNotified was checked, sending saves PromptOnlyPatchFound as YES
                // under HKCU in a subkey named after the /tvt value.
                Assert.Equal("YES", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SupKey + @"\tp").GetValue("PromptOnlyPatchFound"));
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void ConnectionFailureOffersTryAgainAndCancel()
        {
            // A plain Sandbox is used here, so no server is started until the test starts one on
            // the chosen port.
            using (var server = new Sandbox())
            {
                // Nothing listens on this port until the second retry, so the first searches fail
                // to connect.
                int port = Sandbox.FreePort();
                Directory.CreateDirectory(server.Server);
                server.PublishPatch("patch.exe");
                server.PublishManifest("tp.manifest.xml", SupEngineTests.Patch("retry1.exe"));
                server.SetValue("LocalMachine", SupKey, "AskBeforeSearch", "YES");
                WindowHost.Reset(server);
                // Runs after Reset, because Reset points both server paths at server.ServerUrl;
                // this overrides them with the chosen port.
                foreach (string name in new[] { "ServerPath", "ServerPathForUpdate" })
                    WindowHost.Machine.SetValue("LocalMachine", SupKey, name, "http://127.0.0.1:" + port);
                Assert.True(WindowHost.StartWer(Crash("retry1.exe")));
                WindowHost.Run(
                    Step(() => WindowHost.Showing("PreNotificationForm"), () => ((Button)Control("button1")).PerformClick()),
                    Step(() => WindowHost.Dialog("SearchConnectionFailMessageBox") != null, () =>
                    {
                        Form box = WindowHost.Dialog("SearchConnectionFailMessageBox");
                        Assert.Contains("TestProduct", WindowHost.Find<Label>(box, "label2").Text);
                        // The first Try Again runs with no server yet, so the search fails again
                        // and the same box comes back.
                        WindowHost.Find<Button>(box, "btn_TryAgain").PerformClick();
                    }),
                    Step(() => WindowHost.Dialog("SearchConnectionFailMessageBox") != null, () =>
                    {
                        // Once the server listens on the port, the second Try Again connects, and
                        // the flow goes on to install the patch.
                        server.StartServer(port);
                        WindowHost.Find<Button>(WindowHost.Dialog("SearchConnectionFailMessageBox"), "btn_TryAgain").PerformClick();
                    }),
                    Step(() => WindowHost.Showing("InstallPatchForm")),
                    CloseDialog("MessageBoxForm"));
                Assert.Equal(0, Environment.ExitCode);
            }
        }

        [Fact]
        public void ManualUpdateInstallsInTheWindowOrShowsTheManualFailForm()
        {
            using (var server = SupEngineTests.WithServer())
            {
                // CustomMode together with Reboot ForceShutdown in the update manifest is what
                // leads to SuccessForUpdateAndShutdownForced after the install.
                server.PublishManifest("app.xml", SupEngineTests.Update("1-0-0-1", reboot: "<CustomMode>true</CustomMode>\n    <Reboot>ForceShutdown</Reboot>"));
                WindowHost.Reset(server);
                // Success here is the search result before the window, so MainForm opens on
                // InstallPatchForm.
                Assert.Equal(RetCode.Success, WindowHost.StartUpdate(CallTypeEnum.MANUAL, "app.xml", "1-0-0-1"));
                WindowHost.Run(
                    Step(() => WindowHost.Showing("InstallPatchForm")),
                    CloseDialog("MessageBoxForm"));
                Assert.Equal(RetCode.SuccessForUpdateAndShutdownForced, ConfigManager.SUPReturnCode);

                // Reset again, so the second search starts from ConfigManager's fresh state and
                // not the state left by the first run.
                WindowHost.Reset(server);
                // There is no update for version 2-0-0-0; because StartUpdate set FailFormType to
                // MANUALNOPATCH for MANUAL calls, the window shows the manual variant of
                // ResultFailForm.
                Assert.Equal(RetCode.NoUpdateFound, WindowHost.StartUpdate(CallTypeEnum.MANUAL, "app.xml", "2-0-0-0"));
                WindowHost.Run(
                    Step(() => WindowHost.Showing("ResultFailForm"), () =>
                    {
                        Assert.True(Control("label2").Visible);
                        // The product name here is the title StartUpdate sets, not the WER title
                        // TestProduct.
                        Assert.Contains("Test Product", Control("label2").Text);
                        Assert.False(Control("label4").Visible);
                        Assert.False(Control("cbDoNotNotified").Visible);
                        ((Button)Control("btn_Close")).PerformClick();
                    }));
                Environment.ExitCode = 0;
            }
        }

        [Fact]
        public void AutoUpdateWithDialogUsesTheSameWindow()
        {
            using (var server = SupEngineTests.WithServer("DIALOG"))
            {
                server.PublishManifest("app.xml", SupEngineTests.Update("1-0-0-1"));
                WindowHost.Reset(server);
                Assert.Equal(RetCode.Success, WindowHost.StartUpdate(CallTypeEnum.AUTO, "app.xml", "1-0-0-1"));
                // With DIALOG as the notification method, the AUTO update opens the window
                // directly, just as the manual update does.
                Assert.Equal(NotificationMethodEnum.DIALOG, ConfigManager.CurNotificationMethod);
                WindowHost.Run(
                    Step(() => WindowHost.Showing("InstallPatchForm")),
                    CloseDialog("MessageBoxForm"));
                // Without a reboot setting in the manifest, the result is plain SuccessForUpdate.
                Assert.Equal(RetCode.SuccessForUpdate, ConfigManager.SUPReturnCode);
            }
        }
    
        [Fact]
        public void AutoUpdateWithBalloonOpensTheWindowOnTheIconsClick()
        {
            using (var server = SupEngineTests.WithServer("BALLOON"))
            {
                server.PublishManifest("app.xml", SupEngineTests.Update("1-0-0-1"));
                WindowHost.Reset(server);
                Assert.Equal(RetCode.Success, WindowHost.StartUpdate(CallTypeEnum.AUTO, "app.xml", "1-0-0-1"));
                Assert.Equal(NotificationMethodEnum.BALLOON, ConfigManager.CurNotificationMethod);
                var resources = new System.Resources.ResourceManager("Evritra.SystemUpdatePatch.Resx.Resource", typeof(MainForm).Assembly);
                // The balloon's text comes from Sup's own resource set, which is why it is looked
                // up through MainForm's assembly.
                Assert.Contains("update", resources.GetString("IDS_UPDATEFOUND"));

                // The click of Program's tray icon opens the window on a thread of its own, while
                // this thread runs the icon's message loop, as Program's main thread does.
                Type program = typeof(MainForm).Assembly.GetType("Evritra.SystemUpdatePatch.Program");
                // Program's private static notifyIcon gets a fresh NotifyIcon before its click
                // handler is invoked through reflection, which stands in for the user's click.
                program.GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new NotifyIcon());
                program.GetMethod("notifyIcon_Click", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, EventArgs.Empty });
                // These flags are written by the timer ticks on this thread and read once the loop
                // has ended.
                bool installShown = false, messageShown = false;
                MainForm window = null;
                DateTime deadline = DateTime.Now.AddSeconds(60);
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    Form message = WindowHost.Dialog("MessageBoxForm");
                    // Keeps the first MainForm found, so its disposal can be checked after it has
                    // left OpenForms.
                    window = window ?? Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                    // Uses an OR-assignment so that a form seen on any tick counts, even after it
                    // has closed.
                    installShown |= Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "InstallPatchForm");
                    if (message != null && !messageShown)
                    {
                        messageShown = true;
                        // The box belongs to the window's own thread, so Close is posted there
                        // with BeginInvoke, and messageShown makes sure it is posted only once.
                        message.BeginInvoke((Action)message.Close);
                    }
                    // The loop ends once the window is disposed after the message, or when the
                    // 60-second deadline passes.
                    if ((messageShown && window.IsDisposed) || DateTime.Now > deadline)
                    {
                        timer.Stop();
                        Application.ExitThread();
                    }
                };
                timer.Start();
                // Application.Run without a form runs this thread's message loop until the tick
                // calls ExitThread.
                Application.Run();
                timer.Dispose();
                Assert.True(installShown);
                Assert.True(messageShown);
                Assert.True(window.IsDisposed);
                Assert.Equal(RetCode.SuccessForUpdate, ConfigManager.SUPReturnCode);
            }
        }
    }

    /// <summary>
    /// The balloon's window thread ends with Application.Exit, after which Mono starts no message
    /// loop in this process: that test runs last.
    /// </summary>
    public class BalloonLast : Xunit.Sdk.ITestCaseOrderer
    {
        public System.Collections.Generic.IEnumerable<T> OrderTestCases<T>(System.Collections.Generic.IEnumerable<T> testCases) where T : Xunit.Abstractions.ITestCase
        {
            // OrderBy on a bool puts false before true, so Balloon tests run after the others;
            // because the sort is stable, the rest keep their given order.
            return testCases.OrderBy(t => t.TestMethod.Method.Name.Contains("Balloon"));
        }
    }
}
