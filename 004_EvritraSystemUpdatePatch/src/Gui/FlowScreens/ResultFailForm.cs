/*
 * Shows the final screen when no patch is found. Its wording depends on
 * ConfigManager.FailFormType, and the user can type up to 255 characters of feedback. Both Send
 * and Close save the "do not notify" checkbox to ConfigManager.PromptOnlyPatchFound. When
 * BWERPatchFound is false they also report a not-found metric, then end the application with exit
 * code 2. Send stays disabled while the text box holds only whitespace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evritra.SystemUpdatePatch.Core;
using Evritra.SystemUpdatePatch.SupEnvironment;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.Util.Logging;
using Evritra.SystemUpdatePatch.Gui.MessageBoxes;

namespace Evritra.SystemUpdatePatch.Gui.FlowScreens
{
    public partial class ResultFailForm : ChildFormBase
    {
        public ResultFailForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {                
            // The host form is sized before base.OnLoad raises Load, which runs
            // NewResultFailForm_Load.
            MainForm.Instance.ClientSize = new Size((int)(635 * DpiAutoSize.DpiRatio), (int)(380 * DpiAutoSize.DpiRatio));
            base.OnLoad(e);
        }

        private void NewResultFailForm_Load(object sender, EventArgs e)
        {
            string application = ConfigManager.TVTAppName;
            if (string.IsNullOrEmpty(application)) application = "Unknown Application";
            // Disabled until richTextBox1_TextChanged sees non-blank text.
            btn_Send.Enabled = false;

            // ATUONOPATCH and any unlisted type get the same layout. MANUALNOPATCH shows label2,
            // hides the checkbox and label4, and makes the text box 30 pixels taller to use the
            // freed space.
            switch (ConfigManager.FailFormType)
            {
                case FailFormTypeEnum.ATUONOPATCH:
                    label4.Text = label4.Text.Replace("{0}", application);
                    label2.Visible = false;
                    cbDoNotNotified.Visible = true;
                    break;
                case FailFormTypeEnum.MANUALNOPATCH:
                    label2.Text = label2.Text.Replace("{0}", application);
                    label4.Visible = false;
                    cbDoNotNotified.Visible = false;
                    richTextBox1.Size = new Size(richTextBox1.Size.Width, richTextBox1.Size.Height + 30);
                    break;
                default:
                    label4.Text = label4.Text.Replace("{0}", application);
                    label2.Visible = false;
                    cbDoNotNotified.Visible = true;
                    break;
            }

            // Set after the switch, so the stored value is shown even when the checkbox is hidden.
            cbDoNotNotified.Checked = ConfigManager.PromptOnlyPatchFound;

            DpiAutoSize.controlAutoSize(this);
        }

        private void btn_Send_Click(object sender, EventArgs e)
        {
            ConfigManager.PromptOnlyPatchFound = cbDoNotNotified.Checked;

            // On overlong text the handler returns before exiting, so the form stays open for
            // editing, though the checkbox value has already been saved.
            if (ValidateRichTextBox(richTextBox1.Text.Trim()) == false)
                return;

            if (!ConfigManager.BWERPatchFound)
                MetricCollection.WERPatchNotFound(richTextBox1.Text.Trim());

            Environment.ExitCode = 2;
            Application.Exit();
        }

        private bool ValidateRichTextBox(string richtextbox)
        {
            // Example: 256 characters after trimming opens the limit dialog and returns false;
            // exactly 255 passes.
            if (richtextbox.Trim().Length > 255)
            {
                CharacterLimitMessageBox characterLimitMessageBox = new CharacterLimitMessageBox();
                characterLimitMessageBox.ShowDialog(this);
                characterLimitMessageBox.Dispose();
                return false;
            }

            return true;
        }

        private void btn_Close_Click(object sender, EventArgs e)
        {
            ConfigManager.PromptOnlyPatchFound = cbDoNotNotified.Checked;
            if (!ConfigManager.BWERPatchFound)
                MetricCollection.WERPatchNotFound("no user input");

            Environment.ExitCode = 2;
            Application.Exit();
        }

        private void richTextBox1_TextChanged(object sender, EventArgs e)
        {
            // Whitespace-only text keeps Send disabled.
            if (richTextBox1.Text.Trim().Length > 0)
                btn_Send.Enabled = true;
            else
                btn_Send.Enabled = false;
        }
    }
}
