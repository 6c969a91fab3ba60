/*
 * Runs the main window of a browser-capture tool: it loads configuration and UI culture, checks
 * the licence, lets the user pick a case and investigator, then opens one of two browser forms or
 * the mail, FTP and report forms. Control starts in FormMain_Activated, which hides the form
 * behind a splash and calls LicControl; LicControl runs timer1_Tick once, shows the form and
 * starts the update check. The timer keeps refreshing the licence and switches button Enabled
 * states, while btnCaseStart_Click switches their Visible states, so a feature appears only after
 * a case is chosen and works only while the licence allows it. Case data sits in GlobalWeb, and a
 * self-restart passes it back in as command-line arguments that btnCaseStart_Click reads.
 */
using ForBrowser.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Net;
using Microsoft.Win32;
using SharpAvi.Codecs;

namespace ForBrowser
{
    public partial class FormMain : FormBase
    {
        /// <summary>
        /// Looks up localized message strings; the lookup culture is the thread's CurrentUICulture,
        /// which the constructor sets from configuration.
        /// </summary>
        private readonly ResourceManager LocRM = new ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormMain).Assembly);
        /// <summary>
        /// Designer code starts it at 60000 ms, but it is only enabled in LicControl, and every
        /// tick sets 1200000 ms, which is 20 minutes.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel1;
        private Button btnBrowse;
        private Button btnBrowseEdge;
        private Button btnSettings;
        private Button btnLicense;
        private Panel panel5;
        private Button btnCaseOpen;
        private Button btnCaseStart;
        private Panel panel6;
        private Label lblDescription;
        private Panel panel7;
        private Label lblStatus;
        private PictureBox pictureBox1;
        private TableLayoutPanel tlpHeader;
        private TableLayoutPanel tableLayoutPanel3;
        private Button btnMail;
        private Button btnFtp;
        private ImageList imageList1;
        private Button btnGenerateReport;
        /// <summary>
        /// Makes CheckUpdate start the updater only once.
        /// </summary>
        private bool bUpdateCheck = true;
        /// <summary>
        /// Activated fires each time the window gains focus; this flag keeps the startup sequence
        /// to the first activation.
        /// </summary>
        private bool bFormFirstActivation = true;
        /// <summary>
        /// Lets the command-line case arguments be used on the first btnCaseStart_Click only; later
        /// clicks show the selection dialogs.
        /// </summary>
        private bool bArgumentManage = true;
        /// <summary>
        /// Makes the codec and software checks run only on the first tick that finds an active
        /// licence.
        /// </summary>
        private bool bOnlyOneCheck = true;


        public FormMain()
        {
            // Configuration must be read first, because Prop_Gen_Lang comes from it.
            GlobalVar.ReadConfig();
            if (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_Lang))
            {
                // An unknown culture name makes CultureInfo throw CultureNotFoundException here,
                // before the window exists.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(GlobalVar.Prop_Gen_Lang);
            }
            // Runs after the culture is set, so ApplyResources in the designer code loads the
            // localized texts and layout.
            InitializeComponent();
        }



        private void btnSettings_Click(object sender, EventArgs e)
        {
            UtilForm.OpenFormDialog("FormSettings");
        }

        private void FormMain_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, not only the first.
            SetForm(this);

            if (bFormFirstActivation)
            {
                OLog.Log(LogTarget.File, "INFO: ForBrowser start", false);

                // The form stays hidden behind the splash until LicControl makes it visible again.
                this.Visible = false;
                FormSplash f = new FormSplash();
                f.Show();
                f.SetMessage("Loading, please wait...");

                // LicControl is async void, so it returns at its first await and the steps below
                // run while the splash is still showing.
                LicControl();



                // Relative path, so it resolves against the current directory; its presence marks
                // a first run.
                string sDirFirstRun = "DirFirstRun";

                if (Directory.Exists(sDirFirstRun))
                {
                    // Shown at 1 by 1 pixel with bGenerateDefault set, so the settings form runs
                    // without being usable on screen.
                    FormSettings fs = new FormSettings();
                    fs.bGenerateDefault = true;
                    fs.StartPosition = FormStartPosition.CenterScreen;
                    fs.Width = 1;
                    fs.Height = 1;
                    fs.Show();

                    // Deleted without the recursive flag, so the folder must be empty or
                    // Directory.Delete throws IOException; once it is gone the step does not
                    // repeat.
                    Directory.Delete(sDirFirstRun);
                }

                UtilWin.DesktopVisible(true);
                UtilWin.TaskBarVisibleScreens(true);

                // This instance only supplies the size and is disposed after; the form opened by
                // name is placed 20 px from the right and 50 px from the bottom of the primary
                // screen, e.g. 1920x1080 with a 300x100 form gives x 1600, y 930.
                FormWatermark frm = new FormWatermark();
                Rectangle rs = Screen.PrimaryScreen.Bounds;
                UtilForm.OpenForm("FormWatermark", rs.Width - frm.Width - 20, rs.Height - frm.Height - 50, false);
                frm.Dispose();

                clsCases.LoadCases();

                string[] args = Environment.GetCommandLineArgs();
                // Any argument leads to btnCaseStart_Click, but it only takes the argument path
                // when there are three or more arguments after the program path; with one or two
                // it shows the dialogs.
                if (args.Length > 1)
                {
                    btnCaseStart_Click(this, null);
                }

                bFormFirstActivation = false;
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (UtilForm.IsFormOpen("FormBrowserWebView2") == null)
            {
                FormSplash f = new FormSplash();
                f.Show();
                f.SetMessage("Init...");
                Application.DoEvents();

                // Setting an empty value removes the variable, here at machine scope, which needs
                // administrative rights or throws SecurityException.
                Environment.SetEnvironmentVariable("SSLKEYLOGFILE", String.Empty, EnvironmentVariableTarget.Machine);
                Boolean bCheckKey = true;
                // A key file left from an earlier session is deleted before a new browser starts.
                if (File.Exists(GlobalWeb.sCurrentFileSSLKeys))
                {
                    int iCnt = 0;
                    int iCntmax = 5;
                    // Waits while the file is locked: iCnt runs 0 to 5 with a one-second sleep
                    // each time, so after six failed checks iCnt is 6 and the process restarts.
                    while ((UtilWin.IsFileLocked(new FileInfo(GlobalWeb.sCurrentFileSSLKeys))) && (iCnt <= iCntmax))
                    {
                        Thread.Sleep(1000);
                        iCnt++;
                    }
                    if (iCnt > iCntmax)
                    {
                        bCheckKey = false;
                        string sParams = String.Empty;
                        // The case, description and investigator are passed only when both case
                        // and investigator are set; with them, the new process takes the argument
                        // path of btnCaseStart_Click and skips the dialogs.
                        if (!String.IsNullOrEmpty(GlobalWeb.sParamCase) && !String.IsNullOrEmpty(GlobalWeb.sParamInvestigator))
                            sParams = FormBrowserBase.QuoteArg(GlobalWeb.sParamCase) + " " + FormBrowserBase.QuoteArg(GlobalWeb.sParamCaseDesc) + " " + FormBrowserBase.QuoteArg(GlobalWeb.sParamInvestigator);
                        Process.Start("ForBrowser.exe", sParams);
                        // Kill ends the process at once, so FormClosing and FormClosed do not run.
                        Process.GetCurrentProcess().Kill();
                    }
                    else
                        File.Delete(GlobalWeb.sCurrentFileSSLKeys);
                }
                if (bCheckKey)
                {
                    // Opens the capture side forms before the browser form.
                    StartNavigation();
                    UtilForm.OpenForm("FormBrowserChrome");
                    f.Close();
                }
            }
            else
            {
                // Reached when the other browser form is already open; only one of the two may run
                // at a time.
                string sMsg = String.Format(LocRM.GetString("CloseOpenedBrowser.Msg"), "Edge");
                string sTitle = String.Format(LocRM.GetString("CloseOpenedBrowser.Title"), "Edge");
                MessageBox.Show(sMsg, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        private void btnBrowseEdge_Click(object sender, EventArgs e)
        {
            if (UtilForm.IsFormOpen("FormBrowserChrome") == null)
            {
                FormSplash f = new FormSplash();
                f.Show();
                f.SetMessage("Init...");
                Application.DoEvents();

                // Unlike btnBrowse_Click, this clears the variable at process scope only, unless
                // the locked-file restart below runs.
                Environment.SetEnvironmentVariable("SSLKEYLOGFILE", String.Empty);

                if (File.Exists(GlobalWeb.sCurrentFileSSLKeys))
                {
                    int iCnt = 0;
                    int iCntmax = 5;
                    // Same wait as in btnBrowse_Click: up to six one-second checks before
                    // restarting.
                    while ((UtilWin.IsFileLocked(new FileInfo(GlobalWeb.sCurrentFileSSLKeys))) && (iCnt <= iCntmax))
                    {
                        Thread.Sleep(1000);
                        iCnt++;
                    }
                    if (iCnt > iCntmax)
                    {
                        // Both scopes are cleared before the new process starts, so it does not
                        // inherit the variable.
                        Environment.SetEnvironmentVariable("SSLKEYLOGFILE", String.Empty);
                        Environment.SetEnvironmentVariable("SSLKEYLOGFILE", String.Empty, EnvironmentVariableTarget.Machine);

                        string sParams = String.Empty;
                        if (!String.IsNullOrEmpty(GlobalWeb.sParamCase) && !String.IsNullOrEmpty(GlobalWeb.sParamInvestigator))
                            sParams = FormBrowserBase.QuoteArg(GlobalWeb.sParamCase) + " " + FormBrowserBase.QuoteArg(GlobalWeb.sParamCaseDesc) + " " + FormBrowserBase.QuoteArg(GlobalWeb.sParamInvestigator);
                        Process.Start("ForBrowser.exe", sParams);
                        Process.GetCurrentProcess().Kill();
                    }
                    else
                        File.Delete(GlobalWeb.sCurrentFileSSLKeys);
                }

                // There is no bCheckKey guard here, but the restart branch never reaches this line
                // because it kills the process.
                StartNavigation();
                UtilForm.OpenForm("FormBrowserWebView2");
                f.Close();

            }
            else
            {
                string sMsg = String.Format(LocRM.GetString("CloseOpenedBrowser.Msg"), "Chrome");
                string sTitle = String.Format(LocRM.GetString("CloseOpenedBrowser.Title"), "Chrome");
                MessageBox.Show(sMsg, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void StartNavigation()
        {
            FormWatermark frmWM = new FormWatermark();
            Rectangle rs = Screen.PrimaryScreen.Bounds;

            frmWM = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            if (frmWM != null)
            {
                // The watermark is shown when the setting is empty or parses as true;
                // Convert.ToBoolean throws FormatException for other text such as "yes".
                frmWM.Visible = (String.IsNullOrEmpty(GlobalVar.Prop_Wtm_Show) || Convert.ToBoolean(GlobalVar.Prop_Wtm_Show));
            }

            // Each temporary instance here only supplies its size and is disposed; the form opened
            // by name is right-aligned on the primary screen.
            FormRecorder frm = new FormRecorder();
            UtilForm.OpenForm("FormRecorder", rs.Width - frm.Width, 50, false);
            frm.Dispose();

            // Set by CheckSoftware when Npcap is found, so the sniffer only appears after that
            // check has run.
            if (GlobalVar.Glb_NpcapInstalled)
            {
                FormPacketSniffer frmSniffer = new FormPacketSniffer();
                // Centred vertically: a 1080 px screen and a 400 px form give y = 540 - 200 = 340.
                UtilForm.OpenForm("FormPacketSniffer", rs.Width - frmSniffer.Width, rs.Height / 2 - frmSniffer.Height / 2, false);
                frmSniffer.Dispose();
            }

            // The Tor and stream-capture forms use the same top-right position as the recorder, y
            // 50.
            FormTor frmTor = new FormTor();
            UtilForm.OpenForm("FormTor", rs.Width - frmTor.Width, 50, false);
            frmTor.Dispose();

            FormStreamCapture frmSC = new FormStreamCapture();
            UtilForm.OpenForm("FormStreamCapture", rs.Width - frmSC.Width, 50, false);
            frmSC.Dispose();
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            FormSplash f = new FormSplash();
            // The splash is shown after the main form has already closed; FormClosing only blocks
            // while an earlier splash is open.
            f.SetMessage("Closing...");
            f.Show();
            Application.DoEvents();
            // Clears the key-log variable at both scopes before the message loop ends.
            Environment.SetEnvironmentVariable("SSLKEYLOGFILE", String.Empty);
            Environment.SetEnvironmentVariable("SSLKEYLOGFILE", String.Empty, EnvironmentVariableTarget.Machine);
            // Ends this thread's message loop rather than calling Application.Exit.
            Application.ExitThread();
        }

        private void CheckVideoCodec()
        {
            // Lists the installed VCM codecs; the name check below must match the x264 codec name
            // exactly, including case.
            var codecs = Mpeg4VcmVideoEncoder.GetAvailableCodecs();
            bool bX264 = false;
            if (codecs.Length != 0)
            {
                for (int c = 0; c < codecs.Length; c++)
                {
                    if (codecs[c].Name.Equals("x264vfw - H.264/MPEG-4 AVC codec"))
                    {
                        bX264 = true;
                        break;
                    }
                }
            }
            else
            {
                // With no codecs at all only a log line is written; the installer still runs
                // because bX264 stays false.
                OLog.Log(LogTarget.File, "video codec=0", false);
            }
            if (!bX264)
            {
                #region x264
                // The installer path is built from the current directory, so it depends on the
                // process starting in the program folder.
                string strSetupDir = Directory.GetCurrentDirectory() + "\\Tools\\";
                string strCommandLine = "cd /d \"{0}\"\r\n";
                strCommandLine += "x264vfw_full_44_2851bm_44825.exe";
                strCommandLine = String.Format(strCommandLine, strSetupDir);
                UtilWin.ExecuteCommandBat(strCommandLine);
                #endregion
            }

            string strKeyName = @"HKEY_CURRENT_USER\SOFTWARE\GNU\x264";
            string strValueName = "zerolatency";
            // With a null default, GetValue gives null when the key or value is missing, so an
            // absent setting is left uncreated; only an existing "0" is changed to "1".
            if (Registry.GetValue(strKeyName, strValueName, null) != null)
            {
                string strValue = Registry.GetValue(strKeyName, strValueName, "0").ToString();
                if (strValue.Equals("0"))
                    Registry.SetValue(strKeyName, strValueName, "1");
            }

            // Same update for the 64-bit codec's key.
            strKeyName = @"HKEY_CURRENT_USER\SOFTWARE\GNU\x264vfw64";
            if (Registry.GetValue(strKeyName, strValueName, null) != null)
            {
                string strValue = Registry.GetValue(strKeyName, strValueName, "0").ToString();
                if (strValue.Equals("0"))
                    Registry.SetValue(strKeyName, strValueName, "1");
            }
        }

        private void CheckSoftware()
        {
            string sCurrentNpcVersion = "1.86";
            // An empty result means Npcap was not found and leads to the install branch.
            string strRegVer = UtilWin.checkInstalled("Npcap");

            bool bRetry = false;
            if (string.IsNullOrEmpty(strRegVer))
            {
                string sMsg = LocRM.GetString("Npcap.notInstalled.Msg");
                string sTitle = LocRM.GetString("Npcap.notInstalled.Title");
                MessageBox.Show(sMsg, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                bRetry = true;
            }
            else
            {
                GlobalVar.Glb_NpcapInstalled = true;
                // Versions are compared by removing dots, e.g. installed "1.79" becomes 179
                // against 186 and triggers the update prompt; any character other than digits and
                // dots makes Convert.ToInt32 throw FormatException.
                int iCurrVer = Convert.ToInt32(strRegVer.Replace(".", ""));
                int iVerToInstall = Convert.ToInt32(sCurrentNpcVersion.Replace(".", ""));
                if (iVerToInstall > iCurrVer)
                {
                    string sMsg = String.Format(LocRM.GetString("Npcap.update.Msg"), sCurrentNpcVersion, strRegVer);
                    string sTitle = LocRM.GetString("Npcap.update.Title");
                    if (MessageBox.Show(sMsg, sTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        bRetry = true;
                    }
                }
            }
            // Set when Npcap is missing or the user accepts the update.
            if (bRetry)
            {
                #region npcap
                string sSetupDir = Directory.GetCurrentDirectory() + "\\Tools\\";
                string sCmd = "cd /d \"{0}\"\r\n";
                sCmd += "npcap-1.86.exe";
                sCmd = String.Format(sCmd, sSetupDir);
                UtilWin.ExecuteCommandBat(sCmd);
                #endregion

                // After installing, a restart is offered; Restart launches a new instance and Kill
                // ends this one without the closing handlers.
                if (MessageBox.Show(LocRM.GetString("Application.Restart.Msg"), LocRM.GetString("Application.Restart.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Application.Restart();
                    Process.GetCurrentProcess().Kill();
                }
            }

            // The splash is shown even when both runtimes are already installed.
            FormSplash fs = new FormSplash();
            fs.SetMessage("Installing Visual C++ Redistributable v14...");
            fs.Show();
            Application.DoEvents();

            // The x86 runtime is checked on every system, the x64 one only on a 64-bit Windows.
            if (!UtilWin.VcRedistIsInstalled("x86"))
            {
                string sFile = "Tools\\vc14\\VC_redist.x86.exe";
                UtilWin.VcRedistInstall(sFile);
            }
            if (Environment.Is64BitOperatingSystem && !UtilWin.VcRedistIsInstalled("x64"))
            {
                string sFile = "Tools\\vc14\\VC_redist.x64.exe";
                UtilWin.VcRedistInstall(sFile);
            }

            fs.Dispose();
        }

        private async void LicControl()
        {
            // The licence must be initialised before the first tick reads its status.
            await UtilLic.Init();
            // timer1_Tick is async void, so this call returns at its first await and the form can
            // appear before the status label and button states are set.
            timer1_Tick(this, null);
            Form fs = UtilForm.IsFormOpen("FormSplash");
            if (fs != null) fs.Close();
            // Shows the form hidden in FormMain_Activated and reveals the licence and case
            // buttons.
            this.Visible = true;
            btnLicense.Visible = true;
            btnCaseStart.Visible = true;
            timer1.Enabled = true;

            this.BringToFront();

            // Runs after the form is visible, so update dialogs appear over it.
            await CheckUpdate();
        }

        private void btnLicense_Click(object sender, EventArgs e)
        {
            // Opens the licence form only when it is not already open.
            if (UtilForm.IsFormOpen("FormLicense") == null)
                UtilForm.OpenForm("FormLicense");
        }

        public async void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped while the awaits run so another tick cannot start; it is re-enabled at the
            // end with a 20-minute interval.
            timer1.Enabled = false;
            // Without a serial file the licence is not read and the buttons keep their state.
            if (!string.IsNullOrEmpty(UtilLic.pSerialFile))
            {
                await UtilLic.UpdateLicInfo();
                string sStatus = await UtilLic.ReadLicStatus();
                lblStatus.Text = sStatus.Replace("\r\n", " ");

                if (UtilLic.Active)
                {
                    // Each licence flag counts only when it is "true" in any letter case; buttons
                    // with a missing or other flag keep their previous Enabled state.
                    if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagWeb) && UtilLic.pWebLicFlagWeb.ToLower() == "true")
                    {
                        btnBrowse.Enabled = true;
                        btnBrowseEdge.Enabled = true;
                        btnGenerateReport.Visible = true;
                        btnGenerateReport.Enabled = true;
                    }
                    if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagEmail) && UtilLic.pWebLicFlagEmail.ToLower() == "true") btnMail.Enabled = true;
                    if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagFtp) && UtilLic.pWebLicFlagFtp.ToLower() == "true") btnFtp.Enabled = true;

                    // CheckVideoCodec and CheckSoftware may run installers, so they run once, on
                    // the first tick with an active licence.
                    if (bOnlyOneCheck)
                    {
                        bOnlyOneCheck = false;
                        CheckVideoCodec();
                        CheckSoftware();
                    }
                }
                else
                {
                    // An inactive licence disables all feature buttons and closes whichever
                    // browser form is open.
                    btnBrowse.Enabled = false;
                    btnBrowseEdge.Enabled = false;
                    btnGenerateReport.Enabled = false;
                    btnMail.Enabled = false;
                    btnFtp.Enabled = false;

                    FormBrowserChrome frmC = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
                    if (frmC != null)
                    {
                        frmC.Close();
                    }
                    FormBrowserWebView2 frmE = (FormBrowserWebView2)UtilForm.IsFormOpen("FormBrowserWebView2");
                    if (frmE != null)
                    {
                        frmE.Close();
                    }
                }
                if (UtilLic.CloseApplication)
                {
                    // The process is killed once the warning box is closed with OK.
                    if (MessageBox.Show(UtilLic.CloseApplicationMessage, UtilLic.CloseApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning).Equals(DialogResult.OK))
                    {
                        Process.GetCurrentProcess().Kill();
                    }
                }
            }
            timer1.Interval = 1200000;
            timer1.Enabled = true;
        }

        private async Task CheckUpdate()
        {
            // The updater is configured and started on a pool thread; its result comes back
            // through AutoUpdaterOnCheckForUpdateEvent.
            await Task.Factory.StartNew(() =>
            {
                if (bUpdateCheck)
                {
                    // The download folder is read from the current user's shell-folder registry
                    // key.
                    string savePath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "{374DE290-123F-4565-9164-39C4925E467B}", string.Empty).ToString();
                    AutoUpdaterDotNET.AutoUpdater.DownloadPath = savePath;
                    AutoUpdaterDotNET.AutoUpdater.ReportErrors = true;
                    AutoUpdaterDotNET.AutoUpdater.ShowSkipButton = false;
                    // The handler is attached before Start so the check result reaches it instead
                    // of the updater's own dialogs.
                    AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
                    AutoUpdaterDotNET.AutoUpdater.Start(GlobalVar.Glb_WebSiteAutoUpdate);
                    bUpdateCheck = false;
                }
            });
        }

        private void AutoUpdaterOnCheckForUpdateEvent(AutoUpdaterDotNET.UpdateInfoEventArgs args)
        {
            // The updater raises the event on the pool thread that CheckUpdate started it on; the
            // boxes below are shown on the UI thread, beside the licence box.
            if (this.InvokeRequired)
            {
                // Re-enters this method on the UI thread through Invoke and returns, so the code
                // below always runs on the UI thread.
                this.Invoke(new Action(() => AutoUpdaterOnCheckForUpdateEvent(args)));
                return;
            }
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    DialogResult dialogResult;
                    // A mandatory update gives an OK-only box, so the only answer leads to the
                    // download.
                    if (args.Mandatory.Value)
                    {
                        string sMsg = String.Format(LocRM.GetString("NewVersion.Mandatory.Msg"), args.CurrentVersion, args.InstalledVersion);
                        dialogResult = MessageBox.Show(sMsg, LocRM.GetString("NewVersion.Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        string sMsg = String.Format(LocRM.GetString("NewVersion.Msg"), args.CurrentVersion, args.InstalledVersion);
                        dialogResult =
                            MessageBox.Show(sMsg, LocRM.GetString("NewVersion.Title"),
                                MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    }
                    if (dialogResult.Equals(DialogResult.Yes) || dialogResult.Equals(DialogResult.OK))
                    {
                        try
                        {
                            // When DownloadUpdate returns true the process is killed at once,
                            // without the closing handlers.
                            if (AutoUpdaterDotNET.AutoUpdater.DownloadUpdate(args))
                            {
                                Process.GetCurrentProcess().Kill();
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                }
            }
            else
            {
                // Network failures get a localized message; other errors show their own message
                // and type name.
                if (args.Error is WebException)
                {
                    MessageBox.Show(LocRM.GetString("NewVersion.Error.Msg"), LocRM.GetString("NewVersion.Error.Title"), MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(args.Error.Message, args.Error.GetType().ToString(), MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        private async void btnCaseStart_Click(object sender, EventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so four entries mean case, description and investigator
            // were passed, as the self-restart in the browse handlers does.
            if ((args.Length < 4) || (!bArgumentManage))
            {
                // Descriptions are de-duplicated for the combo box; when two cases share one, the
                // first matching case in list order is used below.
                List<string> uniqueCaseDescr =
                    GlobalWeb.lstCases.Select(cas => cas.CaseNameDescr).Distinct().ToList();

                string sTitle = LocRM.GetString("CaseSelect.Title");
                string sMsg = LocRM.GetString("CaseSelect.Msg");
                FormDialogComboBox dlgCb = new FormDialogComboBox(sTitle, sMsg, uniqueCaseDescr.ToArray());
                dlgCb.ShowDialog();
                if ((!string.IsNullOrEmpty(dlgCb.sRet)))
                {
                    List<string> lstCase = GlobalWeb.lstCases.Where(x => x.CaseNameDescr == dlgCb.sRet).Select(x => x.CaseName).ToList();
                    GlobalWeb.sParamCaseDesc = dlgCb.sRet;
                    if (lstCase.Count > 0)
                        GlobalWeb.sParamCase = lstCase[0];
                    else
                        GlobalWeb.sParamCase = UtilString.GetValidFilename(dlgCb.sRet);

                    sTitle = LocRM.GetString("CaseSelect.Investigator.Title");
                    sMsg = LocRM.GetString("CaseSelect.Investigator.Msg");
                    // Investigators from all captures of all cases are offered, not only those of
                    // the chosen case.
                    List<string> investigators = GlobalWeb.lstCases.SelectMany(x => x.LstCaptures.Select(z => z.Investigator)).Distinct().ToList();
                    dlgCb = new FormDialogComboBox(sTitle, sMsg, investigators.ToArray());
                    dlgCb.ShowDialog();
                    if ((!string.IsNullOrEmpty(dlgCb.sRet)))
                    {
                        GlobalWeb.sParamInvestigator = dlgCb.sRet;

                        lblDescription.Text = string.Format(LocRM.GetString("CaseSelect.Label"), GlobalWeb.sParamCaseDesc, GlobalWeb.sParamInvestigator);

                        // Here the buttons are made Visible, while timer1_Tick controls whether
                        // they are Enabled.
                        if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagWeb) && UtilLic.pWebLicFlagWeb.ToLower() == "true")
                        {
                            btnBrowse.Visible = true;
                            btnBrowseEdge.Visible = true;
                            btnGenerateReport.Visible = true;
                        }
                        if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagEmail) && UtilLic.pWebLicFlagEmail.ToLower() == "true") btnMail.Visible = true;
                        if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagFtp) && UtilLic.pWebLicFlagFtp.ToLower() == "true") btnFtp.Visible = true;
                    }
                }
            }
            else
            {
                GlobalWeb.sParamCase = args[1];
                GlobalWeb.sParamCaseDesc = args[2];
                GlobalWeb.sParamInvestigator = args[3];
                lblDescription.Text = string.Format(LocRM.GetString("CaseSelect.Label"), GlobalWeb.sParamCaseDesc, GlobalWeb.sParamInvestigator);

                int iCntMax = 10;
                int iCnt = 0;
                // Waits up to 10 x 500 ms = 5 seconds for the licence status; await keeps the UI
                // responsive meanwhile.
                while (string.IsNullOrEmpty(UtilLic.sStatus) && iCnt < iCntMax)
                {
                    await Task.Delay(500);
                    iCnt++;
                }
                // If the wait timed out (iCnt reaches 10) the feature buttons stay hidden, though
                // the case values are still set.
                if (iCnt < iCntMax)
                {
                    if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagWeb) && UtilLic.pWebLicFlagWeb.ToLower() == "true")
                    {
                        btnBrowse.Visible = true;
                        btnBrowseEdge.Visible = true;
                        btnGenerateReport.Visible = true;
                    }
                    if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagEmail) && UtilLic.pWebLicFlagEmail.ToLower() == "true") btnMail.Visible = true;
                    if (!string.IsNullOrEmpty(UtilLic.pWebLicFlagFtp) && UtilLic.pWebLicFlagFtp.ToLower() == "true") btnFtp.Visible = true;
                }

                // Set even after a timeout, so later clicks go through the dialogs.
                bArgumentManage = false;
            }
            // Copies the chosen case for the report form; it also runs after a cancelled dialog,
            // copying whatever values were already set.
            GlobalWeb.sReportCase = GlobalWeb.sParamCase;
            GlobalWeb.sReportCaseDesc = GlobalWeb.sParamCaseDesc;
        }

        private void btnCaseOpen_Click(object sender, EventArgs e)
        {
            // The root folder is created if missing, so there is always a folder to open.
            string sFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ForBrowser";
            if (!Directory.Exists(sFolderPath))
            {
                Directory.CreateDirectory(sFolderPath);
            }
            if (!String.IsNullOrEmpty(GlobalWeb.sParamCase))
                sFolderPath = sFolderPath + "\\" + GlobalWeb.sParamCase;

            // The case subfolder is opened only if it exists; otherwise the root folder opens.
            if (Directory.Exists(sFolderPath))
                UtilWin.ShellOpen(sFolderPath);
            else
                UtilWin.ShellOpen(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ForBrowser");
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a splash is open and the splash is brought forward.
            Form frmSplash = UtilForm.IsFormOpen("FormSplash");
            if (frmSplash != null)
            {
                frmSplash.BringToFront();
                e.Cancel = true;
            }
        }

        private void btnMail_Click(object sender, EventArgs e)
        {
            // Opens the same capture side forms as the browsers before the mail form.
            StartNavigation();

            FormMail frm = new FormMail();
            UtilForm.OpenForm("FormMail");
            frm.Dispose();
        }

        private void btnFtp_Click(object sender, EventArgs e)
        {
            StartNavigation();

            // The temporary instance is disposed right away; the form is opened by name.
            FormFtp frm = new FormFtp();
            UtilForm.OpenForm("FormFtp");
            frm.Dispose();
        }

        private void btnGenerateReport_Click(object sender, EventArgs e)
        {
            // Opens the report form directly, without the capture side forms.
            FormGenerateReport frm = new FormGenerateReport();
            UtilForm.OpenForm("FormGenerateReport");
            frm.Dispose();
        }
    }
}
