/*
 * Parses a four-part platform string of the form ARCH.EDITION.SERVICEPACK.BUILD into a
 * CPU-architecture flag set, an OS-edition flag set, a minimum service pack and a build number.
 * IfTargeting then tests those values against the running machine through SystemInfo. Matching
 * ignores case because both the input and the compared text are upper-cased with the invariant
 * culture. A "*" or "?" in a part widens it: to several architectures or editions, to any service
 * pack, or to the machine's own build. Bad input makes the constructor throw, so a Platform that
 * exists holds parsed values.
 */
using System;
using System.Globalization;

namespace Evritra.SystemUpdatePatch.Util.LocalMachine
{
    internal class Platform
    {
        private CPUArchitecture cpuArchitecture;
        private OS_Edition os_Edition;
        /// <summary>
        /// In splevel, int.MinValue means any service pack; build holds the exact build to require.
        /// </summary>
        private int splevel = 0;
        private int build = 0;

        public Platform(string p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("Platform string is null.");
            }

            // For example "x86.win7ultimate.servicepack1.1234" becomes X86, Win7Ultimate, service
            // pack 1 and build 1234. A string with three or five dot-separated parts is rejected.
            string[] pstrings = p.ToUpper(CultureInfo.InvariantCulture).Split('.');
            if (pstrings.Length != 4)
            {
                throw new ArgumentException("Platform string is invalid");
            }
            
            //X86, X64 IA64, X86+X64+IA64
            string arch = pstrings[0];
            // Trim allows spaces around a part, so " X64 " is accepted. "*64" selects both 64-bit
            // architectures and "*" selects all three.
            switch (arch.Trim()){
                case "X86":
                    cpuArchitecture = CPUArchitecture.X86;
                    break;
                case "X64":
                    cpuArchitecture = CPUArchitecture.X64;
                    break;
                case "IA64":
                    cpuArchitecture = CPUArchitecture.IA64;
                    break;
                case "*64":
                case "?64":
                    cpuArchitecture = CPUArchitecture.X64 | CPUArchitecture.IA64;
                    break;
                case "*":
                case "?":
                    cpuArchitecture = CPUArchitecture.X86 | CPUArchitecture.X64 | CPUArchitecture.IA64;
                    break;
                default:
                     throw new ArgumentException(string.Format("{0} is Unsupported CPU arichitecture.",pstrings[0]), p) ;
            }

            string os_edition = pstrings[1];
            // A family name, with or without a trailing "*" or "?", selects every edition of that
            // family; for example "WIN7*" combines all six Win7 flags. "*" alone selects every
            // edition listed, from XP to Win9.
            switch (os_edition.Trim())
            {
                case "WINXP":
                case "WINXP*":
                case "WINXP?":
                    os_Edition = OS_Edition.WinXPStarter | OS_Edition.WinXPHome | OS_Edition.WinXPProfessional | OS_Edition.WinXPTabletPC | OS_Edition.WinXPMediaCenter;
                    break;
                case "WINXPSTARTER":
                    os_Edition = OS_Edition.WinXPStarter;
                    break;
                case "WINXPPROFESSIONAL":
                    os_Edition = OS_Edition.WinXPProfessional;
                    break;
                case "WINXPHOME":
                    os_Edition = OS_Edition.WinXPHome;
                    break;
                case "WINXPTABLETPC":
                    os_Edition = OS_Edition.WinXPTabletPC;
                    break;
                case "WINXPMEDIACENTER":
                    os_Edition = OS_Edition.WinXPMediaCenter;
                    break;
                case "WINVISTA":
                case "WINVISTA*":
                case "WINVISTA?":
                    os_Edition = OS_Edition.WinVistaStarter | OS_Edition.WinVistaHomeBasic | OS_Edition.WinVistaHomePremium | OS_Edition.WinVistaBusiness | OS_Edition.WinVistaEnterprise | OS_Edition.WinVistaUltimate;
                    break;
                case "WINVISTASTARTER":
                    os_Edition = OS_Edition.WinVistaStarter;
                    break;
                case "WINVISTAHOMEBASIC":
                    os_Edition = OS_Edition.WinVistaHomeBasic;
                    break;
                case "WINVISTAHOMEPREMIUM":
                    os_Edition = OS_Edition.WinVistaHomePremium;
                    break;
                case "WINVISTABUSINESS":
                    os_Edition = OS_Edition.WinVistaBusiness;
                    break;
                case "WINVISTAENTERPRISE":
                    os_Edition = OS_Edition.WinVistaEnterprise;
                    break;
                case "WINVISTAULTIMATE":
                    os_Edition = OS_Edition.WinVistaUltimate;
                    break;
                case "WIN7":
                case "WIN7*":
                case "WIN7?":
                    os_Edition = OS_Edition.Win7Starter | OS_Edition.Win7HomeBasic | OS_Edition.Win7HomePremium | OS_Edition.Win7Professional | OS_Edition.Win7Enterprise | OS_Edition.Win7Ultimate;
                    break;
                case "WIN7STARTER":
                    os_Edition = OS_Edition.Win7Starter;
                    break;
                case "WIN7HOMEBASIC":
                    os_Edition = OS_Edition.Win7HomeBasic;
                    break;
                case "WIN7HOMEPREMIUM":
                    os_Edition = OS_Edition.Win7HomePremium;
                    break;
                case "WIN7PROFESSIONAL":
                    os_Edition = OS_Edition.Win7Professional;
                    break;
                case "WIN7ENTERPRISE":
                    os_Edition = OS_Edition.Win7Enterprise;
                    break;
                case "WIN7ULTIMATE":
                    os_Edition = OS_Edition.Win7Ultimate;
                    break;
                case "WIN8":
                case "WIN8*":
                case "WIN8?":
                    os_Edition = OS_Edition.Win8;
                    break;
                case "WIN81":
                case "WIN81*":
                case "WIN81?":
                    os_Edition = OS_Edition.Win81;
                    break;
                case "WIN82":
                case "WIN82*":
                case "WIN82?":
                    os_Edition = OS_Edition.Win82;
                    break;
                case "WIN9":
                case "WIN9*":
                case "WIN9?":
                    os_Edition = OS_Edition.Win9;
                    break;
                case "*":
                case "?":
                    os_Edition = OS_Edition.WinXPStarter | OS_Edition.WinXPHome | OS_Edition.WinXPProfessional | OS_Edition.WinXPTabletPC | OS_Edition.WinXPMediaCenter |
                                OS_Edition.WinVistaStarter | OS_Edition.WinVistaHomeBasic | OS_Edition.WinVistaHomePremium | OS_Edition.WinVistaBusiness | OS_Edition.WinVistaEnterprise | OS_Edition.WinVistaUltimate |
                                OS_Edition.Win7Starter | OS_Edition.Win7HomeBasic | OS_Edition.Win7HomePremium | OS_Edition.Win7Professional | OS_Edition.Win7Enterprise | OS_Edition.Win7Ultimate |
                                OS_Edition.Win8 | OS_Edition.Win81 | OS_Edition.Win82 |
                                OS_Edition.Win9;
                    break;
                default:
                    throw new ArgumentException(string.Format("{0} is unsupported OS edition.",pstrings[1]), p);

            }

