namespace Evritra.SystemUpdatePatch.Gui.MessageBoxes {
    /// <summary>
    /// Tells the user that the text is longer than 255 characters.
    /// </summary>
    public class CharacterLimitMessageBox : OkMessageBox {
    }
}
