/*
 * One MainForm exists at a time, reached through Instance, and it swaps child forms in and out of
 * itself. On load it shows the pre-notification, install or failure form, chosen by the state of
 * ConfigManager and WorkObject. ShowSearchingPatchChildForm runs PatchSearcher in WER mode on the
 * UI thread and lets the user retry after a connection failure. ShowSuccessResult sets the exit
 * code for the installed patch before closing.
 */
namespace Evritra.SystemUpdatePatch.Gui {
    using System;
    using System.Windows.Forms;
    using Evritra.SystemUpdatePatch.Core;
    using Evritra.SystemUpdatePatch.Engine;
    using Evritra.SystemUpdatePatch.Exceptions;
    using Evritra.SystemUpdatePatch.Gui.FlowScreens;
    using Evritra.SystemUpdatePatch.Gui.MessageBoxes;
    using Evritra.SystemUpdatePatch.SupEnvironment;
    using Evritra.SystemUpdatePatch.Util.Logging;

    /// <summary>
    /// The main window; it shows one child form at a time inside it.
    /// </summary>
    public class MainForm : Form {
        private static MainForm instance;
        private ChildFormBase childForm;

        /// <summary>
        /// A disposed instance is replaced by a new window on the next access. The private
        /// constructor makes this the only way to create one.
        /// </summary>
        internal static MainForm Instance {
            get {
                if (instance == null || instance.IsDisposed) {
                    instance = new MainForm();
                }
                return instance;
            }
        }

        private MainForm() {
            Text = ConfigManager.Title;
            if (ConfigManager.Icon != null) {
                Icon = ConfigManager.Icon;
            }
            AutoScaleMode = AutoScaleMode.None;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // AskBeforeSearch comes first, so the pre-notification form shows even when a patch
            // was already found.
            if (ConfigManager.AskBeforeSearch) {
                ShowChildForm(new PreNotificationForm());
            } else if (WorkObject.PatchInfo != null) {
                ShowChildForm(new InstallPatchForm());
            } else {
                ShowChildForm(new ResultFailForm());
            }
        }

        private void ShowChildForm(ChildFormBase form) {
            // The previous child is removed and disposed first. The window then takes the new
            // child's client size before the child is docked to fill it.
            if (childForm != null) {
                Controls.Remove(childForm);
                childForm.Dispose();
            }
            childForm = form;
            ClientSize = form.ClientSize;
            form.Dock = DockStyle.Fill;
            Controls.Add(form);
            form.Show();
        }

        /// <summary>
        /// Searches for the crash's patch; when the server gives no answer the user may try again.
        /// Then installs the patch, or tells that none was found.
        /// </summary>
        internal void ShowSearchingPatchChildForm() {
            // Starts as a failure, so leaving the loop through any exception shows the failure
            // form.
            RetCode retCode = RetCode.FailAndReportWER;
            Cursor = Cursors.WaitCursor;
            // Only a ConnectionFailureException followed by Retry repeats the search; any other
            // exception is logged and ends it. The search blocks the UI thread under the wait
            // cursor.
            while (true) {
                try {
                    retCode = new PatchSearcher(WorkObject.CrashInformation).Search();
                    break;
                } catch (ConnectionFailureException) {
                    EventLogger.WriteError("Failed to connect to the server while searching for a patch.");
                    using (SearchConnectionFailMessageBox box = new SearchConnectionFailMessageBox()) {
                        if (box.ShowDialog(this) != DialogResult.Retry) {
                            break;
                        }
                    }
                } catch (Exception ex) {
                    EventLogger.WriteException(String.Format("Exception occurred while searching for patch. Error message: {0}", ex.Message));
                    break;
                }
            }
            Cursor = Cursors.Default;

            // Both conditions are needed: Success without a recorded patch still shows the failure
            // form.
            if (retCode == RetCode.Success && WorkObject.PatchInfo != null) {
                ShowChildForm(new InstallPatchForm());
            } else {
                ShowChildForm(new ResultFailForm());
            }
        }

        internal void ShowSuccessResult() {
            // Expects WorkObject.PatchInfo to be set. UpdatePatch mode hands the code to
            // SUPReturnCode; other modes set the process exit code directly,
            // SuccessAndRestartRequired when NeedReboot is true.
            if (ConfigManager.UpdateMode == UpdateModeEnum.UpdatePatch) {
                ConfigManager.SUPReturnCode = PatchSearcher.GetSuccessRetCode(WorkObject.PatchInfo);
            } else {
                Environment.ExitCode = (int)(WorkObject.PatchInfo.NeedReboot ? RetCode.SuccessAndRestartRequired : RetCode.Success);
            }
            EventLogger.WriteInfo("The patch has been installed.");
            MessageBox.Show(this, "The update has been installed successfully.", ConfigManager.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        internal void ShowPatchInstallFailForm() {
            ShowChildForm(new ResultFailForm());
        }
    }
}
