using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;

namespace sup_wermonitor
{
    /// <summary>
    /// dtNow is taken once per run. Every age check (5 minutes, 7 days) and the stored
    /// LastCheckTimeForSupportApp are based on it. strTVTAbbr and strTVTName are set while a crash
    /// is matched and read when the app is launched.
    /// </summary>
    class Program
    {
        #region globa variables
        /// <summary>
        /// the supported application list folder path
        /// </summary>
        private static string configFilePath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SUP\applist");

        /// <summary>
        /// the time this run started
        /// </summary>
        private static DateTime dtNow = DateTime.Now;

        /// <summary>
        /// the sub application list file name of the crashed application
        /// </summary>
        private static string strTVTAbbr = string.Empty;

        /// <summary>
        /// the product name of the crashed application
        /// </summary>
        private static string strTVTName = string.Empty;
        #endregion
        #region Enum List
        /// <summary>
        /// A handle to the process is returned with all possible access rights. In Windows Vista and later versions, if the caller
        /// is not running elevated, the access rights actually granted to the token are a subset of these rights, specifically all
        /// rights except WRITE_OWNER, WRITE_DAC, and ACCESS_SYSTEM_SECURITY.
        /// </summary>
        private const Int32 TOKEN_ALL_ACCESS = 0xF01FF;

        /// <summary>
        /// The new process has a new console, instead of inheriting its parent's console (the default).
        /// For more information, see Creation of a Console.
        /// This flag cannot be used with DETACHED_PROCESS.
        /// </summary>
        private const Int32 CREATE_NEW_CONSOLE = 0x00000010;

        /// <summary>
        /// Required to retrieve certain information about a process (see GetExitCodeProcess, GetPriorityClass,
        /// IsProcessInJob, QueryFullProcessImageName).
        /// A handle that has the PROCESS_QUERY_INFORMATION access right is automatically granted
        /// PROCESS_QUERY_LIMITED_INFORMATION.
        /// Windows Server 2003 and Windows XP:  This access right is not supported.
        /// </summary>
        private const Int32 PROCESS_QUERY_INFORMATION = 0x00000400;

        /// <summary>
        /// All possible access rights for a process object.
        /// Windows Server 2003 and Windows XP:  The size of the PROCESS_ALL_ACCESS flag increased on Windows Server 2008 and Windows Vista.  If an
        /// application compiled for Windows Server 2008 and Windows Vista is run on Windows Server 2003 or Windows XP, the PROCESS_ALL_ACCESS flag is
        /// too large and the function specifying it fails. To avoid this problem, specify the minimum set of access rights required for the operation.
        /// If PROCESS_ALL_ACCESS must be used, set _WIN32_WINNT to the minimum operating system targeted by your application (for example,
        /// #define _WIN32_WINNT _WIN32_WINNT_WinXP). For more information, see Using the Windows Headers.
        /// </summary>
        private const Int32 PROCESS_ALL_ACCESS = 0x001FFFFF;
        /// <summary>
        /// Generic all access
        /// </summary>
        private const Int32 GENERIC_ALL_ACCESS = 0x10000000;
        #endregion
        #region Win32API

        /// <summary>
        /// Gets current session Id.
        /// </summary>
        /// <param name="processId">Process Id.</param>
        /// <param name="sessionId">Session Id.</param>
        /// <returns>Returns boolean value, returns true if succeed, false if not.</returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ProcessIdToSessionId(UInt32 dwProcessId, out UInt32 pSessionId);

        /// <summary>
        /// Gets active session Id.
        /// </summary>
        /// <returns>Returns Int32 value, it is session Id.</returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern UInt32 WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Gets current process Id.
        /// </summary>
        /// <returns>Returns Int32 value, it is process Id.</returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern UInt32 GetCurrentProcessId();

        /// <summary>
        /// The CreateProcessAsUser function creates a new process and its primary thread. The new process runs in the security context of the user represented by the specified token.
        /// </summary>
        /// <param name="hToken">A  handle to the primary token that represents a user. 
        /// The handle must have the TOKEN_QUERY, TOKEN_DUPLICATE, and TOKEN_ASSIGN_PRIMARY access rights</param>
        /// <param name="lpApplicationName">The name of the module to be executed.</param>
        /// <param name="lpCommandLine">The command line to be executed.</param>
        /// <param name="lpProcessAttributes">A pointer to a SECURITY_ATTRIBUTES structure that specifies a security descriptor for the new process object 
        /// and determines whether child processes can inherit the returned handle to the process.</param>
        /// <param name="lpThreadAttributes">A pointer to a SECURITY_ATTRIBUTES structure that specifies a security descriptor for the new thread object 
        /// and determines whether child processes can inherit the returned handle to the thread.</param>
        /// <param name="bInheritHandles">If this parameter is TRUE, each inheritable handle in the calling process is inherited by the new process. 
        /// If the parameter is FALSE, the handles are not inherited. </param>
        /// <param name="dwCreationFlags">The flags that control the priority class and the creation of the process. For a list of values, see Process Creation Flags.</param> 
        /// <param name="lpEnvironment">A pointer to an environment block for the new process.</param>
        /// <param name="lpCurrentDirectory">The full path to the current directory for the process.</param>
        /// <param name="lpStartupInfo">A pointer to a STARTUPINFO or STARTUPINFOEX structure.</param>
        /// <param name="lpProcessInformation">A pointer to a PROCESS_INFORMATION structure that receives identification information about the new process.</param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CreateProcessAsUser
                                                (
                                                    IntPtr hToken,
                                                    String lpApplicationName,
                                                    String lpCommandLine,
                                                    IntPtr lpProcessAttributes,
                                                    IntPtr lpThreadAttributes,
                                                    bool bInheritHandles,
                                                    UInt32 dwCreationFlags,
                                                    string lpEnvironment,
                                                    string lpCurrentDirectory,
                                                    ref STARTUPINFO lpStartupInfo,
                                                    out PROCESS_INFORMATION lpProcessInformation
                                                );

