namespace Evritra.SystemUpdatePatch.Gui.MessageBoxes {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Evritra.SystemUpdatePatch.Properties;
    using System.Resources;
    using Evritra.SystemUpdatePatch.SupEnvironment;
using Evritra.SystemUpdatePatch.Util;

    public class SearchConnectionFailMessageBox : Form {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pbWarning;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private Button btn_Cancel;
        private Button btn_TryAgain;
        private System.ComponentModel.IContainer components = null;

        public SearchConnectionFailMessageBox() {
            InitializeComponent();

            if (MainForm.Instance.WindowState == FormWindowState.Minimized) {
                // Fix SUPX64-2089, when launching message box in minimal main form,
                // the formparent has been cleared when click other application.
                // after main form restore, message box move to bottom right corner.
                StartPosition = FormStartPosition.CenterScreen;
            }
        }


        protected override void OnLoad(EventArgs e) {
            this.Size = new Size((int)(522 * DpiAutoSize.DpiRatio), (int)(212 * DpiAutoSize.DpiRatio));

            base.OnLoad(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchConnectionFailMessageBox));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_TryAgain = new System.Windows.Forms.Button();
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
            // label2
            // 
            this.label2.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            // 
            // btn_TryAgain
            // 
            this.btn_TryAgain.DialogResult = System.Windows.Forms.DialogResult.Retry;
            resources.ApplyResources(this.btn_TryAgain, "btn_TryAgain");
            this.btn_TryAgain.Name = "btn_TryAgain";
            this.btn_TryAgain.UseVisualStyleBackColor = true;
            // 
            // pbWarning
            // 
            this.pbWarning.BackColor = System.Drawing.SystemColors.Window;
            this.pbWarning.Image = global::Evritra.SystemUpdatePatch.Properties.Resources.Warning;
            resources.ApplyResources(this.pbWarning, "pbWarning");
            this.pbWarning.Name = "pbWarning";
            this.pbWarning.TabStop = false;
            // 
            // SearchConnectionFailMessageBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_TryAgain);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pbWarning);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchConnectionFailMessageBox";
            this.Load += new System.EventHandler(this.NewSearchConnectionFailMessageBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbWarning)).EndInit();
            this.ResumeLayout(false);

        }

        private void NewSearchConnectionFailMessageBox_Load(object sender, EventArgs e) {
            string strTvt = ConfigManager.TVTAppName;
            if (string.IsNullOrEmpty(strTvt)) {
                strTvt = "Unknown Application";
            }

            label2.Text = label2.Text.Replace("{0}", strTvt);

            DpiAutoSize.controlAutoSize(this);
        }
    }
}
