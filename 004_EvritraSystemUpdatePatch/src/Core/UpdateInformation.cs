namespace Evritra.SystemUpdatePatch.Core {
    using System;

    /// <summary>
    /// The installed version of the application that asks for its own update.
    /// </summary>
    internal class UpdateInformation {
        private string appVersion;

        internal static UpdateInformation GetUpdateInfoFromParameterParser(ParameterParser parser) {
            if (parser["appversion"] == null) {
                throw new ArgumentException("The application version is missing.", "appversion");
            }
            return new UpdateInformation { appVersion = parser["appversion"] };
        }

        /// <summary>
        /// The appversion as passed, compared with each Version node of the manifest.
        /// </summary>
        public override string ToString() {
            return appVersion;
        }
    }
}