        /// <summary>
        /// Waits until the specified object is in the signaled state or the time-out interval elapses. 
        /// To enter an alertable wait state, use the WaitForSingleObjectEx function. 
        /// To wait for multiple objects, use WaitForMultipleObjects.
        /// </summary>
        /// <param name="handle">A handle to the object. For a list of the object types whose handles can be specified, see the Remarks section.</param>
        /// <param name="milliseconds">The time-out interval, in milliseconds.</param>
        /// <returns>If the function succeeds, the return value indicates the event that caused the function to return.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        /// <summary>
        /// Retrieves the termination status of the specified process.
        /// </summary>
        /// <param name="hProcess">A handle to the process. The handle must have the PROCESS_QUERY_INFORMATION or PROCESS_QUERY_LIMITED_INFORMATION access right.</param>
        /// <param name="lpExitCode">A pointer to a 32-bit variable to receive the process termination status.</param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetExitCodeProcess(IntPtr hProcess, ref uint lpExitCode);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot([In]UInt32 dwFlags, [In]UInt32 th32ProcessID);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool Process32First([In]IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool Process32Next([In]IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CloseHandle([In] IntPtr hObject);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, Int32 acc, out IntPtr phtok);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr OpenProcess(UInt32 dwDesiredAccess, bool bInheritHandle, UInt32 dwProcessId);

        /// <summary>
        /// Disables file system redirection for the calling thread.
        /// </summary>
        /// <param name="ptr">
        /// A pointer to a calling thread variable. Pass the variable to the Wow64RevertWow64FsRedirection
        /// function to revert the call to Wow64DisableWow64FsRedirection.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is a nonzero value.
        /// </returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        /// <summary>
        /// Restores file system redirection for the calling thread.
        /// </summary>
        /// <param name="ptr">
        /// A pointer to the old state as set by the call to Wow64DisableWow64FsRedirection.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is a nonzero value.
        /// </returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        [DllImport("wininet")]
        public extern static bool InternetGetConnectedState(ref uint lpdwFlags, uint dwReserved);
        #endregion
        static void Main(string[] args)
        {
            CleanOldLog();
            RegUtil.WriteLog("sup_wermonitor: entry");
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            RegUtil.DisableLPU();

            // create the support file path
            if (!Directory.Exists(configFilePath))
            {
                // CreateDirectory also creates the parent folder, which SetDirectorySecurity
                // requires to exist.
                Directory.CreateDirectory(configFilePath);
            }
            SetDirectorySecurity();

            List<string> BucketIDs = new List<string>();
            Dictionary<string, List<string>> dicModList = new Dictionary<string, List<string>>();
            List<string> ListerrID = new List<string>();
            try
            {
                // The named mutex lets only one instance at a time read and rewrite werrecord.txt
                // and refresh the lists. Without it, two monitors started for the same crash could
                // both miss each other's record id and launch twice. WaitOne has no timeout, so a
                // second instance blocks until the first releases.
                Mutex MyMutex = new Mutex(false, "sup_wermonitor_mutex");
                MyMutex.WaitOne();
                // refresh the mappingproduct.xml and sub application lists, then read them
                RefreshAndReadWERRecordlist(ref ListerrID);
                RefreshAndReadSupportApplist(ref dicModList);

                // Reading newest first lets the loop stop at the first 1001 record older than 5
                // minutes, because every record after it is older still.
                EventLogQuery eventsQuery = new EventLogQuery("Application", PathType.LogName, "*[System/Provider/@Name=\"Windows Error Reporting\"]");
                eventsQuery.ReverseDirection = true;
                EventLogReader logReader = new EventLogReader(eventsQuery);

                EventRecord eventRecord = logReader.ReadEvent();
                bool launchsys = false;

                while (eventRecord != null)
                {
                    if (eventRecord.Id == 1001)
                    {
                        // dtNow is fixed at start-up, so the age is measured from the moment the
                        // run began. For example, a record created 4.5 minutes earlier is
                        // processed, and one at 5.2 minutes ends the loop.
                        TimeSpan timespan = new TimeSpan(dtNow.Ticks - eventRecord.TimeCreated.Value.Ticks);
                        if (timespan.TotalMinutes > 5)
                        {
                            RegUtil.WriteLog("sup_wermonitor: the latest WER record is longer than 5 minutes.");
                            break;
                        }
                        if (eventRecord.RecordId != null)
                        {

                            if (GetBucketIDs(ref BucketIDs, eventRecord.Properties))
                            {
                                // skip records that were already handled
                                if (!ListerrID.Contains(eventRecord.RecordId.ToString()))
                                {
                                    RegUtil.WriteLog("sup_wermonitor: GetBucketIDs return true");
                                    // The record id is saved before the supported-application
                                    // check, so an unsupported crash is remembered too. The next
                                    // run inside the 5-minute window then skips it.
                                    AddWERRecordlist(eventRecord.RecordId, eventRecord.TimeCreated);
                                    // if the crashed application is a supported one, launch the main app
                                    if (IsEvritraAppCrash(ref BucketIDs, ref dicModList))
                                    {
                                        RegUtil.WriteLog("sup_wermonitor: IsEvritraAppCrash return true");
                                        launchsys = true;
                                        break;
                                    }
                                    else
                                    {
                                        RegUtil.WriteLog("sup_wermonitor: not System Update Patch supported application crash");
                                        break;
                                    }
                                }
                            }
                            // GetBucketIDs appends rather than resets, so the list must be emptied
                            // before the next record. A record already in ListerrID lands here too
                            // and is dropped.
                            BucketIDs.Clear();
                        }
                    }
                    eventRecord = logReader.ReadEvent();
                }
                // The reader is closed and the mutex released before the launch, so a slow start
                // of the app does not block other instances.
                logReader.CancelReading();
                logReader.Dispose();
                logReader = null;
                MyMutex.ReleaseMutex();
                MyMutex.Close();
                if (launchsys)
                {
                    LaunchMainApp(BucketIDs);
                }
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("sup_wermonitor: exception:" + ex.Message);
            }
            RegUtil.WriteLog("sup_wermonitor: exit");
            // The exit code is always 0, whatever happened above.
            Environment.Exit(0);
        }

