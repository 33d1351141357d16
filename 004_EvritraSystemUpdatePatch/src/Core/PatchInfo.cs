/*
 * Holds the fields of one manifest entry that PatchSearcher filters on and that MainForm reads
 * when it reports the result.
 */
namespace Evritra.SystemUpdatePatch.Core {
    using System.Collections;

    /// <summary>
    /// One Patch, Update or SelfUpdator node of the manifest.
    /// </summary>
    internal class PatchInfo {
        internal string Description { get; set; }
        internal long Size { get; set; }
        internal string ReleaseDate { get; set; }
        internal SeverityLevelEnum Severity { get; set; }
        internal string LongTime { get; set; }
        internal string CabFilePath { get; set; }
        internal Command ApplicabilityCommand { get; set; }
        internal Command InstallCommand { get; set; }
        internal bool CustomMode { get; set; }
        /// <summary>
        /// GetSuccessRetCode reads this only when CustomMode is true. Otherwise NeedReboot decides
        /// the exit code.
        /// </summary>
        internal RebootTypeForCustomModeEnum RebootType { get; set; }
        internal bool NeedReboot { get; set; }
        /// <summary>
        /// A null value lets the patch pass the platform check. Otherwise ApplicabilityChecker must
        /// accept the list.
        /// </summary>
        internal string[] Platform { get; set; }
        internal bool Test { get; set; }
        internal ArrayList ARRAYExtra { get; set; }
    }
}
