namespace Evritra.SystemUpdatePatch.Gui {
    using System.Windows.Forms;

    /// <summary>
    /// The base of the child forms: not top level and without a border, hosted in MainForm, so
    /// that its ParentForm is MainForm.
    /// </summary>
    public class ChildFormBase : Form {
        public ChildFormBase() {
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
        }
    }
}
