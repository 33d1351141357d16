namespace Evritra.SystemUpdatePatch.Core {
    internal static class WorkObject {
        private static CrashInformation crashInformation;
        internal static CrashInformation CrashInformation {
            get {
                return crashInformation;
            }
            set {
                crashInformation = value;
            }
        }

        private static UpdateInformation updateInformation;
        internal static UpdateInformation UpdateInformation {
            get {
                return updateInformation;
            }
            set {
                updateInformation = value;
            }
        }

        private static PatchInfo patchInfo;

        internal static PatchInfo PatchInfo {
            get {
                return patchInfo;
            }
            set {
                patchInfo = value;
            }
        }
    }
}
