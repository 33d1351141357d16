using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Evritra.SystemUpdatePatch;
using Evritra.SystemUpdatePatch.Core;
using Evritra.SystemUpdatePatch.Engine;
using Evritra.SystemUpdatePatch.Gui;
using Evritra.SystemUpdatePatch.SupEnvironment;
using Xunit;

namespace SupTests
{
    /// <summary>
    /// Sup's windows in this process, under the X display of the test run. The stores are one
    /// sandbox for the process (Mono reads their settings once); each test resets Sup's state.
    /// </summary>
    public class WindowHost
    {
        public static readonly Sandbox Machine = new Sandbox();

        static WindowHost()
        {
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Machine.AllUsers);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Machine.Registry);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Machine.EventLogs);
            Environment.SetEnvironmentVariable("SUP_PATCH_TRACE", Machine.PatchTrace);
        }

        /// <summary>
        /// Sup's static state as a new process has it, the server's settings (ServerPath,
        /// NotificationMethod, AskBeforeSearch) in HKLM, no crash seen and no user choice: in
        /// this process HKCU is the runner's own Mono store, since Mono reads HOME at start.
        /// </summary>
        public static void Reset(Sandbox server)
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\SUP", false);
            typeof(ConfigManager).TypeInitializer.Invoke(null, null);
            // Sup.exe's own folder; this process's executable is the test host.
            typeof(ConfigManager).GetField("installDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Sandbox.InstallDir);
            WorkObject.CrashInformation = null;
            WorkObject.UpdateInformation = null;
            WorkObject.PatchInfo = null;
            Environment.ExitCode = 0;
            foreach (string name in new[] { "ServerPath", "ServerPathForUpdate" })
                Machine.SetValue("LocalMachine", @"SOFTWARE\Evritra\SUP", name, server.ServerUrl);
            string notification = @"SOFTWARE\Evritra\SUP\NotificationMethod";
            Machine.SetValue("LocalMachine", notification, "Critical", server.GetValue("LocalMachine", notification, "Critical") ?? "DIALOG");
            Machine.SetValue("LocalMachine", @"SOFTWARE\Evritra\SUP", "AskBeforeSearch", server.GetValue("LocalMachine", @"SOFTWARE\Evritra\SUP", "AskBeforeSearch") ?? "NO");
        }

        /// <summary>What Program does in WER mode before the window; false when it ends without one.</summary>
        public static bool StartWer(string args)
        {
            ParameterParser parser = new ParameterParser(("Sup.exe " + args).Split(' '));
            ConfigManager.Title = parser["title"];
            ConfigManager.TVT = parser["tvt"];
            CrashInformation crashInfo = CrashInformation.GetCrashInfoFromParameterParser(parser);
            ConfigManager.CrashInformation = crashInfo;
            WorkObject.CrashInformation = crashInfo;
            ConfigManager.SetIsCrashOccured();
            if (!ConfigManager.IsCrashOccured)
                ConfigManager.SaveCurCrashInfoToReg("");
            if (!ConfigManager.AskBeforeSearch)
            {
                RetCode retCode = new PatchSearcher(crashInfo).Search();
                if (retCode != RetCode.Success && (ConfigManager.PromptOnlyPatchFound || ConfigManager.IsCrashOccured))
                    return false;
            }
            return true;
        }

        /// <summary>What Program does in update mode before the window.</summary>
        internal static RetCode StartUpdate(CallTypeEnum callType, string manifest, string appVersion)
        {
            ConfigManager.Title = "Test Product";
            ConfigManager.Calltype = callType;
            ConfigManager.UpdateMode = UpdateModeEnum.UpdatePatch;
            ConfigManager.Manifest = manifest;
            ConfigManager.AskBeforeSearch = false;
            ConfigManager.PromptOnlyPatchFound = callType == CallTypeEnum.AUTO;
            if (callType == CallTypeEnum.MANUAL)
                ConfigManager.FailFormType = FailFormTypeEnum.MANUALNOPATCH;
            WorkObject.UpdateInformation = UpdateInformation.GetUpdateInfoFromParameterParser(new ParameterParser(new[] { "/appversion", appVersion }));
            return new PatchSearcher(WorkObject.UpdateInformation).Search();
        }

        /// <summary>
        /// Runs MainForm as Program does and plays the steps, each when its condition holds; a
        /// step may open a modal dialog, which the next step handles. Returns after the window
        /// closes; fails after the timeout.
        /// </summary>
        public static void Run(params (Func<bool> ready, Action act)[] steps)
        {
            int next = 0;
            bool acting = false;
            Exception failure = null;
            var timer = new Timer { Interval = 100 };
            void Fail(Exception ex)
            {
                failure = failure ?? ex;
                timer.Stop();
                foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    f.Close();
            }
            DateTime deadline = DateTime.Now.AddSeconds(60);
            timer.Tick += (s, e) =>
            {
                try
                {
                    if (DateTime.Now > deadline)
                        throw new TimeoutException("step " + next + " never became ready");
                    if (next < steps.Length && !acting && steps[next].ready())
                    {
                        // Played from the message loop, not inside Tick: a modal dialog that the
                        // step opens lets the timer go on to the next step.
                        Action act = steps[next++].act;
                        acting = true;
                        MainForm.Instance.BeginInvoke((Action)(() =>
                        {
                            acting = false;
                            try { act(); }
                            catch (Exception ex) { Fail(ex); }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    Fail(ex);
                }
            };
            timer.Start();
            Application.Run(MainForm.Instance);
            timer.Stop();
            timer.Dispose();
            if (failure != null)
                throw new Exception("window script failed", failure);
            Assert.Equal(steps.Length, next);
        }

        /// <summary>The child form MainForm shows now.</summary>
        public static Form Child => MainForm.Instance.Controls.OfType<ChildFormBase>().FirstOrDefault();

        /// <summary>True when MainForm shows a child form of that type.</summary>
        public static bool Showing(string typeName)
        {
            return Child != null && Child.GetType().Name == typeName && Child.Visible;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>An open dialog of a type, by its type name.</summary>
        public static Form Dialog(string typeName)
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName && f.Visible);
        }
    }
}
