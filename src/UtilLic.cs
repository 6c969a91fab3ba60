/*
 * Keeps the application's licence state in static fields, binds it to a hardware fingerprint and
 * mirrors it to an encrypted local file. Init reads the fingerprint, then either loads the
 * existing file or creates one and registers with the web service. Every web call builds a JSON
 * text, encrypts it with the shared web key and posts it through UtilNet.CallWSDL. On success it
 * decrypts the reply, writes chosen fields into sFileContentDec, and then calls WriteLic followed
 * by ReadLicFromFile, so the static fields always match what was saved. The later web methods and
 * ReadLicStatus first compare pSerial with pSerialFile, so ReadLicFromFile must have run before
 * them.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json; 
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.IO;

/// <summary>
/// All members are static, so the whole process shares one licence state, and every method reads
/// and edits the same fields without any locking.
/// </summary>
class UtilLic
{
    //Static Common Info
    private static string sAppName = "FORBROWSER";
    /// <summary>
    /// Key that WriteLic uses to encrypt and ReadLicFromFile uses to decrypt the licence file; both
    /// sides must use the same value or a saved file cannot be read back.
    /// </summary>
    private static string sPassFile = "LICENSE_FILE_PASSWORD_PLACEHOLDER";
    /// <summary>
    /// A relative name, so the licence file is resolved against the process's current directory, as
    /// are File.Exists, ReadAllText and WriteAllText.
    /// </summary>
    public static string sFile = "License.lic"; //License File
    /// <summary>
    /// Serial history file; WriteSerial compares the current serial against its last line and
    /// appends to it only when they differ.
    /// </summary>
    public static string sFileSerial = "ForBroswserSerial.txt"; //Serial History File
    /// <summary>
    /// Raw encrypted text exactly as read from disk by ReadLicFromFile.
    /// </summary>
    public static string sFileContent = string.Empty;
    /// <summary>
    /// Decrypted, un-reversed property text that every ContentPropWrite call edits in place;
    /// WriteLic persists whatever it holds at that moment.
    /// </summary>
    public static string sFileContentDec = string.Empty;

    //Eventual Application shutdown (By Lic Expire)
    public static bool CloseApplication = false;
    /// <summary>
    /// UpdateLicInfo sets these three together, and the title and message describe the reason
    /// CloseApplication was raised.
    /// </summary>
    public static string CloseApplicationTitle = string.Empty;
    public static string CloseApplicationMessage = string.Empty;

    //Lic Server Connection
    public static string sWebKeyEnDec = "WEB_SERVICE_KEY_PLACEHOLDER";

    //HW Identification
    public static string pSerial;
    /// <summary>
    /// Parts of the current machine's fingerprint, filled by Init from Fingerprint right after
    /// Value() returns the serial.
    /// </summary>
    public static string pCpu;
    public static string pBios;
    public static string pBase;

    //HW Identification - From File
    public static string pSerialFile;
    /// <summary>
    /// The same fingerprint parts as stored in the licence file; pSerial equal to pSerialFile is
    /// the hardware check that gates the web methods.
    /// </summary>
    public static string pCpuFile;
    public static string pBiosFile;
    public static string pBaseFile;

    //Web License
    public static string pWebUsr;
    /// <summary>
    /// These web fields are overwritten from the decrypted file text on every ReadLicFromFile call,
    /// so they change only after a write followed by a re-read.
    /// </summary>
    public static string pWebPwd;
    public static string pWebValidCredential;
    public static string pWebUserId;
    public static string pWebLicId;
    public static string pWebLicActive;
    public static string pWebLicExpire;
    /// <summary>
    /// Server clock from the last reply; ReadLicStatus and UpdateLicInfo compare expiry against it
    /// rather than against the local clock.
    /// </summary>
    public static string pWebLicServerTime;
    public static string pWebLicKey;
    public static string pWebLicStatusInfo;
    public static string pWebLicIDTLicenseUser;
    public static string pWebLicLicenseTypeDescr;
    public static string pWebLicFlagWeb;
    public static string pWebLicFlagFtp;
    public static string pWebLicFlagEmail;

    //LIC UpdImfo Running
    public static bool LicUpdateRunning = false;

    //Web License Status
    public static string sStatus = string.Empty;
    /// <summary>
    /// True only when the file's weblicactive value equals "true" ignoring case; Init resets it to
    /// false before doing anything else.
    /// </summary>
    public static bool Active;

    /// <summary>
    /// Startup entry point: captures the fingerprint, loads or creates the licence file, registers
    /// when no licence id is stored, and finally records the serial history.
    /// </summary>
    public static async Task Init()
    {
        // Reset first, so an empty fingerprint or an unreadable file leaves the licence inactive.
        Active = false;

        await Task.Factory.StartNew(async () =>
        {
            UtilLic.pSerial = Fingerprint.Value();
            UtilLic.pCpu= Fingerprint.sCPU;
            UtilLic.pBios = Fingerprint.sBIOS;
            UtilLic.pBase = Fingerprint.sBASE;

            // An empty serial skips all file, network and serial-history work.
            if (!string.IsNullOrEmpty(UtilLic.pSerial))
            {
                //Get Local Registered Info
                if (File.Exists(UtilLic.sFile))
                {
                    // Fills the p*File and pWeb* fields; if no weblicid was stored, registration
                    // is attempted again on this start.
                    ReadLicFromFile();

                    //Then.. First time, make registration
                    if (string.IsNullOrEmpty(UtilLic.pWebLicId))
                    {
                        await DoFirstRegistration();
                    }

                }
                else
                {
                    //FIRST USE: inizialize Local File
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "serial", UtilLic.pSerial);
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "cpu", UtilLic.pCpu);
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "bios", UtilLic.pBios);
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "base", UtilLic.pBase);
                    // The first-use file holds the four fingerprint parts plus a creation time,
                    // formatted with the global date-time format string.
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "datecreation", DateTime.Now.ToString(ForBrowser.GlobalWeb.sFormatDateTimeStr));

                    //WriteLic
                    WriteLic();

                    // Re-reading the new file fills pSerialFile and the other file fields before
                    // registration runs, and after this call they match the current machine.
                    ReadLicFromFile();

                    await DoFirstRegistration();
                }
                // Runs in both branches, after the licence file work has finished.
                WriteSerial();
            }

        });
    }

    /* LIC FILE */
    public static void ReadLicFromFile()
    {
        
        // Throws if the file is missing; Init checks for it first, and the other callers reach
        // here only after WriteLic has written it.
        UtilLic.sFileContent = System.IO.File.ReadAllText(UtilLic.sFile);
        

        // A decryption exception is swallowed, and sFileContentDec then keeps its earlier content,
        // which is empty at startup, so no field is updated.
        try
        {
            UtilLic.sFileContentDec = UtilString.Decrypt(UtilLic.sFileContent, sPassFile);
        }
        catch
        {
        }

        if (!string.IsNullOrEmpty(UtilLic.sFileContentDec))
        {
            // The file stores reversed text, so reversing again restores the property text;
            // WriteLic applies the same reversal before encrypting.
            UtilLic.sFileContentDec = UtilString.Reverse(UtilLic.sFileContentDec);


            //From local Property File
            UtilLic.pSerialFile = UtilString.ContentPropRead(UtilLic.sFileContentDec, "serial");
            UtilLic.pCpuFile = UtilString.ContentPropRead(UtilLic.sFileContentDec, "cpu");
            UtilLic.pBiosFile = UtilString.ContentPropRead(UtilLic.sFileContentDec, "bios");
            UtilLic.pBaseFile = UtilString.ContentPropRead(UtilLic.sFileContentDec, "base");

            //From Web Service
            UtilLic.pWebUsr = UtilString.ContentPropRead(UtilLic.sFileContentDec, "usr");
            UtilLic.pWebPwd = UtilString.ContentPropRead(UtilLic.sFileContentDec, "pwd");
            UtilLic.pWebValidCredential = UtilString.ContentPropRead(UtilLic.sFileContentDec, "validcredential");
            UtilLic.pWebUserId = UtilString.ContentPropRead(UtilLic.sFileContentDec, "webuserid");
            UtilLic.pWebLicId = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicid");
            UtilLic.pWebLicActive = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicactive");
            UtilLic.pWebLicExpire = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicexpire");
            UtilLic.pWebLicKey = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblickey");
            UtilLic.pWebLicServerTime = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicservertime");
            UtilLic.pWebLicStatusInfo = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicstatusinfo");
            UtilLic.pWebLicIDTLicenseUser = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicIDTLicenseUser");
            UtilLic.pWebLicLicenseTypeDescr = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicLicenseTypeDescr");
            UtilLic.pWebLicFlagWeb = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicFlagWeb");
            UtilLic.pWebLicFlagFtp = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicFlagFtp");
            UtilLic.pWebLicFlagEmail = UtilString.ContentPropRead(UtilLic.sFileContentDec, "weblicFlagEmail");

            // When weblicactive is absent or empty, Active keeps its previous value instead of
            // being cleared.
            if (!string.IsNullOrEmpty(UtilLic.pWebLicActive))
            {
                if (UtilLic.pWebLicActive.ToLower().Equals("true")) Active = true;
                else Active = false;
            }

        }

    }

    /// <summary>
    /// Persists sFileContentDec by reversing it, encrypting it with sPassFile and overwriting the
    /// whole licence file.
    /// </summary>
    public static void WriteLic()
    {
        string sData = string.Empty;

        //INVERT
        sData = UtilString.Reverse(UtilLic.sFileContentDec);

        //ENCRYPT
        string sEncrypted = UtilString.Encrypt(sData, sPassFile);

        //WriteFile

        while (UtilWin.IsFileLocked(new FileInfo(UtilLic.sFile))) System.Threading.Thread.Sleep(100);

        // Reached only after UtilWin.IsFileLocked reports the file free, polled every 100 ms, so
        // this call can block for as long as another holder keeps the file.
        System.IO.File.WriteAllText(UtilLic.sFile, sEncrypted);
    }

    /// <summary>
    /// Periodic refresh: when the fingerprint matches, it reports to Lic_UpdInfo, stores the
    /// returned licence fields and raises the close flags when the licence has expired, the reply
    /// is bad or the network time passes the beta limit; on a fingerprint mismatch it ends the
    /// process.
    /// </summary>
    public static async Task UpdateLicInfo()
    {
        
        await Task.Run(() =>
        {
            // A call made while another is still running returns at once and does nothing; the
            // flag is cleared again at the end of the block.
            if (!LicUpdateRunning)
            {
                LicUpdateRunning = true;

                //HW :: Serial Valid
                if (pSerial.Equals(pSerialFile))
                {

                    // Only runs when the current serial matches the one saved in the file; the
                    // else branch handles a mismatch.
                    Dictionary<string, string> oParam = new Dictionary<string, string>();

                    // The JSON is written with single quotes and converted to double quotes below;
                    // values are concatenated as they are, without escaping.
                    string sParam = "{\r\n" +
                        "    'AppName':'" + sAppName + "',\r\n" +
                        "    'serial':'" + pSerialFile + "',\r\n" +
                        "    'LicId':'" + pWebLicId + "',\r\n" +
                        "    'clientdt':'" + DateTime.Now.ToString() + "',\r\n" +
                        "    'version':'" + System.Windows.Forms.Application.ProductVersion + "',\r\n" +
                        "    'machinename':'" + Environment.MachineName + "',\r\n" +
                        "}";
                    sParam = sParam.Replace("'", "\"");

                    // The server receives the encrypted text as the single form field sParam.
                    sParam = UtilString.Encrypt(sParam, UtilLic.sWebKeyEnDec);
                    oParam.Add("sParam", sParam);

                    //Chiamata Protetta Http POST
                    string sResponse = UtilNet.CallWSDL(ForBrowser.GlobalVar.Glb_WebSiteService, "Lic_UpdInfo", oParam, false);

                    // An empty reply raises Error(2), and the literal reply -KO- raises Error(1);
                    // only other replies are decrypted.
                    if (!string.IsNullOrEmpty(sResponse))
                    {
                        if (!sResponse.Equals("-KO-"))
                        {
                            sResponse = UtilString.Decrypt(sResponse, UtilLic.sWebKeyEnDec);

                            //DECODE RESPONSE
                            var oResponse = JsonConvert.DeserializeObject<dynamic>(sResponse);

                            // Reads the first element of the decoded JSON array, and each field is
                            // stored as its text form.
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicactive", oResponse[0].Active.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicexpire", oResponse[0].Expire.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicservertime", oResponse[0].ServerTime.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicstatusinfo", oResponse[0].StatusInfo.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicIDTLicenseUser", oResponse[0].IDTLicenseUser.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicLicenseTypeDescr", oResponse[0].LicenseTypeDescr.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicFlagWeb", oResponse[0].FlagWeb.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicFlagFtp", oResponse[0].FlagFtp.ToString());
                            UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicFlagEmail", oResponse[0].FlagEmail.ToString());

                            //WriteLic
                            WriteLic();

                            //RE-Read Lic
                            ReadLicFromFile();

                            DateTime dtServerTime = default(DateTime);
                            // Expiry is compared with the server's time, not the local clock: a
                            // server time one day past the stored expiry sets the close flags,
                            // while an unparsable value for either skips the check.
                            if (DateTime.TryParse(oResponse[0].ServerTime.ToString(), out dtServerTime))
                            {
                                DateTime dtExpire;
                                if (DateTime.TryParse(UtilLic.pWebLicExpire, out dtExpire))
                                {
                                    if (dtServerTime > dtExpire)
                                    {
                                        // The message shows the expiry as a short date in the
                                        // current culture.
                                        OLog.Log(LogTarget.File, "WARNING: Lic_UpdInfo: Fail, License is expired on: " + dtExpire.ToString("d"), false);

                                        UtilLic.CloseApplication = true;
                                        UtilLic.CloseApplicationTitle = "License expired";
                                        UtilLic.CloseApplicationMessage = "Warning: License is expired on: " + dtExpire.ToString("d");
                                    }
                                }
                            }

                        }
                        else
                        {
                            // The server answered -KO-.
                            OLog.Log(LogTarget.File, "WARNING: Lic_UpdInfo: Fail, bad Response", false);

                            UtilLic.CloseApplication = true;
                            UtilLic.CloseApplicationTitle = "Error(1)";
                            UtilLic.CloseApplicationMessage = "Warning: bad Response";
                        }
                    }
                    else
                    {
                        // There was no reply, or an empty one.
                        OLog.Log(LogTarget.File, "WARNING: Lic_UpdInfo: Fail, wrong Response", false);

                        UtilLic.CloseApplication = true;
                        UtilLic.CloseApplicationTitle = "Error(2)";
                        UtilLic.CloseApplicationMessage = "Warning: wrong Response";
                    }

                    //Check Beta version expiration
                    DateTime dtNow = UtilWeb.GetNetworkTime(ForBrowser.GlobalVar.Prop_Wtm_NtpServer);
                    // A year of 1999 or earlier is treated as no usable network time, and the beta
                    // check is then skipped.
                    if (dtNow.Year > 1999)
                    {
                        //2099-02-28
                        if (dtNow > new DateTime(2099, 2, 28))
                        {
                            // The beta limit is checked against network time, independently of the
                            // licence reply above.
                            OLog.Log(LogTarget.File, "WARNING: Lic_UpdInfo: Beta version is expired", false);

                            UtilLic.CloseApplication = true;
                            UtilLic.CloseApplicationTitle = "Beta version expired";
                            UtilLic.CloseApplicationMessage = "Warning: Beta version is expired";

                            // A five-second timer whose tick handler ends the process.
                            Timer T = new Timer();
                            T.Interval = 5000;
                            T.Tick += new EventHandler(T_Tick);
                        }
                    }

                    
                }
                else
                {
                    // On a fingerprint mismatch it logs a random number from 1000 to 9998 and
                    // kills the process at once, without setting the close flags.
                    OLog.Log(LogTarget.File, "System Runtime Error[" + (new Random()).Next(1000, 9999).ToString() + "]", false);

                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }

                // Clearing the flag lets the next call run again.
                LicUpdateRunning = false;
            }
        });
    }

    /// <summary>
    /// Ends the process immediately, without closing forms or running shutdown handlers.
    /// </summary>
    static void T_Tick(object sender, EventArgs e)
    {
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

                            
    /// <summary>
    /// Sends the full fingerprint plus machine and DNS host names to Lic_DoFirstRegistration and
    /// stores the returned licence id, active state, expiry and server time. Unlike the other
    /// requests it does no serial check, because Init calls it while setting up the file.
    /// </summary>
    private static async Task DoFirstRegistration()
    {
        
        await Task.Factory.StartNew(() =>
        {
            Dictionary<string, string> oParam = new Dictionary<string, string>();

            string sParam = "{\r\n" +
                "'AppName':'" + sAppName + "',\r\n" +
                "'serial':'" + UtilLic.pSerial + "',\r\n" +
                "'cpu':'" + UtilLic.pCpu + "',\r\n" +
                "'bios':'" + UtilLic.pBios + "',\r\n" +
                "'MBbase':'" + UtilLic.pBase + "',\r\n" +
                "'machinename':'" + Environment.MachineName + "',\r\n" +
                "'dnshostname':'" + System.Net.Dns.GetHostName() + "',\r\n" +
                "'version':'" + System.Windows.Forms.Application.ProductVersion + "',\r\n" +
                "'clientdt':'" + DateTime.Now.ToString() + "'\r\n" +
                "}";
            sParam = sParam.Replace("'", "\"");

            sParam = UtilString.Encrypt(sParam, UtilLic.sWebKeyEnDec);
            oParam.Add("sParam", sParam);

            //Chiamata Protetta Http POST
            string sResponse = UtilNet.CallWSDL(ForBrowser.GlobalVar.Glb_WebSiteService, "Lic_DoFirstRegistration", oParam, false);

            // On an empty or -KO- reply nothing is stored, so weblicid stays empty and Init tries
            // again on the next start.
            if (!string.IsNullOrEmpty(sResponse))
            {
                if (!sResponse.Equals("-KO-"))
                {
                    sResponse = UtilString.Decrypt(sResponse, UtilLic.sWebKeyEnDec);

                    //DECODE RESPONSE
                    var oResponse = JsonConvert.DeserializeObject<dynamic>(sResponse);

                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicid", oResponse[0].ID.ToString());
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicactive", oResponse[0].Active.ToString());
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicexpire", oResponse[0].Expire.ToString());
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicservertime", oResponse[0].ServerTime.ToString());

                    // Records the local time of this successful call.
                    UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "webliclastcall", DateTime.Now.ToString());

                    //WriteLic
                    WriteLic();

                    //RE-Read Lic
                    ReadLicFromFile();


                }
            }

        });

    }


    /// <summary>
    /// Sends the user name and password to Lic_GetInfo and returns true only when the reply carries
    /// a non-empty Id, which is then saved as webuserid together with validcredential true.
    /// </summary>
    public static async Task<bool> CheckLoginCredential(string sUsr, string sPwd)
    {
        // Set inside the task; awaiting the task before returning guarantees the final value is
        // read.
        bool bRit = false;

        await Task.Factory.StartNew(() =>
        {
            //Prepare Read License
            Dictionary<string, string> oParam = new Dictionary<string, string>();

            string sParam = "{\r\n" +
                "    'AppName':'" + sAppName + "',\r\n" +
                "    'serial':'" + UtilLic.pSerial + "',\r\n" +
                "    'usr':'" + sUsr + "',\r\n" +
                "    'pwd':'" + sPwd + "',\r\n" +
                "    'clientdt':'" + DateTime.Now.ToString() + "',\r\n" +
                "    'version':'" + System.Windows.Forms.Application.ProductVersion + "'\r\n" +
                "}";
            sParam = sParam.Replace("'", "\"");

            sParam = UtilString.Encrypt(sParam, UtilLic.sWebKeyEnDec);
            oParam.Add("sParam", sParam);

            //Chiamata Protetta Http POST
            string sResponse = UtilNet.CallWSDL(ForBrowser.GlobalVar.Glb_WebSiteService, "Lic_GetInfo", oParam, false);

            if (!string.IsNullOrEmpty(sResponse))
            {
                if (sResponse != "-KO-")
                {
                    sResponse = UtilString.Decrypt(sResponse, UtilLic.sWebKeyEnDec);

                    //Write Local File
                    UtilString.ContentPropWrite(ref sFileContentDec, "usr", sUsr);
                    // The credentials go into sFileContentDec after any reply other than -KO-, but
                    // they reach disk here only if an Id follows; otherwise they wait for the next
                    // WriteLic.
                    UtilString.ContentPropWrite(ref sFileContentDec, "pwd", sPwd);

                    //DECODE RESPONSE
                    var oResponse = JsonConvert.DeserializeObject<dynamic>(sResponse);

                    // Id comes from the first array element; an empty Id leaves the result false
                    // and the file unwritten.
                    if (!string.IsNullOrEmpty(oResponse[0].Id.ToString()))
                    {
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "webuserid", oResponse[0].Id.ToString());
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "validcredential", "true");

                        //WriteLic
                        WriteLic();

                        //RE-Read Lic
                        ReadLicFromFile();

                        bRit = true;
                    }

                }
            }

        });

        return bRit;
    }
     

    /// <summary>
    /// Asks Lic_RequestActivation to activate the licence for this machine and user, then stores
    /// the returned licence id, active state and expiry.
    /// </summary>
    public static async Task RequestActivation()
    {
        await Task.Factory.StartNew(() =>
        {
            //HW :: Serial Valid
            if (pSerial.Equals(pSerialFile))
            {
                // Runs only when the current serial matches the file; the else branch exits the
                // application.
                Dictionary<string, string> oParam = new Dictionary<string, string>();

                string sParam = "{\r\n" +
                    "'AppName':'" + sAppName + "',\r\n" +
                    "'webuserid':'" + UtilLic.pWebUserId + "',\r\n" +
                    "'serial':'" + UtilLic.pSerial + "',\r\n" +                    
                    "'cpu':'" + UtilLic.pCpu + "',\r\n" +
                    "'bios':'" + UtilLic.pBios + "',\r\n" +
                    "'MBbase':'" + UtilLic.pBase + "',\r\n" +
                    "'clientdt':'" + DateTime.Now.ToString() + "',\r\n" +
                    "'version':'" + System.Windows.Forms.Application.ProductVersion + "'\r\n" +
                    "}";
                sParam = sParam.Replace("'", "\"");

                sParam = UtilString.Encrypt(sParam, UtilLic.sWebKeyEnDec);
                oParam.Add("sParam", sParam);


                //Chiamata Protetta Http POST
                string sResponse = UtilNet.CallWSDL(ForBrowser.GlobalVar.Glb_WebSiteService, "Lic_RequestActivation", oParam, false);

                if (!string.IsNullOrEmpty(sResponse))
                {
                    if (!sResponse.Equals("-KO-"))
                    {
                        sResponse = UtilString.Decrypt(sResponse, UtilLic.sWebKeyEnDec);

                        //DECODE RESPONSE
                        var oResponse = JsonConvert.DeserializeObject<dynamic>(sResponse);


                        // No server time is written here, so ReadLicStatus keeps comparing expiry
                        // against the server time stored earlier.
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicid", oResponse[0].ID.ToString());
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicactive", oResponse[0].Active.ToString());
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicexpire", oResponse[0].Expire.ToString());

                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "webliclastcall", DateTime.Now.ToString());

                        //WriteLic
                        WriteLic();

                        //RE-Read Lic
                        ReadLicFromFile();


                    }
                }

            }
            else
            {
                // Logs a random number from 1000 to 9998, then asks the application to exit
                // through Application.Exit instead of killing the process.
                OLog.Log(LogTarget.File, "DOT.NET Runtime Error[" + (new Random()).Next(1000, 9999).ToString() + "]", false);

                System.Windows.Forms.Application.Exit();
            }

        });
    }

    /// <summary>
    /// Builds a readable status line from the fields already loaded, without any network call, and
    /// stores it in sStatus as well as returning it.
    /// </summary>
    public static async Task<string> ReadLicStatus()
    {
        string sRit = string.Empty;
        await Task.Factory.StartNew(() =>
        {

            //HW :: Serial Valid
            if (pSerial.Equals(pSerialFile))
            {

                //Check if Credential is Ok
                if (!string.IsNullOrEmpty(UtilLic.pWebUserId)) {
                    sRit = "Credential Ok";
                }


                // The status text always starts from "License", and the branches below extend it
                // or replace it.
                sRit = "License";

                // Active case: for example, ID 7, type Std and a parsable expiry give "License is
                // Active, with ID: [7] Type: Std, Expire on:" followed by the short date; an
                // unparsable expiry leaves just "License".
                if (UtilLic.Active) {
                    DateTime dtExpire;
                    if (DateTime.TryParse(UtilLic.pWebLicExpire, out dtExpire))
                    {
                        sRit += " is Active, with ID: [" + UtilLic.pWebLicIDTLicenseUser + "] Type: " + UtilLic.pWebLicLicenseTypeDescr + ", Expire on: " + dtExpire.ToString("d");
                    }

                }
                else
                {
                    DateTime dtExpire;
                    DateTime dtServerTime;
                    if (DateTime.TryParse(UtilLic.pWebLicExpire, out dtExpire))
                    {
                        if (DateTime.TryParse(UtilLic.pWebLicServerTime, out dtServerTime))
                        {

                            TimeSpan ts = dtExpire - dtServerTime;
                            // A server time before expiry means not active yet still valid, while
                            // equal or later means expired; if the server time cannot be parsed,
                            // the text stays "License".
                            if (dtServerTime < dtExpire)
                            {
                                sRit = "License is not Active, Expire on: " + dtExpire.ToString("d");
                            }
                            else
                            {
                                sRit = "License is Expired on: " + dtExpire.ToString("d");
                            }
                        }
                    }
                    else
                    {
                        sRit = "License is not Active";
                    }
                }
            }
            else
            {
                // The serial check in ReadLicStatus only changes the text and does not stop the
                // application.
                sRit = "WARNING: Bad serial";
            }

        });

        //Attach Status Info
        sRit += " " + UtilLic.pWebLicStatusInfo;

        // The status info from the server is appended in every case, even after the bad-serial
        // text.
        UtilLic.sStatus = sRit;

        return sRit;
    }

    /// <summary>
    /// Activates by licence key through Lic_RequestActivationByKey, storing the key itself along
    /// with the returned licence id, active state, expiry, user id and licence user id.
    /// </summary>
    public static async Task RequestActivationByKey(string sKey)
    {
        await Task.Factory.StartNew(() =>
        {
            //HW :: Serial Valid
            if (pSerial.Equals(pSerialFile))
            {
                Dictionary<string, string> oParam = new Dictionary<string, string>();

                string sParam = "{\r\n" +
                    "'AppName':'" + sAppName + "',\r\n" +
                    "'webuserid':'" + UtilLic.pWebUserId + "',\r\n" +
                    "'serial':'" + UtilLic.pSerial + "',\r\n" +
                    "'cpu':'" + UtilLic.pCpu + "',\r\n" +
                    "'bios':'" + UtilLic.pBios + "',\r\n" +
                    "'MBbase':'" + UtilLic.pBase + "',\r\n" +
                    "'clientdt':'" + DateTime.Now.ToString() + "',\r\n" +
                    "'version':'" + System.Windows.Forms.Application.ProductVersion + "',\r\n" +
                    "'key':'" + sKey + "'\r\n" +
                    "}";
                sParam = sParam.Replace("'", "\"");

                sParam = UtilString.Encrypt(sParam, UtilLic.sWebKeyEnDec);
                oParam.Add("sParam", sParam);

                //Chiamata Protetta Http POST
                string sResponse = UtilNet.CallWSDL(ForBrowser.GlobalVar.Glb_WebSiteService, "Lic_RequestActivationByKey", oParam, false);

                if (!string.IsNullOrEmpty(sResponse))
                {
                    if (!sResponse.Equals("-KO-"))
                    {
                        sResponse = UtilString.Decrypt(sResponse, UtilLic.sWebKeyEnDec);

                        //DECODE RESPONSE
                        var oResponse = JsonConvert.DeserializeObject<dynamic>(sResponse);


                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicid", oResponse[0].ID.ToString());
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicactive", oResponse[0].Active.ToString());
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicexpire", oResponse[0].Expire.ToString());
                        // The key is saved as entered, not as returned by the server.
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblickey", sKey);
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "webuserid", oResponse[0].IDUsr.ToString());
                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "weblicIDTLicenseUser", oResponse[0].IDTLicenseUser.ToString());

                        UtilString.ContentPropWrite(ref UtilLic.sFileContentDec, "webliclastcall", DateTime.Now.ToString());

                        //WriteLic
                        WriteLic();

                        //RE-Read Lic
                        ReadLicFromFile();


                    }
                }

            }
            else
            {
                OLog.Log(LogTarget.File, "DOT.NET Runtime Error[" + (new Random()).Next(1000, 9999).ToString() + "]", false);

                System.Windows.Forms.Application.Exit();
            }

        });
    }

    /// <summary>
    /// Appends to the serial history only when the file is new or its last line differs from the
    /// current serial.
    /// </summary>
    public static void WriteSerial()
    {
        
        if (!string.IsNullOrEmpty(UtilLic.pSerial))
        {
            if (File.Exists(UtilLic.sFileSerial))
            {
                //Read Last
                string sTmp = File.ReadLines(UtilLic.sFileSerial).LastOrDefault();
                // An empty last line, or an empty file, results in no append at all.
                if (!string.IsNullOrEmpty(sTmp))
                {
                    if (!sTmp.Equals(UtilLic.pSerial))
                    {
                        // Each entry is a timestamp line followed by the serial line, so the last
                        // line is the serial compared on the next run.
                        string sNewSerialInLine = DateTime.Now.ToString() + "\r\n" + UtilLic.pSerial;
                        File.AppendAllText(UtilLic.sFileSerial, sNewSerialInLine);
                        OLog.Log(LogTarget.File, "WARNING: serial is changed", false);
                    }
                }
            }
            else
            {
                // The first entry for a new history file, written in the same
                // timestamp-then-serial shape.
                string sNewSerialInLine = DateTime.Now.ToString() + "\r\n" + UtilLic.pSerial;
                File.AppendAllText(UtilLic.sFileSerial, sNewSerialInLine);
            }
        }
    }

}
