/*
 * Shows install progress while a BackgroundWorker runs PatchInstaller off the UI thread. Load puts
 * the application name into the label and starts the worker. DoWork builds the installer and
 * stores its bool result. ProgressChanged mirrors each reported percent on the bar and taskbar.
 * RunWorkerCompleted records the result as a metric and moves the main form to the success or
 * failure screen.
 */
using System;
using System.Windows.Forms;
using Evritra.SystemUpdatePatch.Core;
using System.ComponentModel;
using System.Resources;
using System.IO;
using Microsoft.WindowsAPICodePack.Taskbar;
using Evritra.SystemUpdatePatch.SupEnvironment;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.Util.Logging;
using Evritra.SystemUpdatePatch.Engine;
using Evritra.SystemUpdatePatch.Gui.MessageBoxes;

namespace Evritra.SystemUpdatePatch.Gui.FlowScreens
{
    public partial class InstallPatchForm : ChildFormBase
    {
        public InstallPatchForm()
        {
            InitializeComponent();            
        }

        private void InstallPatchForm_Load(object sender, EventArgs e)
        {
            // With no PatchInfo the worker never starts, and the form stays on its initial text.
            if (WorkObject.PatchInfo != null)
            {

                //swap the text to contain the name of the TVT App
                string targetedAppName = ConfigManager.TVTAppName;

                if (String.IsNullOrEmpty(targetedAppName))
                {
                    targetedAppName = "Unknown Application";
                }

                // Uses Replace rather than String.Format, so other braces in the localized text
                // are left alone, and text without "{0}" is simply unchanged.
                labelInstalling.Text = labelInstalling.Text.Replace("{0}", targetedAppName);

                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);

                DpiAutoSize.controlAutoSize(this);

                backgroundWorker1.RunWorkerAsync();
	        }
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string cabFilePath;

            // Only the file name of CabFilePath is kept. For example, "D:\dl\patch.exe" becomes
            // ExecuteFolder\ExtractFolder\patch.exe, and PatchInstaller then extracts it into a
            // random sibling folder under the same ExtractFolder.
            cabFilePath = Path.GetFileName(WorkObject.PatchInfo.CabFilePath);
              
            string unzipFilesPath = Path.Combine( ConfigManager.ExecuteFolder, "ExtractFolder");
            string unzipWorkingDir = Path.Combine(unzipFilesPath, cabFilePath);

            PatchInstaller installer = new PatchInstaller(WorkObject.PatchInfo, unzipWorkingDir, backgroundWorker1);
            if (installer.Install(false))
                e.Result = true;
            else
                e.Result = false;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Metric Collection, record install result
            // An exception in DoWork leaves no result and counts as a failed install.
            bool installed = e.Error == null && (bool)e.Result;
            MetricCollection.InstallWERPatch(installed ? "Success" : "Failure");

            // Flashes the window only when the parent is minimized, so the finished result still
            // draws the user's attention.
            if (this.ParentForm.WindowState == FormWindowState.Minimized)
            {
                FlashWindow.FlashWindowMinimized(this.ParentForm.Handle);
            }

            if (installed)
            {
                TaskbarManager.Instance.SetProgressValue(100, 100);
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal);

                MainForm.Instance.ShowSuccessResult();
            }
            else
            {
                // The failure dialog is modal, so the switch to the fail screen waits until the
                // user closes it.
                EventLogger.WriteError("An error occurred when installing the update.");

                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
                (new InstallFailMessageBox()).ShowDialog(this);
                
                MainForm.Instance.ShowPatchInstallFailForm();
            }            
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // PatchInstaller reports values from 1 to 90, so the clamp only matters for negative
            // values. The taskbar then shows the bar's value out of 100.
            if (e.ProgressPercentage < 0)
            {
                progressBar1.Value = 0;
            }
            else
            {
                progressBar1.Value = e.ProgressPercentage;
            }

            TaskbarManager.Instance.SetProgressValue(progressBar1.Value, 100);

            TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal);
        }
    }
}
