namespace Evritra.SystemUpdatePatch.Core {
    using System;

    /// <summary>
    /// The crash that WER reported, as passed on Sup's command line.
    /// </summary>
    internal class CrashInformation {
        private static readonly string[] Switches = { "appname", "appversion", "applinkdate", "modulename", "moduleversion", "modulelinkdate", "P7", "P8", "P9" };

        /// <summary>
        /// The nine crash fields in the order appname, appversion, applinkdate, modulename,
        /// moduleversion, modulelinkdate, P7, P8, P9.
        /// </summary>
        internal string[] CrashInfo { get; private set; }

        internal static CrashInformation GetCrashInfoFromParameterParser(ParameterParser parser) {
            string[] crashInfo = new string[Switches.Length];
            for (int i = 0; i < Switches.Length; i++) {
                crashInfo[i] = parser[Switches[i]];
                if (crashInfo[i] == null) {
                    throw new ArgumentException("The crash field is missing.", Switches[i]);
                }
            }
            return new CrashInformation { CrashInfo = crashInfo };
        }
    }
}