        #region private methods
        /// <summary>
        /// Clean log files older than 5 days.
        /// </summary>
        private static void CleanOldLog()
        {
            try
            {
                string path = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SUP\");

                DirectoryInfo TheFolder = new DirectoryInfo(path);
                if (TheFolder.GetFiles("sup_wermonitor_*.log", SearchOption.TopDirectoryOnly).Length > 0)
                {
                    foreach (FileInfo TheFile in TheFolder.GetFiles("sup_wermonitor_*.log", SearchOption.TopDirectoryOnly))
                    {
                        // Age is counted from creation time. For example, a log created 6 days ago
                        // gives a creation time plus 5 days that is 1 day in the past, so compare
                        // < 0 and the file is deleted. Any exception stops the remaining
                        // deletions.
                        int compare = DateTime.Compare(TheFile.CreationTime.AddDays(5), System.DateTime.Now);

                        if (compare < 0)
                        {
                            File.Delete(TheFile.FullName);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// check whether the crashed application or module is in a supported application list.
        /// </summary>
        /// <param name="bucketids">the bucket parameters of the crash</param>
        /// <param name="dicModulelist">the supported modules per sub application list</param>
        /// <returns>true if the crash belongs to a supported application</returns>
        private static bool IsEvritraAppCrash(ref List<string> bucketids, ref Dictionary<string,List<string>> dicModulelist)
        {
            foreach(KeyValuePair<string,List<string>> kvp in dicModulelist)
            {
                if(kvp.Value.Contains(bucketids[0] + bucketids[1] + "0X" + bucketids[2]) || kvp.Value.Contains(bucketids[3] + bucketids[4] + "0X" + bucketids[5]))
                {
                    strTVTAbbr = kvp.Key;
                    // find the tvt name: check mappingproduct.xml
                    GetTVTNameByAbbr(strTVTAbbr);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// read the product name of a sub application list from mappingproduct.xml.
        /// </summary>
        /// <param name="abbr">the sub application list file name</param>
        private static void GetTVTNameByAbbr(string abbr)
        {
            RegUtil.WriteLog("GetTVTNameByAbbr: entry");
            string appFile = Path.Combine(configFilePath, "mappingproduct.xml");

            if (!System.IO.File.Exists(appFile))
            {
                RegUtil.WriteLog("GetTVTNameByAbbr:" + appFile + " does not exist!");
                return;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(appFile);
                if(xmlDoc.DocumentElement.SelectSingleNode("//products//product[@path=\"" + abbr + "\"]") != null)
                {
                    // A product without a name attribute throws here. strTVTName then keeps its
                    // previous value, which stays empty when no match is found, and LaunchMainApp
                    // passes it as /title "".
                    strTVTName = xmlDoc.DocumentElement.SelectSingleNode("//products//product[@path=\"" + abbr + "\"]").Attributes["name"].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("GetTVTNameByAbbr: exception:" + ex.Message);
            }
            RegUtil.WriteLog("GetTVTNameByAbbr: exit");
        }

        /// <summary>
        /// append a handled WER record to werrecord.txt.
        /// </summary>
        /// <param name="reportid">the record id</param>
        /// <param name="createtime">the record creation time</param>
        private static void AddWERRecordlist(long? reportid, DateTime? createtime)
        {
            RegUtil.WriteLog("AddWERRecordlist: entry");
            string recordPath = Path.Combine(configFilePath, "werrecord.txt");
            try
            {
                StreamWriter reader = new StreamWriter(recordPath, true);
                if (createtime != null)
                {
                    // Line format is "recordId*ticks", for example "1234*5000". The ticks are the
                    // record's creation time, not dtNow, and RefreshAndReadWERRecordlist ages
                    // entries by them. A null createtime writes nothing, but the file is still
                    // created or opened for append.
                    string addStr = reportid + "*" + (long)createtime.Value.Ticks;
                    reader.WriteLine(addStr);
                }
                reader.Close();
            }
            catch(Exception ex)
            {
                RegUtil.WriteLog("AddWERRecordlist: exception:" + ex.Message);
            }

            RegUtil.WriteLog("AddWERRecordlist: exit");
        }

        /// <summary>
        /// keep only the WER records of the last 5 minutes in werrecord.txt and read their ids.
        /// </summary>
        /// <param name="werlist">receives the handled record ids</param>
        private static void RefreshAndReadWERRecordlist(ref List<string> werlist)
        {
            RegUtil.WriteLog("RefreshAndReadWERRecordlist: entry");

            string recordPath = Path.Combine(configFilePath, "werrecord.txt");

            if (!System.IO.File.Exists(recordPath))
            {
                RegUtil.WriteLog("RefreshAndReadWERRecordlist: file:" + recordPath + " does not exist!");
                return;
            }
            List<string> recordlst = new List<string>();
            string strRecord = "";
            try
            {
                StreamReader reader = new StreamReader(recordPath);
                strRecord = reader.ReadLine();

                // Reading stops at the first empty line, so lines after a blank one are lost when
                // the file is rewritten below.
                while ((strRecord != null) && ("" != strRecord))
                {
                    long timetick = 0;
                    // A line without '*' makes Split(...)[1] throw. The catch then abandons the
                    // rest, and the file is not rewritten in that run. A tick value that fails to
                    // parse stays 0, so the age is huge and the line is dropped.
                    long.TryParse(strRecord.Split('*')[1], out timetick);
                    TimeSpan timespan = new TimeSpan(dtNow.Ticks - timetick);
                    // The 5-minute window matches the cutoff in Main, so every id Main could still
                    // meet stays listed. At exactly 5 minutes Main still processes the record (not
                    // > 5), but it is dropped here (not < 5).
                    if (timespan.TotalMinutes < 5)
                    {
                        if (!recordlst.Contains(strRecord))
                        {
                            recordlst.Add(strRecord);
                        }
                    }

                    strRecord = reader.ReadLine();
                }

                reader.Close();

                // Truncating and writing back only the recent lines keeps werrecord.txt limited to
                // the last 5 minutes of handled ids.
                StreamWriter writer = new StreamWriter(recordPath, false);

                foreach (string strItem in recordlst)
                {
                    writer.WriteLine(strItem);
                    if (!werlist.Contains(strItem.Split('*')[0]))
                    {
                        werlist.Add(strItem.Split('*')[0]);
                    }
                }
                writer.Close();
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("RefreshAndReadWERRecordlist: exception:" + ex.Message);
            }
            RegUtil.WriteLog("RefreshAndReadWERRecordlist: exit");
        }

        /// <summary>
        /// refresh the supported application lists and read them.
        /// </summary>
        /// <param name="modlist">receives the supported modules per sub application list</param>
        private static void RefreshAndReadSupportApplist(ref Dictionary<string, List<string>> modlist)
        {
            RegUtil.WriteLog("RefreshAndReadSupportApplist: entry");
            RefreshSupportApplist();
            ReadSupportApplist(ref modlist);
            RegUtil.WriteLog("RefreshAndReadSupportApplist: exit");
        }

        /// <summary>
        /// download newer supported application lists from the server if not checked recently.
        /// </summary>
        private static void RefreshSupportApplist()
        {
            RegUtil.WriteLog("RefreshSupportApplist: entry");
            // Downloads are attempted at most once per 7 days after a connected check. A missing
            // mappingproduct.xml overrides this in IsRecentlyUpdated.
            if (IsRecentlyUpdated())
            {
                return;
            }
            try
            {
                // if not updated during last 7 days. it will check current mapping product and sub-app list is out of date.
                // if out of date, update the mapping product and sub-app list
                RefreshMappingProduct();
                RefreshSubApplist();

                uint connect = 0;
                // The check time is stored only when the machine reports being connected, so an
                // offline run retries next time. An exception from either refresh also skips this
                // write.
                bool isInternetChecked = InternetGetConnectedState(ref connect, 0);
                if (isInternetChecked)
                {
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP", true).SetValue("LastCheckTimeForSupportApp", dtNow.Ticks);
                }
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("RefreshSupportApplist: exception:" + ex.Message);
            }
            RegUtil.WriteLog("RefreshSupportApplist: exit");
        }

        /// <summary>
        /// download mappingproduct.xml from the server if the local one is missing or older.
        /// </summary>
        private static void RefreshMappingProduct()
        {
            RegUtil.WriteLog("RefreshMappingProduct: entry");
            string strFilePath = Path.Combine(configFilePath, "mappingproduct.xml.tmp");

            // setup url path
            string strServerPath = "";
            string strServerPath_full = "";
            DateTime lastModificationTimePath = DateTime.MinValue;

            // OpenSubKey returns null when the key is missing. The resulting
            // NullReferenceException is caught in RefreshSupportApplist.
            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP").GetValue("ServerPath") == null)
            {
                RegUtil.WriteLog("RefreshMappingProduct: ServerPath is empty,return!");
                return;
            }
            strServerPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP").GetValue("ServerPath").ToString();
            while (strServerPath.EndsWith(@"/") || strServerPath.EndsWith(@"\"))
            {
                strServerPath = strServerPath.Substring(0, strServerPath.Length - 1);
            }
            strServerPath += @"//applist";
            strServerPath_full = Path.Combine(strServerPath, "mappingproduct.xml");
            lastModificationTimePath = GetLastModifiedTime(strServerPath_full);

            // check local mappingproduct.xml file exist or IsNewVersion web file, download it and replace local one.
            if (!System.IO.File.Exists(Path.Combine(configFilePath, "mappingproduct.xml")) ||
                lastModificationTimePath > System.IO.File.GetLastWriteTime(Path.Combine(configFilePath, "mappingproduct.xml")))
            {
                // request webservice and download new file
                if (DownloadFileFromWeb(strServerPath_full, strFilePath))
                {
                    RegUtil.WriteLog("RefreshMappingProduct: DownloadFileFromWeb successful");
                    string strFilePathFull = Path.Combine(configFilePath, "mappingproduct.xml");
                    // File.Delete does not throw when the file is absent, so the same path works
                    // for a first download.
                    File.Delete(strFilePathFull);
                    File.Move(strFilePath, strFilePathFull);
                    // The local copy takes the server's Last-Modified time. The next comparison
                    // then finds them equal, not newer, and does not download again.
                    File.SetLastWriteTime(strFilePathFull, lastModificationTimePath);
                }
                else
                {
                    RegUtil.WriteLog("RefreshMappingProduct: DownloadFileFromWeb failed");
                    File.Delete(strFilePath);
                }
            }
            RegUtil.WriteLog("RefreshMappingProduct: exit");
        }

        /// <summary>
        /// download a file from the web to a local path.
        /// </summary>
        /// <param name="url">the file url</param>
        /// <param name="localPath">the local file path</param>
        /// <returns>true if the download succeeded</returns>
        private static bool DownloadFileFromWeb(string url, string localPath)
        {
            RegUtil.WriteLog("DownloadFile:FromWeb: entry");
            bool ret = true;
            HttpWebRequest webrequest = null;
            HttpWebResponse webrespose = null; 
            FileStream fileStream = null;
            // The validator and the protocol setting are process-wide through ServicePointManager.
            // They apply to every later request, including HEAD requests in GetLastModifiedTime,
            // but not to a HEAD request sent before the first call here.
            CertificateValidator.certificates = new String[2] { ".evritra.com", ".legacy-vendor.example" };
            ServicePointManager.CertificatePolicy = new CertificateValidator();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            try
            {
                webrequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webrequest.UserAgent = "SUPWeb/1";
                webrequest.Method = "GET";
                webrespose = (HttpWebResponse)webrequest.GetResponse();
                Stream stream = webrespose.GetResponseStream();
                FileInfo fileInfo = new FileInfo(localPath);
                if (!fileInfo.Directory.Exists)
                {
                    Directory.CreateDirectory(fileInfo.DirectoryName);
                }

                // FileMode.Create truncates a .tmp file left over from an earlier run.
                fileStream = new FileStream(localPath, FileMode.Create);

                // DownloadFile rethrows after closing the file. The catch below turns that into
                // false, and the caller deletes the partial .tmp file.
                DownloadFile(stream, fileStream);

                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                stream.Close();
                webrespose.Close();
                stream = null;
                webrespose = null;
            }
            catch(Exception ex)
            {
                RegUtil.WriteLog("DownloadFile:FromWeb: exception:" + ex.Message);
                if (webrespose != null)
                {
                    webrespose.Close();
                }
                ret = false;
            }
            RegUtil.WriteLog("DownloadFile:FromWeb: exit. Return code:" + ret);
            return ret;
        }

        private static void DownloadFile(Stream stream, FileStream fstream)
        {
            RegUtil.WriteLog("DownloadFile: entry");
            try
            {
                byte[] bBuffer = new byte[4096];
                int iRecordNum = stream.Read(bBuffer, 0, 4096);
                // Read may return fewer bytes than requested, so only iRecordNum bytes are
                // written. A return of 0 marks the end of the stream.
                while (iRecordNum > 0)
                {
                    fstream.Write(bBuffer, 0, iRecordNum);
                    iRecordNum = stream.Read(bBuffer, 0, 4096);
                }
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("DownloadFile: exception:" + ex.Message);
                if (fstream != null)
                {
                    fstream.Close();
                }
                throw ex;
            }
            RegUtil.WriteLog("DownloadFile: exit");
        }


        /// <summary>
        /// download the sub application lists named in mappingproduct.xml if missing or older.
        /// </summary>
        private static void RefreshSubApplist()
        {
            RegUtil.WriteLog("RefreshSubApplist: entry");
            string appFile = Path.Combine(configFilePath, "mappingproduct.xml");
            string strServerPath = "";
            if (!System.IO.File.Exists(appFile))
            {
                RegUtil.WriteLog("RefreshSubApplist: file:" + appFile + " does not exist!");
                return;
            }

            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP").GetValue("ServerPath") == null)
            {
                RegUtil.WriteLog("RefreshSubApplist: ServerPath is empty!");
                return;
            }

            strServerPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP").GetValue("ServerPath").ToString();
            while (strServerPath.EndsWith(@"/") || strServerPath.EndsWith(@"\"))
            {
                strServerPath = strServerPath.Substring(0, strServerPath.Length - 1);
            }
            strServerPath += @"//applist";

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(appFile);
            XmlNodeList nodeList = xmlDoc.DocumentElement.SelectNodes("//products//product");
            foreach (XmlNode node in nodeList)
            {
                string subfileName = node.Attributes["path"].InnerText;
                // A path that leads out of the list folder is not downloaded, moved or deleted.
                if (!Path.GetFullPath(Path.Combine(configFilePath, subfileName)).StartsWith(Path.GetFullPath(configFilePath) + Path.DirectorySeparatorChar))
                {
                    continue;
                }
                // A path without ".xml" makes IndexOf return -1, and Substring throws. Nothing
                // here catches it, so the remaining entries are skipped and RefreshSupportApplist
                // does not record the check time.
                string subfeatureName = subfileName.Substring(0, subfileName.IndexOf(".xml"));
                string strfileWeb = Path.Combine(configFilePath, subfileName + ".tmp");

                string strServerPath_sub = "";
                DateTime lastModificationTime = DateTime.MinValue;
                strServerPath_sub = Path.Combine(strServerPath, subfileName);
                lastModificationTime = GetLastModifiedTime(strServerPath_sub);

                if (!System.IO.File.Exists(Path.Combine(configFilePath, subfileName)) ||
                    lastModificationTime > System.IO.File.GetLastWriteTime(Path.Combine(configFilePath, subfileName)))
                {
                    // request webservice and download new file
                    if (DownloadFileFromWeb(strServerPath_sub, strfileWeb))
                    {
                        string fileName = Path.Combine(configFilePath, subfileName);
                        File.Delete(fileName);
                        File.Move(strfileWeb, fileName);
                        File.SetLastWriteTime(fileName, lastModificationTime);
                    }
                    else
                    {
                        File.Delete(strfileWeb);
                    }
                }
            }
            RegUtil.WriteLog("RefreshSubApplist: exit");
        }


        /// <summary>
        /// the supported application lists were checked in past 7 days
        /// </summary>
        /// <returns>true if checked in past 7 days</returns>
        private static bool IsRecentlyUpdated()
        {
            RegUtil.WriteLog("IsRecentlyUpdated: entry");
            if (!System.IO.File.Exists(Path.Combine(configFilePath, "mappingproduct.xml")))
            {
                RegUtil.WriteLog("IsRecentlyUpdated: file:" + configFilePath + " does not exist!");
                return false;
            }
            var blnReturn = false;
            try
            {
                long ticks = 0;
                // A missing key makes GetValue throw. The catch returns false, so a refresh is
                // attempted.
                RegistryKey hkLMSUP = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP");
                if (hkLMSUP.GetValue("LastCheckTimeForSupportApp") != null)
                {
                    // The stored value is dtNow ticks from an earlier run. For example, a value 3
                    // days old gives 3 < 7, so no refresh. An unparsable value leaves 0 and forces
                    // a refresh. A value in the future gives a negative span and counts as recent.
                    long.TryParse(hkLMSUP.GetValue("LastCheckTimeForSupportApp").ToString(), out ticks);
                    TimeSpan timespan = new TimeSpan(dtNow.Ticks - ticks);

                    if (timespan.TotalDays < 7)
                    {
                        blnReturn = true;
                    }
                }
                hkLMSUP.Close();
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("IsRecentlyUpdated: ex:" + ex.Message);
            }
            RegUtil.WriteLog("IsRecentlyUpdated: exit. return code:" + blnReturn);
            return blnReturn;
        }

        /// <summary>
        /// check modified time of web file
        /// </summary>
        /// <param name="url">the file url</param>
        /// <returns>the last modified time, or DateTime.MinValue if unknown</returns>
        private static DateTime GetLastModifiedTime(string url)
        {
            // default is DateTime.MinValue. That means can not get the LastModifiedTime from web. it means we will not download
            // the file from web. So we'd better to reset the value to certain value. such as DateTime.MinValue
            DateTime lastModified = DateTime.MinValue;

            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;

            try
            {
                //Get the file information.
                webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webRequest.AllowAutoRedirect = true;
                webRequest.UserAgent = "SUPWeb/1";
                // HEAD fetches only the headers, so the age check does not transfer the file body.
                webRequest.Method = "HEAD";
                webRequest.KeepAlive = false;

                webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (webResponse != null)
                {
                    // When the server sends no Last-Modified header, HttpWebResponse.LastModified
                    // returns the current time. That is usually newer than the local copy, so the
                    // file is downloaded again.
                    lastModified = webResponse.LastModified;
                }
            }
            catch (WebException)
            {
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }

            return lastModified;
        }

        /// <summary>
        /// read all sub application lists named in mappingproduct.xml.
        /// </summary>
        /// <param name="modlist">receives the supported modules per sub application list</param>
        private static void ReadSupportApplist(ref Dictionary<string, List<string>> modlist)
        {
            RegUtil.WriteLog("ReadSupportApplist: entry");
            string appFile = Path.Combine(configFilePath, "mappingproduct.xml");

            if (!System.IO.File.Exists(appFile))
            {
                RegUtil.WriteLog("ReadSupportApplist: file:" + appFile + " does not exist!");
                return;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(appFile);
                XmlNodeList nodeList = xmlDoc.DocumentElement.SelectNodes("//products//product");
                foreach (XmlNode node in nodeList)
                {
                    // Each list is keyed by its path attribute, and strTVTAbbr later receives that
                    // key. An exception on one node stops the remaining nodes.
                    ReadSubAppSublist(ref modlist, node.Attributes["path"].InnerText);
                }
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("ReadSupportApplist: exception:" + ex.Message);
            }
            RegUtil.WriteLog("ReadSupportApplist: exit");

        }

        /// <summary>
        /// read the supported modules of one sub application list.
        /// </summary>
        /// <param name="modlist">receives the supported modules per sub application list</param>
        /// <param name="subAppListName">the sub application list file name</param>
        private static void ReadSubAppSublist(ref Dictionary<string, List<string>> modlist, string subAppListName)
        {
            RegUtil.WriteLog("ReadSubAppSublist: entry");
            string appFile = Path.Combine(configFilePath, subAppListName);
            String strMod = string.Empty;
            if (!System.IO.File.Exists(appFile))
            {
                RegUtil.WriteLog("ReadSubAppSublist: file:" + appFile + " does not exist!");
                return;
            }

            List<string> lstModName = new List<string>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(appFile);
                XmlNodeList nodeList = xmlDoc.DocumentElement.SelectNodes("//product//productInfo//mod");
                foreach (XmlNode node1 in nodeList)
                {
                    // The concatenation matches the key form built in IsEvritraAppCrash.
                    strMod = node1.Attributes["name"].InnerText + node1.Attributes["version"].InnerText + node1.Attributes["timestamp"].InnerText;
                    if (!lstModName.Contains(strMod))
                    {
                        lstModName.Add(strMod);
                    }
                }

                // Only the first list with a given path is kept. A mod missing any of the three
                // attributes throws before this line, so that whole list is left out.
                if (!modlist.ContainsKey(subAppListName))
                {
                    modlist.Add(subAppListName, lstModName);
                }
            }
            catch (Exception ex)
            {
                RegUtil.WriteLog("ReadSubAppSublist: exception:" + ex.Message);
            }
            RegUtil.WriteLog("ReadSubAppSublist: exit");
        }
        /// <summary>
        /// read the bucket parameters of a WER record.
        /// </summary>
        /// <param name="BucketIDs">receives the bucket parameters</param>
        /// <param name="eventRecordProperties">the event properties</param>
        /// <returns>true if the bucket parameters were read</returns>
        private static Boolean GetBucketIDs(ref List<string> BucketIDs, IList<EventProperty> eventRecordProperties)
        {
            RegUtil.WriteLog("GetBucketIDs: entry");
            bool blnReturn = false;
            // Properties are read by position. Positions 5 and 8 must both be present, and at
            // least one must end in .dll or .exe, compared case-insensitively through ToLower.
            if (eventRecordProperties != null
                && eventRecordProperties[5] != null && eventRecordProperties[5].Value != null
                && eventRecordProperties[8] != null && eventRecordProperties[8].Value != null
                && (eventRecordProperties[5].Value.ToString().ToLower().EndsWith(".dll") || eventRecordProperties[5].Value.ToString().ToLower().EndsWith(".exe")
                || eventRecordProperties[8].Value.ToString().ToLower().EndsWith(".dll") || eventRecordProperties[8].Value.ToString().ToLower().EndsWith(".exe")))
            {
                try
                {
                    // The order fixes the meaning of bucketids[0..8]: 0–2 application name,
                    // version and link date; 3–5 module name, version and link date; 6–8 the
                    // values passed as /P7–/P9. IsEvritraAppCrash and LaunchMainApp index by these
                    // positions.
                    BucketIDs.Add(eventRecordProperties[5].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[6].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[7].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[8].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[9].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[10].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[11].Value.ToString());
                    BucketIDs.Add(eventRecordProperties[12].Value.ToString());
                    // An empty value at position 13 is stored as "0", so /P9 never gets an empty
                    // argument.
                    if (eventRecordProperties[13].Value.ToString() == "")
                    {
                        BucketIDs.Add("0");
                    }
                    else
                    {
                        BucketIDs.Add(eventRecordProperties[13].Value.ToString());
                    }

                    blnReturn = true;
                }
                catch (Exception ex)
                {
                    RegUtil.WriteLog("GetBucketIDs: exception:" + ex.Message);
                    // Clearing on failure means a false return never leaves partial parameters
                    // behind.
                    BucketIDs.Clear();
                }
            }
            RegUtil.WriteLog("GetBucketIDs: exit. return code:" + blnReturn);
            return blnReturn;
        }

        

        /// <summary>
        /// launch the main application with the crash details.
        /// </summary>
        /// <param name="bucketids">the bucket parameters of the crash</param>
        private static void LaunchMainApp(List<string> bucketids)
        {
            RegUtil.WriteLog("LaunchMainApp: entry");
            string AppPath = "";
            StringBuilder parameter = new StringBuilder();

            RegistryKey hKey_LM_SUP = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\SUP");
            if (hKey_LM_SUP == null)
            {
                return;
            }

            if(hKey_LM_SUP.GetValue("InstallDir") == null)
            {
                return;
            }
            // Quotes are removed because InstallDir may be stored quoted, and Path.Combine would
            // otherwise keep them in the path.
            AppPath = Path.Combine(hKey_LM_SUP.GetValue("InstallDir").ToString().Replace("\"", ""), "Sup.exe");

            if (!System.IO.File.Exists(AppPath))
            {
                RegUtil.WriteLog("LaunchMainApp: file:" + AppPath + " does not exist!");
                return;
            }


            // For example, "abc.xml" becomes "/tvt abc".
            parameter.Append("/tvt " + strTVTAbbr.Replace(".xml", ""));
            parameter.Append(" /title \"" + strTVTName+"\"");
            // Names are quoted because they may contain spaces. Versions, dates and P7–P9 are
            // passed unquoted. Nine entries in bucketids are required.
            parameter.Append(" /appname \"" + bucketids[0] + "\"");
            parameter.Append(" /appversion " + bucketids[1]);
            parameter.Append(" /applinkdate " + bucketids[2]);
            parameter.Append(" /modulename \"" + bucketids[3] + "\"");
            parameter.Append(" /moduleversion " + bucketids[4]);
            parameter.Append(" /modulelinkdate " + bucketids[5]);
            parameter.Append(" /P7 " + bucketids[6]);
            parameter.Append(" /P8 " + bucketids[7]);
            parameter.Append(" /P9 " + bucketids[8]);
            try
            {
                RunAsProcessUser(AppPath, parameter.ToString());
            }
            catch(Exception ex)
            {
                RegUtil.WriteLog("LaunchMainApp: exception:" + ex.Message);
            }
            RegUtil.WriteLog("LaunchMainApp: exit");
        }

        /// <summary>
        /// Handle for exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unhandled exceptions also end the process with code 0.
            Environment.Exit(0);

        }

        /// <summary>
        /// Launch application as current user.
        /// </summary>
        /// <param name="lpImage">the application path</param>
        /// <param name="pPara">the command line</param>
        private static void RunAsProcessUser(string lpImage, string pPara)
        {
            RegUtil.WriteLog("RunAsProcessUser: entry");
            IntPtr hToken = IntPtr.Zero;

            // Without a console user's explorer token, nothing is launched and no error is logged
            // here.
            if (GetTokenByName(ref hToken, "EXPLORER.EXE") == false)
            {
                return;
            }

            SECURITY_ATTRIBUTES saProcess = new SECURITY_ATTRIBUTES();
            saProcess.bInheritHandle = false;
            saProcess.nLength = Marshal.SizeOf(saProcess);
            saProcess.lpSecurityDescriptor = IntPtr.Zero;

            PROCESS_INFORMATION pInfo = new PROCESS_INFORMATION();
            STARTUPINFO sInfo = new STARTUPINFO();

            sInfo.cb = Marshal.SizeOf(sInfo);
            sInfo.lpDesktop = "";

            // The command line starts with the quoted image path so that it still parses as the
            // first argument when the path contains spaces. The process is not waited on, and its
            // handles are closed at once.
            bool retValue = CreateProcessAsUser(hToken, lpImage, "\"" + lpImage + "\" " + pPara, IntPtr.Zero, IntPtr.Zero, false, CREATE_NEW_CONSOLE, null, null, ref sInfo, out pInfo);
            if (retValue == false)
            {
                // The error code is still valid here because the import sets SetLastError.
                RegUtil.WriteLog("RunAsProcessUser: CreateProcessAsUser failed, Get last error:" + Marshal.GetLastWin32Error());
                CloseHandle(hToken);
                return;
            }

            CloseHandle(pInfo.hThread);
            CloseHandle(pInfo.hProcess);
            CloseHandle(hToken);
            RegUtil.WriteLog("RunAsProcessUser: exit");
        }

        /// <summary>
        /// Get token of the explorer process in the active console session.
        /// </summary>
        /// <param name="hToken"></param>
        /// <param name="lpName"></param>
        /// <returns></returns>
        private static bool GetTokenByName(ref IntPtr hToken, string lpName)
        {
            if (lpName == null || lpName == string.Empty)
            {
                return false;
            }

            UInt32 dwSessionId = WTSGetActiveConsoleSessionId();
            UInt32 winlogonSessionId = 0;
            IntPtr hSnapForTheFirstProcess = IntPtr.Zero;
            bool retResult = false;

            PROCESSENTRY32 procEntry = new PROCESSENTRY32();
            // dwSize must be set before Process32First, or the enumeration fails.
            procEntry.dwSize = (UInt32)(Marshal.SizeOf(typeof(PROCESSENTRY32)));
            hSnapForTheFirstProcess = CreateToolhelp32Snapshot((uint)Win32Enum.SNAPSHOT_FLAGS.SNAPPROCESS, 0);

            if (hSnapForTheFirstProcess == IntPtr.Zero)
            {
                return false;
            }

            if (Process32First(hSnapForTheFirstProcess, ref procEntry))
            {
                do
                {
                    if (procEntry.szExeFile.ToUpper() == "EXPLORER.EXE")
                    {
                        // Only an explorer.exe in the active console session qualifies, so the app
                        // starts on the desktop of the user at the console. The first such process
                        // is used.
                        if (ProcessIdToSessionId((uint)procEntry.th32ProcessID, out winlogonSessionId) && winlogonSessionId == dwSessionId)
                        {
                            // If OpenProcess fails, it returns zero, OpenProcessToken then fails,
                            // and false is returned. Both handles are closed before returning.
                            IntPtr hProcess = OpenProcess(PROCESS_ALL_ACCESS, false, (uint)procEntry.th32ProcessID);
                            retResult = OpenProcessToken(hProcess, TOKEN_ALL_ACCESS, out hToken);
                            CloseHandle(hProcess);
                            CloseHandle(hSnapForTheFirstProcess);
                            return retResult;
                        }
                    }
                }
                while (Process32Next(hSnapForTheFirstProcess, ref procEntry));
                retResult = false;
            }
            else
            {
                retResult = false;
            }
            CloseHandle(hSnapForTheFirstProcess);
            return retResult;
        }

        /// <summary>
        /// Set Directory Security
        /// </summary>
        private static void SetDirectorySecurity()
        {
            RegUtil.WriteLog("SetDirectorySecurity: entry");
            bool IsAll = false;
            bool IsLocalSYSTEM = false;

            string path = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SUP");
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            try
            {
                DirectorySecurity currentDirectorySecurity = System.IO.Directory.GetAccessControl(path);
                SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Inherited rules count as well, so an inherited Everyone full-control rule also
                // leaves the folder unchanged.
                foreach (AuthorizationRule rule in currentDirectorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    if (rule.IdentityReference == securityIdentifier)
                    {
                        // IsLocalSYSTEM is set when any rule for the WorldSid exists. It decides
                        // below between replacing that identity's rules and adding a new one.
                        IsLocalSYSTEM = true;
                        FileSystemAccessRule FSRule = (FileSystemAccessRule)rule;
                        // The test holds only when the rights include every FullControl bit. A
                        // rule with fewer rights leaves IsAll false.
                        if (FSRule.AccessControlType == AccessControlType.Allow && FSRule.FileSystemRights == (FSRule.FileSystemRights | FileSystemRights.FullControl))
                        {
                            IsAll = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Running in finally means the rule is still applied when reading the ACL threw.
                if (!IsAll)
                {
                    try
                    {
                        bool flag = false;
                        System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(path);
                        System.Security.AccessControl.DirectorySecurity ds = folder.GetAccessControl();

                        System.Security.AccessControl.InheritanceFlags inherits = System.Security.AccessControl.InheritanceFlags.None;
                        // Container and object inheritance pass the rule to the applist folder,
                        // werrecord.txt and the log files below.
                        inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                        if (IsLocalSYSTEM)
                        {
                            System.Security.AccessControl.FileSystemAccessRule fsa = new System.Security.AccessControl.FileSystemAccessRule(
                                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                System.Security.AccessControl.FileSystemRights.FullControl,
                                inherits,
                                System.Security.AccessControl.PropagationFlags.None,
                                System.Security.AccessControl.AccessControlType.Allow);
                            // Set replaces the existing allow rules for that identity instead of
                            // adding a second one.
                            ds.ModifyAccessRule(AccessControlModification.Set, fsa, out flag);

                        }
                        else
                        {
                            System.Security.AccessControl.FileSystemAccessRule fsa = new System.Security.AccessControl.FileSystemAccessRule(
                                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                System.Security.AccessControl.FileSystemRights.FullControl,
                                inherits,
                                System.Security.AccessControl.PropagationFlags.None,
                                System.Security.AccessControl.AccessControlType.Allow);
                            ds.AddAccessRule(fsa);

                        }
                        folder.SetAccessControl(ds);
                    }
                    catch (Exception)
                    {

                    }
                }
                RegUtil.WriteLog("SetDirectorySecurity: exit");
            }

        }
        #endregion
    }
}
