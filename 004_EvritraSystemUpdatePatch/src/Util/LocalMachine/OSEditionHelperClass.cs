/*
 * Reads ProductType, SuiteMask and optionally OperatingSystemSKU from the WMI
 * Win32_OperatingSystem class into static fields, then turns them into edition strings such as
 * "WinXPHome", "WinVistaBusiness" or "Win7Professional". Each public Get method first calls
 * InitializeParameters and returns "Invalid" if that reports failure. Otherwise it builds a prefix
 * and appends an edition name chosen from the stored values. The fields are shared by all callers
 * and keep their values between calls, so a call that skips the SKU read leaves operatingSystemSKU
 * as an earlier call set it.
 */
namespace Evritra.SystemUpdatePatch.Util.LocalMachine
{
    using System;
    using System.Globalization;
    using System.Management;
    using Evritra.SystemUpdatePatch.Util.Logging;

    /// <summary>
    /// This class will help you to get the Windows OS edition.
    /// </summary>
    internal class OSEditionHelperClass
    {
        /// <summary>
        /// SUITE_MASK of the running operating system.
        /// </summary>
        private static int suiteMask;

        /// <summary>
        /// Operating System Sku
        /// </summary>
        private static int operatingSystemSKU;

        /// <summary>
        /// Product type.
        /// </summary>
        private static int productType;

        /// <summary>
        /// Invalid parameter.
        /// </summary>
        private const string INVALID = "Invalid";

        /// <summary>
        /// Gets Windows XP ID by WMI
        /// </summary>
        /// <returns>Windows XP ID.</returns>
        public static string GetWindowsXPID()
        {
            string ret = INVALID;

            // The SKU is not read here, because only the suite mask decides the result.
            if (InitializeParameters(false))
            {
                ret = "WinXP";

                // 0x200 is the only suite bit tested; a mask without it, including zero, reports
                // Professional.
                if ((suiteMask & 0x00000200) != 0)
                {
                    // For a mask of 0x310, 0x310 & 0x200 = 0x200, which gives "WinXPHome"; 0x110
                    // gives "WinXPProfessional".
                    ret += "Home";
                }
                else
                {
                    ret += "Professional";
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets Windows Vista ID by WMI
        /// </summary>
        /// <returns>Windows Vista ID</returns>
        public static string GetWindowsVistaID()
        {
            string ret = INVALID;

            if (InitializeParameters(true))
            {
                ret = "WinVista";

                // A SKU in the explicit list below turns the whole result back into "Invalid". A
                // value matched by no case, such as 0 or 16, leaves the bare prefix "WinVista" as
                // the result.
                switch (operatingSystemSKU)
                {
                    case 1:
                        ret += "Ultimate";
                        break;
                    case 2:
                    case 5:
                        ret += "HomeBasic";
                        break;
                    case 3:
                        ret += "HomePremium";
                        break;
                    case 4:
                        ret += "Enterprise";
                        break;
                    case 6:
                        ret += "Business";
                        break;
                    case 11:
                        ret += "Starter";
                        break;
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                        ret = INVALID;
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets Windows 7 ID by WMI
        /// </summary>
        /// <returns>Windows 7 ID</returns>
        public static string GetWindows7ID()
        {
            string ret = INVALID;

            if (InitializeParameters(true))
            {
                ret = "Win7";

                // Mapped values are 1–5, 11, 26–28, 48 and 49. The listed values 7–10, 12–15,
                // 17–25 and 29–46 give "Invalid". Anything else, including 0, 6, 16, 47 or 50,
                // returns plain "Win7".
                switch (operatingSystemSKU)
                {
                    case 1:
                    case 28:
                        ret += "Ultimate";
                        break;
                    case 4:
                    case 27:
                        ret += "Enterprise";
                        break;
                    case 2:
                    case 5:
                        ret += "HomeBasic";
                        break;
                    case 3:
                    case 26:
                        ret += "HomePremium";
                        break;
                    case 11:
                        ret += "Starter";
                        break;
                    case 48:
                    case 49:
                        ret += "Professional";
                        break;
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 29:
                    case 30:
                    case 31:
                    case 32:
                    case 33:
                    case 34:
                    case 35:
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                        ret = INVALID;
                        break;
                }
            }

            return ret;
        }
        /// <summary>
        /// Initialize OS version info from WMI.
        /// </summary>
        /// <param name="getSKU">Whether to get OS sku.</param>
        /// <returns>Initialization status.</returns>
        private static bool InitializeParameters(bool getSKU)
        {
            // Starts as true, and only an exception reaching an outer catch clears it. An empty
            // query result also returns true and leaves the fields unchanged, which is zero before
            // any read.
            bool ret = true;

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                // If WMI returns more than one instance, each overwrites the fields and the last
                // one wins.
                foreach (ManagementObject os in searcher.Get())
                {
                    try
                    {
                        // Only ManagementException is caught here. A null property value, or text
                        // that int.Parse rejects, throws another exception type; that reaches the
                        // outer catch and makes the method return false.
                        productType = int.Parse(os["ProductType"].ToString(), CultureInfo.InvariantCulture);
                    }
                    catch (ManagementException e)
                    {
                        EventLogger.WriteException(string.Format(
                        "Failed to get the ProductType of the system. Error message: {0}",
                        e.Message));
                        // Fallback for when the property cannot be read; the method still returns
                        // true.
                        productType = 1;
                    }

                    try
                    {
                        suiteMask = int.Parse(os["SuiteMask"].ToString(), CultureInfo.InvariantCulture);
                    }
                    catch (ManagementException e)
                    {
                        EventLogger.WriteException(string.Format(
                        "Failed to get the SuiteMask of the system. Error message: {0}",
                        e.Message));
                        // With this fallback GetWindowsXPID reports Home, since 0x200 is the bit
                        // it tests.
                        suiteMask = 0x00000200;    // Default value
                    }

                    if (getSKU)
                    {
                        // Unlike the two reads above, this one has no inner catch. Any failure
                        // here ends the loop and the method returns false, possibly after
                        // productType and suiteMask were already updated.
                        operatingSystemSKU = int.Parse(os["OperatingSystemSKU"].ToString(), CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (ManagementException e)
            {
                EventLogger.WriteException(string.Format(
                    "Failed to get the OS edition of the system. Error message: {0}",
                    e.Message));

                ret = false;
            }
            catch (Exception e)
            {
                // Exceptions other than ManagementException, such as the parse failures above, are
                // logged the same way and also give false.
                EventLogger.WriteException(string.Format(
                    "Failed to get the OS edition of the system. Error message: {0}",
                    e.Message));

                ret = false;
            }

            return ret;
        }
    }
}
