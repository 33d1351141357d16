using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evritra.SystemUpdatePatch.Util
{
    /// <summary>
    /// Scales the windows, laid out at 96 DPI, to the screen's DPI.
    /// </summary>
    class DpiAutoSize
    {
        private static float dpiRatio = 1;
        internal static float DpiRatio { get { return dpiRatio; } }

        internal static void InitDpiRatio()
        {
            try
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpiRatio = graphics.DpiX / 96;
                }
            }
            catch (Exception)
            {
                // No screen to ask: the windows keep their size.
                dpiRatio = 1;
            }
        }

        internal static void controlAutoSize(Control control)
        {
            if (dpiRatio == 1)
            {
                return;
            }
            control.Scale(new SizeF(dpiRatio, dpiRatio));
        }
    }
}
