namespace Evritra.SystemUpdatePatch.Gui.MessageBoxes {
    /// <summary>
    /// Tells the user that the patch could not be installed.
    /// </summary>
    public class InstallFailMessageBox : OkMessageBox {
    }
}
