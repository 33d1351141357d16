/*
 * Shows the first prompt of the flow, giving the crash details and the application name, with a
 * choice to continue or cancel. Continue passes control to MainForm's search screen. Cancel
 * records a metric and ends the application with exit code 2. The details button switches the form
 * between a compact height and a tall height, resizing both this form and MainForm so the two stay
 * the same size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evritra.SystemUpdatePatch.Gui.MessageBoxes;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.Util.Logging;
using Evritra.SystemUpdatePatch.SupEnvironment;
using Evritra.SystemUpdatePatch.Properties;
using static Evritra.SystemUpdatePatch.Core.WorkObject;

namespace Evritra.SystemUpdatePatch.Gui.FlowScreens
{
    public partial class PreNotificationForm : ChildFormBase
    {
        public PreNotificationForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The host is resized before base.OnLoad, which raises Load, so
            // NewPreNotificationForm_Load sees the compact layout.
            MainForm.Instance.ClientSize = new Size((int)(605 * DpiAutoSize.DpiRatio), (int)(199 * DpiAutoSize.DpiRatio));

            base.OnLoad(e);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            MainForm.Instance.ShowSearchingPatchChildForm();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The cancel metric is recorded before exiting, and exit code 2 marks the run as
            // cancelled by the user.
            MetricCollection.WERPatchCanceled();

            Environment.ExitCode = 2;
            Application.Exit();
        }

        private void NewPreNotificationForm_Load(object sender, EventArgs e)
        {
            string application = ConfigManager.TVTAppName; 
            if (string.IsNullOrEmpty(application)) application = "Unknown Application";
            // The resource text carries a {0} placeholder, which is filled with the configured
            // application name or the fallback.
            label2.Text = label2.Text.Replace("{0}", application);
            label4.Visible = true;
            label5.Visible = false;
            // Entries 0, 1, 3 and 4 are read, so CrashInfo must hold at least five items by the
            // time the form loads.
            crashInfoPanel1.SetText(CrashInformation.CrashInfo[0],
                                    CrashInformation.CrashInfo[1],
                                    CrashInformation.CrashInfo[3],
                                    CrashInformation.CrashInfo[4]);
            
            // Scaling runs last, after the texts and visibility are set.
            DpiAutoSize.controlAutoSize(this);
        }

      
        /// <summary>
        /// The visibility of label4 is the toggle state. Example at DpiRatio 1.5: expanding sets
        /// both sizes to (int)907.5 by (int)472.5, that is 907x472, and collapsing returns to
        /// 907x298.
        /// </summary>
        private void btn_Details_Click(object sender, EventArgs e)
        {
            if (label4.Visible == true)
            {
                label4.Visible = false;
                label4.Enabled = false;
                label5.Visible = true;
                label5.Enabled = true;
                MainForm.Instance.ClientSize = new Size((int)(605 * DpiAutoSize.DpiRatio), (int)(315 * DpiAutoSize.DpiRatio));
                ClientSize = new Size((int)(605 * DpiAutoSize.DpiRatio), (int)(315 * DpiAutoSize.DpiRatio));
                btn_Details.Image = Properties.Resources.HideDetails;
                btn_Details.AccessibleName = "Hide Details";
                btn_Details.AccessibleDescription = "Hide Details";
            }
            else
            {
                label4.Visible = true;
                label4.Enabled = true;
                label5.Visible = false;
                label5.Enabled = false;
                MainForm.Instance.ClientSize = new Size((int)(605 * DpiAutoSize.DpiRatio), (int)(199 * DpiAutoSize.DpiRatio));
                ClientSize = new Size((int)(605 * DpiAutoSize.DpiRatio), (int)(199 * DpiAutoSize.DpiRatio));
                btn_Details.Image = Properties.Resources.MoreDetails;
                btn_Details.AccessibleName = "More Details";
                btn_Details.AccessibleDescription = "More Details";
            }
        }
    }
}
