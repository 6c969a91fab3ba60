/*
 * Keeps the state of the current case and capture in static members, and Reset prepares a fresh
 * capture. Reset derives a folder tree from the Documents folder, the case name and a timestamp,
 * then creates the folders and names the log and hash files inside it. It also zeroes the counters
 * and string buffers and builds new MyCase and MyCapt records. Next it starts the hash text with
 * license status, case, investigator and start dates, copies and hashes the system hosts file, and
 * starts ufsw on the original. sParamCase, sParamCaseDesc and sParamInvestigator are read by Reset
 * and should be set before it is called.
 */
using ForBrowser.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ForBrowser
{
    static class GlobalWeb
    {
        /// <summary>
        /// Every known case; clsCases.SaveCases writes this list and LoadCases replaces it.
        /// </summary>
        public static List<clsCases> lstCases = new List<clsCases>();
        /// <summary>
        /// Replaced by a new instance on every Reset, so a reference taken earlier keeps pointing
        /// at the previous case record.
        /// </summary>
        public static clsCases MyCase = new clsCases();

        public static clsCapture MyCapt = new clsCapture();

        public static string sCurrentFolderSave { get; set; }
        public static string sCurrentFolderMedia { get; set; }
        public static string sCurrentFolderScreenShot { get; set; }
        public static string sCurrentFolderForVideo { get; set; }
        public static string sCurrentFolderCase { get; set; }
        public static string sCurrentFolderPageSource { get; set; }
        public static string sCurrentFileRequestLog { get; set; }
        public static string sCurrentFileResponseLog { get; set; }
        public static string sCurrentFileHash { get; set; }
        public static string sCurrentFileLog { get; set; }
        /// <summary>
        /// Each read rebuilds the path under the local application data folder and creates its
        /// directory. The file therefore stays in one place across captures rather than in any
        /// capture folder.
        /// </summary>
        public static string sCurrentFileSSLKeys
        {
            get
            {
                var sSslKeyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ForBrowser", "Log_SSLKeys.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(sSslKeyFile));
                return sSslKeyFile;
            }
        } //%LocalAppData%\ForBrowser\Log_SSLKeys.txt

        public static string sCurrentDateTime { get; set; }
        public static string sFormatDateTimeStr => "yyyy-MM-dd_HH-mm-sss";
        /// <summary>
        /// Section separators used as string.Format templates; sSplitUrl and sSplitGeneric have a
        /// {0} slot for the text placed between the two rules.
        /// </summary>
        public static string sSplitUrl => "\r\n\r\n-------------------------------------------------------------------" + "\r\nUrl: {0}" + "\r\n-------------------------------------------------------------------\r\n";
        public static string sSplitScreenshot => "\r\n\r\n-------------------------------------------------------------------\r\nScreenshot\r\n-------------------------------------------------------------------\r\n";
        public static string sSplitStopCapture => "\r\n\r\n-------------------------------------------------------------------\r\nStop Capture\r\n-------------------------------------------------------------------\r\n";
        public static string sSplitGeneric => "\r\n\r\n-------------------------------------------------------------------" + "\r\n{0}" + "\r\n-------------------------------------------------------------------\r\n";
        //Var
        public static string sStrFileRequest { get; set; }
        public static string sStrFileResponse { get; set; }
        public static string sStrFileHash { get; set; }
        public static string sStrFileLog { get; set; }
        public static int iFileCntReq { get; set; }
        public static int iFileCntResp { get; set; }
        public static int iFileCntOver100 { get; set; }

        public static string sParamVideos { get; set; }
        //
        public static string sParamCaseDesc { get; set; }
        public static string sParamCase { get; set; }
        public static string sParamInvestigator { get; set; }

        //Report
        public static string sReportCaseDesc { get; set; }
        public static string sReportCase { get; set; }

        //
        //Generic share methods
        //

        //RESET global vars
        //
        public static async Task Reset()
        {
            //
            //Nuovi parametri
            //
            sCurrentFolderSave = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ForBrowser";
            // The folder chain is built one level at a time: <Documents>\ForBrowser, then the case
            // folder, then a timestamp folder. For case "C1" the capture folder becomes
            // <Documents>\ForBrowser\C1\<timestamp>, with media, ScreenShot, ForVideo and
            // PageSource inside it.
            if (!Directory.Exists(sCurrentFolderSave)) Directory.CreateDirectory(sCurrentFolderSave);

            sCurrentFolderSave = sCurrentFolderSave + "\\" + GlobalWeb.sParamCase;
            if (!Directory.Exists(sCurrentFolderSave)) Directory.CreateDirectory(sCurrentFolderSave);

            // Taken before the timestamp is appended, so sCurrentFolderCase is shared by every
            // capture of the case while sCurrentFolderSave is unique to this one.
            sCurrentFolderCase = sCurrentFolderSave;

            // Two Resets within the same second produce the same timestamp and reuse the same
            // capture folder and file names.
            sCurrentDateTime = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr);
            sCurrentFolderSave = sCurrentFolderSave + "\\" + sCurrentDateTime;

            if (!Directory.Exists(sCurrentFolderSave)) Directory.CreateDirectory(sCurrentFolderSave);

            sCurrentFolderMedia = sCurrentFolderSave + "\\" + "media";
            if (!Directory.Exists(sCurrentFolderMedia)) Directory.CreateDirectory(sCurrentFolderMedia);

            sCurrentFolderScreenShot = sCurrentFolderSave + "\\" + "ScreenShot";
            if (!Directory.Exists(sCurrentFolderScreenShot)) Directory.CreateDirectory(sCurrentFolderScreenShot);

            sCurrentFolderForVideo = sCurrentFolderSave + "\\" + "ForVideo";
            if (!Directory.Exists(sCurrentFolderForVideo)) Directory.CreateDirectory(sCurrentFolderForVideo);

            sCurrentFolderPageSource = sCurrentFolderSave + "\\" + "PageSource";
            if (!Directory.Exists(sCurrentFolderPageSource)) Directory.CreateDirectory(sCurrentFolderPageSource);

            // Only path names are set here; Reset does not create these files.
            sCurrentFileRequestLog = sCurrentFolderSave + "\\" + "Log_Request_" + sCurrentDateTime + ".txt";
            sCurrentFileResponseLog = sCurrentFolderSave + "\\" + "Log_Response_" + sCurrentDateTime + ".txt";
            sCurrentFileHash = sCurrentFolderSave + "\\" + "MD5_" + sCurrentDateTime + ".txt";
            sCurrentFileLog = sCurrentFolderSave + "\\" + "Log_ForBrowser_" + sCurrentDateTime + ".txt";

            iFileCntReq = 0;
            iFileCntResp = 0;

            GlobalWeb.iFileCntOver100 = 0;

            GlobalWeb.sStrFileHash = string.Empty;
            GlobalWeb.sStrFileRequest = string.Empty;
            GlobalWeb.sStrFileResponse = string.Empty;
            GlobalWeb.sStrFileLog = string.Empty;

            // MyCase is built before MyCapt because the capture copies its start time, serial,
            // license key and user id from the case. Both records therefore carry the same
            // creation instant.
            MyCase = new clsCases();
            MyCase.CaseName = sParamCase;
            MyCase.CaseNameDescr = sParamCaseDesc;
            MyCase.dtCreation = DateTime.Now;
            MyCase.PcSerial = UtilLic.pSerialFile;
            MyCase.LicenseKey = UtilLic.pWebLicKey;
            MyCase.IdUsr = UtilLic.pWebUserId;

            MyCapt = new clsCapture();
            MyCapt.Investigator = sParamInvestigator;
            MyCapt.dtCaptureStart = MyCase.dtCreation;
            MyCapt.CaptureFolder = sCurrentFolderSave;
            MyCapt.CaptureDateTime = sCurrentDateTime;
            MyCapt.PcSerial = MyCase.PcSerial;
            MyCapt.LicenseKey = MyCase.LicenseKey;
            MyCapt.IdUsr = MyCase.IdUsr;
            MyCapt.ForBrowserVersion = Application.ProductVersion;

            // Everything above runs before this await. The hash header, web start date and hosts
            // copy below may finish only when the task completes, so callers must await Reset
            // before reading sStrFileHash or MyCapt.dtWebCaptureStart.
            string sLicStatus = await UtilLic.ReadLicStatus();

            //Hash
            GlobalWeb.sStrFileHash = GlobalVar.Glb_AssemblyDescription + " " + Application.ProductVersion + "\r\n";
            GlobalWeb.sStrFileHash = GlobalWeb.sStrFileHash + sLicStatus + "\r\n\r\n";
            GlobalWeb.sStrFileHash = GlobalWeb.sStrFileHash + "Case: " + GlobalWeb.sParamCaseDesc + ", investigator: " + GlobalWeb.sParamInvestigator + "\r\n";
            GlobalWeb.sStrFileHash = GlobalWeb.sStrFileHash + "Start System Date: " + MyCase.dtCreation.ToString() + "\r\n";

            // IsFormOpen returns null when no form named FormWatermark is open; in that case the
            // web start date is neither stored nor written to the hash text.
            FormWatermark ff = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            if (ff != null)
            {
                MyCapt.dtWebCaptureStart = ff.dtWebDate;
                GlobalWeb.sStrFileHash = GlobalWeb.sStrFileHash + "Start Web Date: " + ff.dtWebDate.ToString() + "\r\n";
            }

            
            GlobalWeb.sHosts = new List<string>();
            var hostsFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), "drivers/etc/hosts");
            // Mono gives no System folder off Windows; the hosts file is /etc/hosts there.
            if (Environment.OSVersion.Platform == PlatformID.Unix) hostsFile = "/etc/hosts";
            if (File.Exists(hostsFile))
            {
                // A second Reset within the same timestamp second copies it again over the first.
                File.Copy(hostsFile, sCurrentFolderSave + "\\hosts", true);
                // The hash is taken from the copy in the capture folder, while ufsw.Start is given
                // the original path.
                GlobalWeb.sStrFileHash += UtilString.AddHashes(sCurrentFolderSave + "\\hosts");
                ufsw.Start(hostsFile);
            }
            else
            {
                // With no hosts file, a timestamped INFO line naming the path tried takes the
                // place of its hash.
                GlobalWeb.sStrFileHash = GlobalWeb.sStrFileHash + DateTime.Now.ToString() + ": INFO hosts file not found, " + hostsFile + "\r\n";
            }
        }

        /// <summary>
        /// Created once with the class and reused across Resets; Reset calls Start on it each time
        /// a hosts file exists.
        /// </summary>
        static public UtilFileSystemWatcher ufsw = new UtilFileSystemWatcher();
        static public List<string> sHosts = new List<string>();
    } //GlobalWeb
}