            string sp = pstrings[2].Trim();
            // A wildcard anywhere in this part, such as "SP*", makes IfTargeting skip the
            // service-pack test.
            if (sp.Contains("*") || sp.Contains("?"))
            {
                splevel = int.MinValue;
            }
            else if (!int.TryParse(sp.Trim().Replace("SERVICEPACK", ""), out splevel))
            {
                // Only the literal text "SERVICEPACK" is stripped before parsing. So
                // "SERVICEPACK2" and "2" both give 2, while "SP2" fails and throws.
                throw new ArgumentException("Invalid service pack level.");
            }

            string b = pstrings[3].Trim();
            if (b.Contains("*") || b.Contains("?"))
            {
                // A wildcard build is replaced by the current machine's build number, so the exact
                // comparison in IfTargeting passes on the machine that created this object.
                build = SystemInfo.GetBuildNumber();
            }
            else if (!int.TryParse(b.Trim(), out build))
            {
                throw new ArgumentException("Invalid build number.");
            }
        }

        //To check whether the current platform apply to this entry
        public bool IfTargeting()
        {
            // Each test below returns false as soon as it fails, in the order CPU, edition,
            // service pack, build.
            string cpu = SystemInfo.GetCPUArchitecture();
            // The architecture check is a substring test on the upper-cased name text of the flag
            // value; for example, text "X64" contains a current CPU reported as "x64".
            if (!(this.cpuArchitecture.ToString().ToUpper(CultureInfo.InvariantCulture).Contains(cpu.ToUpper(CultureInfo.InvariantCulture))))
                return false;

            string osVersionString = SystemInfo.GetOSAndEdition();
            if (osVersionString == "Win8")
            {
                // "WIN8" is a substring of "WIN81" and "WIN82", so those names are removed first.
                // Without that, an entry for Win81 only would also match a Win8 machine.
                if (!(this.os_Edition.ToString().ToUpper(CultureInfo.InvariantCulture).Replace("WIN81", "").Replace("WIN82", "").Contains(osVersionString.ToUpper(CultureInfo.InvariantCulture))))
                    return false;
            }
            else
            {
                // Other editions use a plain substring test against the machine string from
                // GetOSAndEdition.
                if (!(this.os_Edition.ToString().ToUpper(CultureInfo.InvariantCulture).Contains(osVersionString.ToUpper(CultureInfo.InvariantCulture))))
                    return false;
            }
            int sp = SystemInfo.GetServicePack();
            if (splevel != int.MinValue)
            {
                // The machine's service pack must be at least the required one. An entry for SP1
                // matches SP1 or SP2 but not SP0.
                if (sp < this.splevel)
                    return false;
            }

            int buildnumber = SystemInfo.GetBuildNumber();
            if (build != int.MinValue)
            {
                // Builds must be equal. A build parsed as int.MinValue would skip this test, but a
                // wildcard build is stored as the current build instead.
                if (build != buildnumber)
                    return false;
            }

            return true;
        }
    }
}
