/*
 * Decides whether a patch applies to this machine, in two ways: by matching the patch's list of
 * platform names against the machine, and by running an applicability command from the
 * ExtractFolder under ConfigManager.ExecuteFolder.
 */
using System;
using Evritra.SystemUpdatePatch.Core;
using Evritra.SystemUpdatePatch.SupEnvironment;
using System.IO;
using Evritra.SystemUpdatePatch.Util.Logging;
using Evritra.SystemUpdatePatch.Util.LocalMachine;

namespace Evritra.SystemUpdatePatch.Engine
{
    class ApplicabilityChecker
    {
        /// <summary>
        /// An empty array means the patch targets every platform. Otherwise one matching non-empty
        /// entry is enough, so {"", "bad", "match"} gives true, while an array of only empty
        /// strings gives false. A null array throws.
        /// </summary>
        internal static bool IsTargetedPlatform(string[] platforms)
        {
            bool targeting = false;
            if (platforms.Length > 0)
            {
                foreach (string platform in platforms)
                {
                    if (platform == string.Empty) continue;
                    if(IsTargetedPlatform(platform))
                    {
                        targeting=true;
                        break;
                    }
                }
            }
            else
            {
                targeting = true;
            }
            return targeting;
        }

        #region Check the patch can apply on custom with Applicable cmd
        /// <summary>
        /// The command runs with its window shown. The result is true only when its exit code is
        /// one of the command's expected codes.
        /// </summary>
        internal static bool Verify(Command cmd)
        {
            // Set working directory.
            cmd.SetWorkingDirectory(Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder"));
            bool hideStatus = false;
            return cmd.Run(hideStatus);
        }
        #endregion

        /// <summary>
        /// A name that Platform rejects with an ArgumentException is logged and counted as not
        /// targeted, so it does not stop the other entries from being checked.
        /// </summary>
        private static bool IsTargetedPlatform(string platform)
        { 
            bool ret = false;

            if(!string.IsNullOrEmpty(platform))
            {
                try
                {
                    Platform curPlatform = new Platform(platform);
                    ret = curPlatform.IfTargeting();
                }
                catch (ArgumentException ex)
                {
                    EventLogger.WriteError(string.Format("{0} is not a valid platform. Error message: {1}", platform, ex.Message));
                }
            }

            return ret;
        }
    }
}
