namespace Evritra.SystemUpdatePatch.Properties {
    using System.Drawing;

    /// <summary>
    /// The images of the windows: blank placeholders until the art is drawn.
    /// </summary>
    internal class Resources {
        internal static Bitmap Warning { get { return new Bitmap(32, 32); } }
        internal static Bitmap MoreDetails { get { return new Bitmap(16, 16); } }
        internal static Bitmap HideDetails { get { return new Bitmap(16, 16); } }
    }
}
