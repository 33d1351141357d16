/*
 * Marks the license agreement as accepted by writing the string value EULAAccepted = "true" under
 * a fixed HKEY_LOCAL_MACHINE key, creating the key path when it is absent. Any exception, such as
 * denied write access, is swallowed, so the program ends silently either way.
 */
using Microsoft.Win32;

namespace seteulaflag
{
    class Program
    {
        static void Main(string[] args)
        {
            // Set EULA flag
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", true);
                // OpenSubKey returns null rather than throwing when the key does not exist.
                if (rk == null)
                {
                    // CreateSubKey builds every missing level of the relative path beneath
                    // SOFTWARE in one call.
                    RegistryKey rk2 =
                        Registry.LocalMachine.OpenSubKey("SOFTWARE", true)
                            .CreateSubKey(@"Evritra\System Update\Preferences\UserSettings\General");
                    if (rk2 != null) rk2.SetValue("EULAAccepted", "true");
                }
                else
                {
                    rk.SetValue("EULAAccepted", "true");
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
