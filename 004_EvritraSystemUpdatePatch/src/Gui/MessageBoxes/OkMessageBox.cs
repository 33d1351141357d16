/*
 * A fixed dialog with a warning image, a text and an OK button. Its layout and text come from the
 * resources of the runtime type, and it is scaled to the screen DPI on load.
 */
namespace Evritra.SystemUpdatePatch.Gui.MessageBoxes {
    using System;
    using System.Windows.Forms;
    using Evritra.SystemUpdatePatch.Util;

    /// <summary>
    /// A dialog of one text and an OK button; each dialog that derives from it has its own resx.
    /// </summary>
    public class OkMessageBox : Form {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pbWarning;
        private Button btn_OK;
        private System.ComponentModel.IContainer components = null;

        public OkMessageBox() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(GetType());
            this.label1 = new System.Windows.Forms.Label();
            this.btn_OK = new System.Windows.Forms.Button();
            this.pbWarning = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btn_OK
            // 
            this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            // 
            // pbWarning
            // 
            this.pbWarning.BackColor = System.Drawing.SystemColors.Window;
            this.pbWarning.Image = global::Evritra.SystemUpdatePatch.Properties.Resources.Warning;
            resources.ApplyResources(this.pbWarning, "pbWarning");
            this.pbWarning.Name = "pbWarning";
            this.pbWarning.TabStop = false;
            // 
            // OkMessageBox
            // 
            this.AcceptButton = this.btn_OK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.pbWarning);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = GetType().Name;
            this.Load += new System.EventHandler(this.OkMessageBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Scaling waits for Load. At a ratio of 1 the dialog keeps the size it was laid out at.
        /// </summary>
        private void OkMessageBox_Load(object sender, EventArgs e) {
            DpiAutoSize.controlAutoSize(this);
        }
    }
}
