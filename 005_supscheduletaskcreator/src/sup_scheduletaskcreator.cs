/*
 * Registers or removes the scheduled task TVT\EvritraWERMonitor through schtasks.exe, depending on
 * the first command-line argument. For CREATE, the task definition XML kept in the install folder
 * (found through the registry) is copied into a fresh random temp folder. Its Exec Command element
 * is then pointed at sup_wermonitor.exe in that same folder, and schtasks imports the edited copy
 * before the temp folder is removed. DELETE only asks schtasks to drop the task. The temp folder
 * path is worked out once and cached in a static field, so every step of one run sees the same
 * folder.
 */
using System.Diagnostics;
using System.IO;
using System.Xml;
using System;
using Microsoft.Win32;

namespace sup_scheduletaskcreator
{
    class sup_scheduletaskcreator
    {
        // Read registry to get TVSU install folder
        private static string TVSUInsallDir = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP")?.GetValue("InstallDir")?.ToString().Replace("\"", "");

        // filename EvritraWERMonitor.xml
        private static string XMLPath => Path.Combine(TVSUInsallDir, "EvritraWERMonitor.xml");
        /// <summary>
        /// Read on use, so a missing install folder fails no type initialisation, which some
        /// runtimes run before Main.
        /// </summary>
        private static string tempXMLPath => Path.Combine(GetAppDataFolder(), "EvritraWERMonitor.xml");
        private static string sup_wermonitorPath => Path.Combine(TVSUInsallDir, "sup_wermonitor.exe");


        private static string strDate = string.Empty;
        private static string strTime = string.Empty;
        private static string strParameter = string.Empty;
        private static string appDataFoler = string.Empty;

        static void Main(string[] args)
        {
            // Any failure ends the program silently; a missing install folder does nothing.
            try
            {
                Execute(args);
            }
            catch (Exception)
            {
                return;
            }
        }

        private static void Execute(string[] args)
        {
            // A null install folder means the registry lookup failed, so nothing runs. This check
            // also keeps null from reaching Path.Combine in the path properties.
            if (null != args && null != TVSUInsallDir)
            {
                if (args.Length >= 1)
                {
                    // ToUpper makes the match case-insensitive, so "create" also works. Any other
                    // word, or no argument at all, does nothing.
                    if (args[0].ToUpper() == "CREATE")
                    {
                        if (!Directory.Exists(GetAppDataFolder()))
                        {
                            Directory.CreateDirectory(GetAppDataFolder());
                        }
                        CreateScheduler();
                        // The recursive delete runs only after CreateScheduler returns. If that
                        // call throws, Main swallows the exception and the folder stays.
                        Directory.Delete(GetAppDataFolder(), true);
                        return;
                    }
                    else if (args[0].ToUpper() == "DELETE")
                    {
                        DeleteScheduler();
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        private static void CreateScheduler()
        {
            UpdateXML();

            ProcessStartInfo processInfo = new ProcessStartInfo();
            Process process = new Process();
            processInfo.FileName = "schtasks.exe";
            // /F overwrites an existing task of the same name, so running CREATE twice replaces
            // the task instead of failing.
            processInfo.Arguments = "/Create /TN \"TVT\\EvritraWERMonitor\" /XML \"" + tempXMLPath + "\" /F";
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            process.StartInfo = processInfo;
            process.Start();
            // Waiting matters because the caller deletes the folder holding the XML right after
            // this returns.
            process.WaitForExit();
            process.Close();

        }

        private static void DeleteScheduler()
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            Process process = new Process();
            processInfo.FileName = "schtasks.exe";
            // /f skips the confirmation prompt, so the call does not wait for input.
            processInfo.Arguments = "/delete /tn \"TVT\\EvritraWERMonitor\" /f";
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            process.StartInfo = processInfo;
            process.Start();
            process.WaitForExit();
            process.Close();
        }

        private static void UpdateXML()
        {
            // Copy XML into doc temporary folder
            File.Copy(XMLPath, tempXMLPath, true);
            if (File.Exists(tempXMLPath))
            {
                XmlDocument xDoc = new XmlDocument();
                // A null resolver keeps Load from fetching any external DTD or entity that the
                // file references.
                xDoc.XmlResolver = null;
                xDoc.Load(tempXMLPath);
                XmlElement xRoot = xDoc.DocumentElement;
                XmlNamespaceManager nsMgr = new XmlNamespaceManager(xDoc.NameTable);
                // Task Scheduler XML puts its elements in this namespace, so the XPath needs the
                // ns prefix. Unprefixed names would match nothing.
                nsMgr.AddNamespace("ns", "http://schemas.microsoft.com/windows/2004/02/mit/task");
                XmlNode pathNode = xRoot.SelectSingleNode("//ns:Task//ns:Actions//ns:Exec//ns:Command", nsMgr);

                // The quotes keep an install path with spaces as one command. If no Command
                // element exists, pathNode is null, this line throws, and Main ends the run.
                pathNode.InnerText = "\"" + sup_wermonitorPath + "\"";
                xDoc.Save(tempXMLPath);
            }
            return;
        }

        private static string GetAppDataFolder()
        {
            // Caching ensures the existence check, the creation, both XML paths and the final
            // delete in Execute all use one random folder.
            if (appDataFoler != null && appDataFoler != string.Empty)
            {
                return appDataFoler;
            }

            // A new folder under this account's own temp folder, named at random, so no other user
            // can replace the edited copy before schtasks reads it, as they could in the shared
            // all-users folder. Path.Combine never returns an empty string here, so the
            // CommonApplicationData fallback below is not reached.
            appDataFoler = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            if (appDataFoler != string.Empty)
            {
                return appDataFoler;
            }

            appDataFoler = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Evritra\SUP\session\");
            return appDataFoler;
        }
    }
}
