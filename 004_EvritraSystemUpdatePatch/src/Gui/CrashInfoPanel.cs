/*
 * A user control of four rows, each a caption label beside a value label; SetText fills the
 * values.
 */
namespace Evritra.SystemUpdatePatch.Gui {
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the application and module of a crash with their versions.
    /// </summary>
    public class CrashInfoPanel : UserControl {
        /// <summary>
        /// Indexes 0 to 3 hold application name, application version, module name and module
        /// version, the same order SetText writes them.
        /// </summary>
        private readonly Label[] values = new Label[4];

        public CrashInfoPanel() {
            string[] names = { "Application name:", "Application version:", "Module name:", "Module version:" };
            for (int i = 0; i < names.Length; i++) {
                // Rows sit 22 pixels apart and labels are 20 pixels high, so row 3 is at y 66.
                // Values start at x 155, just past the 150-wide captions.
                Controls.Add(new Label { Text = names[i], Location = new Point(0, i * 22), Size = new Size(150, 20) });
                values[i] = new Label { Location = new Point(155, i * 22), Size = new Size(400, 20) };
                Controls.Add(values[i]);
            }
        }

        public void SetText(string appName, string appVersion, string moduleName, string moduleVersion) {
            values[0].Text = appName;
            values[1].Text = appVersion;
            values[2].Text = moduleName;
            values[3].Text = moduleVersion;
        }
    }
}
