/*
 * Reads a manifest XML file and turns its Patch, Update and SelfUpdator elements into PatchInfo
 * objects. Each lookup opens the file anew and walks it with the shared reader xr. It cuts every
 * candidate element out as a string with ReadOuterXml, tests that string with a Match overload,
 * and only then builds the result with GetPatchInfoFromInnerXml or GetSelfUpdatorFromInnerXml,
 * which parse the string again with their own reader. Since xr is reassigned by each lookup and is
 * only valid while that lookup's stream is open, lookups on one instance must not overlap.
 * Building a patch also writes notification, custom mode and reboot settings into ConfigManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evritra.SystemUpdatePatch.SupEnvironment;
using System.Xml;
using System.IO;
using Evritra.SystemUpdatePatch.Util.Logging;

namespace Evritra.SystemUpdatePatch.Core
{
    /// <summary>
    /// Holds only the manifest path; the file is not opened until a lookup method runs, and each
    /// lookup reads it again from the start.
    /// </summary>
    class ManifestParser
    {
        /// <summary>
        /// Reader over the manifest for the lookup in progress; ReadToNext works on this field, so
        /// every lookup assigns it before its loop begins.
        /// </summary>
        XmlReader xr;
        string manifestFile;
        public ManifestParser(string manifestFile)
        {
            this.manifestFile = manifestFile;
        }

        /// <summary>
        /// Get all the PatchInfo of manifest.xml which match crash information.
        /// </summary>
        /// <param name="crashInformation">WER message</param>
        /// <returns>List of PatchInfo</returns>
        internal ArrayList GetPatchInfo(CrashInformation crashInformation,ref List<string> werfailureidlist)
        {
            XmlReaderSettings xrs = new XmlReaderSettings();
            
            xrs.IgnoreWhitespace = true;
            xrs.IgnoreComments = true;

            // Collects matching patches in file order; an empty list means no Patch matched, and
            // werfailureidlist gets exactly one entry per patch added here.
            ArrayList arlPatchInfos = new ArrayList();
            // A missing or unreadable manifest makes the StreamReader constructor throw, and
            // nothing in this method catches it.
            using(StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);
                while (ReadToNext("Patch"))
                {
                    // ReadOuterXml moves the reader past the whole Patch element, so nested Patch
                    // nodes are not visited twice.
                    string innerXml = xr.ReadOuterXml();
                    // This Match overload appends the identifier of the matching Event to
                    // werfailureidlist itself, so the id is recorded before the patch is added.
                    if (!Match(innerXml, crashInformation,ref werfailureidlist))
                        continue;
                    arlPatchInfos.Add(GetPatchInfoFromInnerXml(innerXml));
                }
            }
            return arlPatchInfos;
        }

        /// <summary>
        /// Walks Update elements instead of Patch elements and keeps those whose Versions list
        /// holds the text of updateInformation.ToString().
        /// </summary>
        internal ArrayList GetPatchInfo(UpdateInformation updateInformation)
        {
            XmlReaderSettings xrs = new XmlReaderSettings();

            xrs.IgnoreWhitespace = true;
            xrs.IgnoreComments = true;

            ArrayList arlPatchInfos = new ArrayList();
            using (StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);
                while (ReadToNext("Update"))
                {
                    string innerXml = xr.ReadOuterXml();
                    // Non-matching Update elements are skipped; ReadOuterXml has already moved the
                    // reader past them, so the loop simply looks for the next one.
                    if (!Match(innerXml, updateInformation))
                        continue;
                    arlPatchInfos.Add(GetPatchInfoFromInnerXml(innerXml));
                }
            }
            return arlPatchInfos;
        }

        /// <summary>
        /// Get patch information by Werfailureid
        /// </summary>
        /// <param name="werID"></param>
        /// <returns></returns>
        internal PatchInfo GetPatchInfo(string werID)
        {
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.IgnoreWhitespace = true;
            xrs.IgnoreComments = true;

            using(StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);
                while (ReadToNext("Patch"))
                {
                    string innerXml = xr.ReadOuterXml();
                    // Only the Event id attribute is compared here; no crash fields are checked
                    // for this lookup.
                    if (!Match(innerXml, werID))
                        continue;
                    // The first matching Patch in file order is returned at once, and later
                    // matches are never examined.
                    return GetPatchInfoFromInnerXml(innerXml);
                }
            }
            // Reached when the file holds no Patch or none has an Event with this id.
            return null;
        }

        /// <summary>
        /// Get the latest SUP patch information
        /// </summary>
        /// <returns></returns>
        internal PatchInfo GetSelfUpdator()
        {
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.IgnoreWhitespace = true;
            xrs.IgnoreComments = true;
            using(StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);
                // Only the first SelfUpdator element in the file is considered.
                if (xr.ReadToFollowing("SelfUpdator"))
                {
                    string innerXml = xr.ReadOuterXml();

                    // version_of_SUP_exe < version_of_SelfUpdator_node
                    bool flag = false;
                    using (StringReader stringReader = new StringReader(innerXml))
                    {
                        XmlTextReader xmlReader = new XmlTextReader(stringReader);
                        // A SelfUpdator without a Version child leaves flag false, so the method
                        // returns null.
                        if (xmlReader.ReadToFollowing("Version"))
                        {
                            string version = xmlReader.ReadInnerXml();

                            // Both the running product version and the Version node text must be
                            // strings System.Version accepts, otherwise the constructor throws out
                            // of this method.
                            Version curVersion = new Version(System.Windows.Forms.Application.ProductVersion);
                            Version newVersion = new Version(version);
                            if (newVersion.CompareTo(curVersion) > 0)
                            {
                                EventLogger.WriteInfo(string.Format("A self updating patch is available, the version after upgrading is {0}",
                                    newVersion.ToString()));
                                flag = true;
                            }
                        }
                    }
                    if (flag)
                    {
                        // The version check reparses innerXml on its own reader, so the builder
                        // starts again from the top of the SelfUpdator element.
                        return GetSelfUpdatorFromInnerXml(innerXml);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the shared reader to the next element of that name. ReadOuterXml leaves the reader
        /// on the node after the element it read, which is already the next one when no
        /// whitespace stands between the two, and ReadToFollowing would step past it.
        /// </summary>
        private bool ReadToNext(string name)
        {
            // When the reader already sits on a matching element it is reported without moving;
            // otherwise ReadToFollowing searches forward and returns false at end of file, which
            // ends the caller's loop.
            return (xr.NodeType == XmlNodeType.Element && xr.Name == name) || xr.ReadToFollowing(name);
        }

        /// <summary>
        /// Match if the inner Xml contents corresponds to the crash.
        ///
        /// </summary>
        /// <param name="innerXml"></param>
        /// <param name="crashInformation"></param>
        /// <returns>true if corresponds,otherwise false.</returns>
        /// <remarks>
        /// Any of the node having an attribute called "ignore" with value of "true"
        /// would be comparsed ignoring it.such as:
        ///  <P7 ignore="true"></P7>
        /// </remarks>
        private bool Match(string innerXml, CrashInformation crashInformation,ref List<string> werfailureidlist)
        {
            // Stays false unless some Event under Fixes matches; a Patch without Fixes or without
            // Events never matches.
            bool flag = false;
            using (StringReader stringReader = new StringReader(innerXml))
            {
                XmlTextReader xmlReader = new XmlTextReader(stringReader);

                if (xmlReader.ReadToFollowing("Fixes"))
                {
                    // Events are tried in turn; the first match records its id and breaks, so each
                    // Patch adds at most one entry to werfailureidlist.
                    while (xmlReader.ReadToFollowing("Event"))
                    {
                        string msfailurename = "";
                        string msfailureid = "";
                        bool canignored = false;
                        bool ignored = false;

                        msfailurename = xmlReader["MSFailurename"];
                        msfailureid = xmlReader["MSFailureID"];
                        // TryParse leaves canignored false when the attribute is missing or not a
                        // boolean, so only a value such as true or True marks the whole Event as
                        // matching any crash.
                        bool.TryParse(xmlReader["ignore"], out canignored);

                        if (!canignored)
                        {
                            // The nine fields are read forward in a fixed order and compared with
                            // CrashInfo items 0 through 8, so the manifest must list them in this
                            // order and CrashInfo must hold at least nine items.
                            xmlReader.ReadToFollowing("AppName");
                            // A field's own ignore attribute skips only that one comparison; the
                            // other fields are still checked.
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string appName = xmlReader.ReadInnerXml();
                                // Ordinal, case-insensitive comparison: App.EXE equals app.exe,
                                // but any other difference, such as extra spaces, fails.
                                if (string.Compare(appName, crashInformation.CrashInfo[0], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    // continue leaves the reader where it stopped, and the loop's
                                    // ReadToFollowing for Event searches on from that point.
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("AppVer");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string appVer = xmlReader.ReadInnerXml();
                                if (string.Compare(appVer, crashInformation.CrashInfo[1], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("AppLinkDate");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string appLinkDate = xmlReader.ReadInnerXml();
                                if (string.Compare(appLinkDate, crashInformation.CrashInfo[2], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("ModName");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string modName = xmlReader.ReadInnerXml();
                                if (string.Compare(modName, crashInformation.CrashInfo[3], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("ModVer");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string modVer = xmlReader.ReadInnerXml();
                                if (string.Compare(modVer, crashInformation.CrashInfo[4], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("ModLinkDate");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string modLinkDate = xmlReader.ReadInnerXml();
                                if (string.Compare(modLinkDate, crashInformation.CrashInfo[5], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("P7");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string p7 = xmlReader.ReadInnerXml();
                                if (string.Compare(p7, crashInformation.CrashInfo[6], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("P8");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string p8 = xmlReader.ReadInnerXml();
                                if (string.Compare(p8, crashInformation.CrashInfo[7], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }

                            xmlReader.ReadToFollowing("P9");
                            bool.TryParse(xmlReader["ignore"], out ignored);
                            if (!ignored)
                            {
                                string p9 = xmlReader.ReadInnerXml();
                                if (string.Compare(p9, crashInformation.CrashInfo[8], StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    continue;
                                }
                            }
                            // Reached only when all nine fields either matched or were marked
                            // ignore.
                            flag = true;
                            string aaa = "undefined";
                            string bbb = "undefined";
                            // An empty or missing attribute stays "undefined".
                            if (!string.IsNullOrEmpty(msfailurename))
                                aaa = msfailurename;
                            if (!string.IsNullOrEmpty(msfailureid))
                                bbb = msfailureid;

                            // The recorded id joins the two Event attributes with an underscore;
                            // for example, a name of X with no id attribute gives X_undefined.
                            werfailureidlist.Add(aaa+ "_" + bbb);
                            break;
                        }
                        else
                        {
                            // An Event with ignore set to true matches without reading any of its
                            // fields, and records its id the same way.
                            flag = true;
                            string aaa = "undefined";
                            string bbb = "undefined";
                            if (!string.IsNullOrEmpty(msfailurename))
                                aaa = msfailurename;
                            if (!string.IsNullOrEmpty(msfailureid))
                                bbb =  msfailureid;

                            werfailureidlist.Add(aaa + "_" + bbb);
                            break;
                        }
                       
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Match if the inner Xml contents correspond to the crash.
        ///
        /// </summary>
        /// <param name="innerXml"></param>
        /// <param name="updateinformation"></param>
        /// <returns></returns>
        /// <remarks>
        /// As we know, XPATH is supported since .NetFramework 3.0.
        /// To be compatiable with .NetFramework 2.0, we should take manual read method instead.
        /// </remarks>
        private bool Match(string innerXml, UpdateInformation updateinformation)
        {
            bool flag = false;  // match flag
            using (StringReader stringReader = new StringReader(innerXml))
            {
                XmlTextReader xmlReader = new XmlTextReader(stringReader);

                // Only Version elements after a Versions start tag are compared; an Update without
                // Versions never matches.
                if (xmlReader.ReadToFollowing("Versions"))
                {
                    while (xmlReader.ReadToFollowing("Version"))
                    {
                        // Each Version text is trimmed and compared ignoring case with
                        // updateinformation.ToString(), and the first equal one ends the search.
                        string nodeVer = xmlReader.ReadInnerXml().Trim();
                        string currentVer = updateinformation.ToString();

                        if (string.Compare(nodeVer, currentVer, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
            }
            return flag;
        }

        private bool Match(string innerXml, string werID)
        {
            bool flag = false;  // match flag
            using (StringReader stringReader = new StringReader(innerXml))
            {
                XmlTextReader xmlReader = new XmlTextReader(stringReader);

                if (xmlReader.ReadToFollowing("Fixes"))
                {
                    while (xmlReader.ReadToFollowing("Event"))
                    {
                        // The != operator on strings compares ordinally and case-sensitively, so
                        // the id attribute must equal werID exactly.
                        if (xmlReader["id"] != werID)
                        {
                            continue;
                        }
                        else
                        {
                            flag = true;
                            break;
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Retrieve Patchinfo from Xml file
        /// </summary>
        /// <param name="innerXml"></param>
        /// <returns></returns>
        private static PatchInfo GetPatchInfoFromInnerXml(string innerXml)
        {
            // These substring checks scan the raw XML for the element's opening tag, so the word
            // in a text, where '<' is escaped, does not turn on reading a node that is absent.
            bool appCmdline = false;
            if (innerXml.Contains("<ApplicabilityCmd"))
            {
                appCmdline = true;
            }
            bool platform = false;
            if (innerXml.Contains("<Platform"))
            {
                platform = true;
            }
            bool testMode = false;
            if (innerXml.Contains("<TestMode"))
            {
                testMode = true;
            }
            bool extra = false;
            if (innerXml.Contains("<Extra"))
            {
                extra = true;
            }

            // Required elements are read forward in a fixed order: Description, Size, ReleaseDate,
            // then Severity and Longtime in UpdatePatch mode, Path, InstallCmd, Reboot; optional
            // elements are read only when their flag was set above.
            PatchInfo patchInfo = new PatchInfo();
            using (StringReader stringReader = new StringReader(innerXml))
            {
                XmlTextReader xmlReader = new XmlTextReader(stringReader);

                // description
                xmlReader.ReadToFollowing("Description");
                patchInfo.Description = xmlReader.ReadInnerXml();

                // size
                xmlReader.ReadToFollowing("Size");
                // ReadElementContentAsLong throws when the Size text is not a valid integer, and
                // the exception leaves this method.
                patchInfo.Size = xmlReader.ReadElementContentAsLong();

                // release date
                xmlReader.ReadToFollowing("ReleaseDate");
                patchInfo.ReleaseDate = xmlReader.ReadInnerXml();

                // Severity, Longtime and CustomMode are read only in UpdatePatch mode; in the
                // other mode they keep their defaults.
                if (UpdateModeEnum.UpdatePatch == ConfigManager.UpdateMode)
                {
                    // severity
                    xmlReader.ReadToFollowing("Severity");
                    // ToUpper lets the manifest use any case: critical becomes CRITICAL; text that
                    // names no member makes Enum.Parse throw ArgumentException.
                    patchInfo.Severity = (SeverityLevelEnum)Enum.Parse(typeof(SeverityLevelEnum), xmlReader.ReadInnerXml().ToUpper());

                    // This sets shared ConfigManager state, so when several patches are parsed in
                    // one lookup, the last one parsed decides the notification method.
                    if (SeverityLevelEnum.CRITICAL == patchInfo.Severity)
                    {
                        ConfigManager.CurNotificationMethod = ConfigManager.NotificationMethodForCritical;
                    }
                    else
                    {
                        ConfigManager.CurNotificationMethod = ConfigManager.NotificationMethodForRecommended;
                    }

                    // long time
                    xmlReader.ReadToFollowing("Longtime");
                    patchInfo.LongTime = xmlReader.ReadInnerXml();
                }

                // cabinet file path
                xmlReader.ReadToFollowing("Path");
                // Path comes right after the mode-dependent elements, so it is found whichever
                // mode is active.
                patchInfo.CabFilePath = xmlReader.ReadInnerXml();

                // applicability command line
                string filePath = "";
                string arguments = "";
                int[] returnValues;
                // ApplicabilityCmd is optional, and without it ApplicabilityCommand is not set
                // here.
                if (appCmdline)
                {
                    xmlReader.ReadToFollowing("ApplicabilityCmd");
                    ReadCommandLine(xmlReader, out filePath, out arguments, out returnValues);
                    patchInfo.ApplicabilityCommand = new Command(filePath, arguments, returnValues);
                }

                // install command line
                xmlReader.ReadToFollowing("InstallCmd");
                int[] returnValuesFromInstall;
                ReadCommandLine(xmlReader, out filePath, out arguments, out returnValues, out returnValuesFromInstall);
                patchInfo.InstallCommand = new Command(filePath, arguments, returnValues, returnValuesFromInstall);

                // the situation of rebooting patch after installing
                if (UpdateModeEnum.UpdatePatch == ConfigManager.UpdateMode)
                {
                    // custom mode
                    xmlReader.ReadToFollowing("CustomMode");

                    // XML boolean text is expected here: true, false, 1 or 0; anything else
                    // throws, and nothing catches it.
                    patchInfo.CustomMode = xmlReader.ReadElementContentAsBoolean();
                    if (patchInfo.CustomMode)    // custom mode
                    {
                        // Any failure reading Reboot in custom mode, including text that names no
                        // RebootTypeForCustomModeEnum member, falls back to NONE and logs an
                        // error.
                        try
                        {
                            ConfigManager.CustomMode = true;

                            // reboot or not
                            xmlReader.ReadToFollowing("Reboot");
                            // Example: a Reboot text of needReboot is upper-cased to NEEDREBOOT
                            // and parsed to that member.
                            patchInfo.RebootType = (RebootTypeForCustomModeEnum)Enum.Parse(typeof(RebootTypeForCustomModeEnum),
                                                                                                   xmlReader.ReadElementContentAsString().ToUpper());
                            ConfigManager.RebootType = patchInfo.RebootType;
                        }
                        catch
                        {
                            EventLogger.WriteError("Exception occur when reading node 'reboot', set to default value.");
                            patchInfo.RebootType = RebootTypeForCustomModeEnum.NONE;
                            ConfigManager.RebootType = patchInfo.RebootType;
                        }
                    }
                    else     // not custom mode
                    {
                        // In UpdatePatch mode without custom mode, Reboot is read as a boolean,
                        // and a bad value falls back to false.
                        try
                        {
                            ConfigManager.CustomMode = false;

                            xmlReader.ReadToFollowing("Reboot");
                            patchInfo.NeedReboot = xmlReader.ReadElementContentAsBoolean();

                        }
                        catch
                        {
                            EventLogger.WriteError("Exception occur when reading node 'reboot', set to default value.");
                            patchInfo.NeedReboot = false;
                        }
                    }
                }
                else
                {
                    // restart or not
                    xmlReader.ReadToFollowing("Reboot");
                    // Outside UpdatePatch mode, a bad Reboot value is not caught and propagates to
                    // the caller.
                    patchInfo.NeedReboot = xmlReader.ReadElementContentAsBoolean();
                }

                // applicable platform, if the node specified in XML
                if (platform)
                {
                    xmlReader.ReadToFollowing("Platform");
                    // The text is split on commas without trimming, so x86, x64 gives x86 and a
                    // second entry that keeps its leading space.
                    patchInfo.Platform = xmlReader.ReadInnerXml().Split(',');
                }

                // a test fixes, if the node specified in XML
                if (testMode)
                {
                    xmlReader.ReadToFollowing("TestMode");
                    patchInfo.Test = xmlReader.ReadElementContentAsBoolean();
                }

                // files list in the cabinet file which should be verified and replaced,
                // if the node specified in XML
                if (extra)
                {
                    // The text of each File element found is added as a string, in document order,
                    // to ARRAYExtra.
                    ArrayList arlExtra = new ArrayList();
                    xmlReader.ReadToFollowing("Extra");
                    while (xmlReader.ReadToFollowing("File"))
                    {
                        arlExtra.Add(xmlReader.ReadElementContentAsString());
                    }
                    patchInfo.ARRAYExtra = arlExtra;
                }
            }
            return patchInfo;
        }

        /// <summary>
        /// Get the latest SUP patch infofmation from Xml file
        /// </summary>
        /// <param name="innerXml"></param>
        /// <returns></returns>
        private static PatchInfo GetSelfUpdatorFromInnerXml(string innerXml)
        {
            // Only Path and InstallCmd come from the XML; every other field is given a fixed value
            // here.
            PatchInfo patchInfo = new PatchInfo();

            using (StringReader stringReader = new StringReader(innerXml))
            {
                patchInfo.Description = "Self updating patch for Sup";

                // size
                patchInfo.Size = 0;

                // release date
                patchInfo.ReleaseDate = "2010-08-09";

                // restart or not
                patchInfo.NeedReboot = false;

                // applicable platform, if the node specified in XML
                patchInfo.Platform = new string[] { "*.*.*.*" };  // any platform

                // a test fixes, if the node specified in XML
                patchInfo.Test = false;  // not test

                XmlTextReader xmlReader = new XmlTextReader(stringReader);

                // cabinet file path
                xmlReader.ReadToFollowing("Path");
                patchInfo.CabFilePath = xmlReader.ReadInnerXml();

                // install command line
                xmlReader.ReadToFollowing("InstallCmd");
                string filePath, arguments;
                int[] returnValues;
                // The four-parameter overload is used, so the self-update Command gets success
                // codes but no failure codes.
                ReadCommandLine(xmlReader, out filePath, out arguments, out returnValues);
                patchInfo.InstallCommand = new Command(filePath, arguments, returnValues);

            }
            return patchInfo;
        }

        /// <summary>
        /// Read command out of xml document node
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <param name="cmd"></param>
        /// <param name="arg"></param>
        /// <param name="rets"></param>
        private static void ReadCommandLine(XmlTextReader xmlReader, out string cmd, out string arg, out int[] rets)
        {
            // Since the value of the "ret" attribute is the main data that affects SUP retruning value,
            // recording the contents within XML file to 
            if (xmlReader.HasAttributes && null != xmlReader["ret"])
            {
                // In case that the "ret" attributes can be more then one, so using array tp hold it.
                string[] strRet = xmlReader["ret"].Split(new char[] { ',' });
                // Non-numeric pieces are dropped: a ret of 0,5,abc gives {0, 5}, because
                // int.TryParse also accepts surrounding spaces.
                List<int> intList = new List<int>(8);

                foreach (string str in strRet)
                {
                    int i;
                    if (int.TryParse(str, out i))
                    {
                        intList.Add(i);
                    }
                }
                if (intList.Count > 0)
                {
                    rets = intList.ToArray();
                }
                else
                {
                    // When no piece parses, rets falls back to {0}, the same as when ret is
                    // missing.
                    rets = new int[] { 0 };
                }
            }
            else
            {
                rets = new int[] { 0 };
            }

            // ReadInnerXml returns the command text and moves the reader past the element, so the
            // caller's next ReadToFollowing starts after it.
            string fullCommand = xmlReader.ReadInnerXml();
            cmd = string.Empty;
            arg = string.Empty;
            
            // If the executable file path contains space, execute it in quot.
            if (fullCommand.Contains("\""))
            {
                // Example: "C:\Program Files\x\setup.exe" /q splits on quotes into the path and "
                // /q", so cmd is the path with its spaces and arg keeps its leading space.
                string[] subCmd = fullCommand.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                cmd = subCmd[0];

                if (subCmd.Length > 1)
                {
                    // When the piece after the path is only whitespace, as in "a.exe" "/x y", the
                    // split gives a.exe, a space and /x y, so arg takes the third piece.
                    if (subCmd[1].Trim() != string.Empty)     // Bug: A&T:880008-ITS:UXP1EIQRCW
                    {
                        arg = subCmd[1];
                    }
                    else if (subCmd.Length > 2)
                    {
                        arg = subCmd[2];
                    }
                }
            }
            else
            {
                // Unquoted commands split on spaces, and arg takes every word after the first:
                // "setup.exe /q /norestart" gives arg "/q /norestart".
                string[] subCmd = fullCommand.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // An empty command text leaves subCmd empty, and subCmd[0] then throws
                // IndexOutOfRangeException.
                cmd = subCmd[0];
                arg = string.Join(" ", subCmd, 1, subCmd.Length - 1);
            }
        }

        /// <summary>
        /// Read command out of xml document node
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <param name="cmd"></param>
        /// <param name="arg"></param>
        /// <param name="rets"></param>
        /// <param name="retsFailure"></param>
        private static void ReadCommandLine(XmlTextReader xmlReader, out string cmd, out string arg, out int[] rets, out int[] retsFailure)
        {
            // Since the value of the "ret" attribute is the main data that affects SUP retruning value,
            // recording the contents within XML file to 
            if (xmlReader.HasAttributes)
            {
                // Success codes follow the same rules as in the four-parameter overload, with {0}
                // as the default.
                if (null != xmlReader["ret"])
                {
                    // In case that the "ret" attributes can be more then one, so using array tp hold it.
                    string[] strRet = xmlReader["ret"].Split(new char[] { ',' });
                    List<int> intList = new List<int>(8);

                    foreach (string str in strRet)
                    {
                        int i;
                        if (int.TryParse(str, out i))
                        {
                            intList.Add(i);
                        }
                    }
                    if (intList.Count > 0)
                    {
                        rets = intList.ToArray();
                    }
                    else
                    {
                        rets = new int[] { 0 };
                    }
                }
                else
                {
                    rets = new int[] { 0 };
                }

                // retFailure is parsed the same way, but a missing attribute or one with no usable
                // number defaults to {-100}.
                if (null != xmlReader["retFailure"])
                {
                    // In case that the "ret" attributes can be more then one, so using array tp hold it.
                    string[] strRet = xmlReader["retFailure"].Split(new char[] { ',' });
                    List<int> intList = new List<int>(8);

                    foreach (string str in strRet)
                    {
                        int i;
                        if (int.TryParse(str, out i))
                        {
                            intList.Add(i);
                        }
                    }
                    if (intList.Count > 0)
                    {
                        retsFailure = intList.ToArray();
                    }
                    else
                    {
                        retsFailure = new int[] { -100 };
                    }
                }
                else
                {
                    retsFailure = new int[] { -100 };
                }
            }
            else
            {
                // With no attributes at all, both defaults apply: {0} for success and {-100} for
                // failure.
                rets = new int[] { 0 };
                retsFailure = new int[] { -100 };
            }

            // The command text is split exactly as in the four-parameter overload: quoted path
            // first, otherwise the first word is the command and the rest are arguments.
            string fullCommand = xmlReader.ReadInnerXml();
            cmd = string.Empty;
            arg = string.Empty;

            // If the executable file path contains space, execute it in quot.
            if (fullCommand.Contains("\""))
            {
                string[] subCmd = fullCommand.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                cmd = subCmd[0];

                if (subCmd.Length > 1)
                {
                    if (subCmd[1].Trim() != string.Empty)     // Bug: A&T:880008-ITS:UXP1EIQRCW
                    {
                        arg = subCmd[1];
                    }
                    else if (subCmd.Length > 2)
                    {
                        arg = subCmd[2];
                    }
                }
            }
            else
            {
                string[] subCmd = fullCommand.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                cmd = subCmd[0];
                arg = string.Join(" ", subCmd, 1, subCmd.Length - 1);
            }
        }
    }
}
