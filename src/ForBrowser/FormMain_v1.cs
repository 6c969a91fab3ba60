/*
 * Runs the main window. On first activation it hides behind a splash, starts license
 * initialisation, installs a missing video codec or capture package from the Tools folder, checks
 * for updates, places the watermark and loads the cases. A case and investigator are then chosen,
 * either in two dialogs or from three command-line arguments. They are stored in GlobalWeb and
 * make the two browse buttons visible. Each browse button opens its browser form together with the
 * recorder, the optional packet sniffer and the FormTor window, but refuses while the other
 * browser form is open. A timer rechecks the license against the server's time and kills the
 * process once it has expired.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Globalization;
using Microsoft.Win32;
using SharpAvi.Codecs;
using AutoUpdaterDotNET;
using ForBrowser.Utils;


namespace ForBrowser
{
    public partial class FormMain_v1 : FormBase
    {
        /// <summary>
        /// String lookups through this manager use the thread's CurrentUICulture, which the
        /// constructor may change before any message is built.
        /// </summary>
        private readonly ResourceManager LocRM = new ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormMain).Assembly);
        /// <summary>
        /// Cleared by CheckUpdate so that the update check and its event subscription happen only
        /// once per form instance.
        /// </summary>
        bool bUpdateCheck = true;
        /// <summary>
        /// Activated fires every time the window regains focus, so this flag limits the startup
        /// sequence to the first activation.
        /// </summary>
        bool bFormFirstActivation = true;
        /// <summary>
        /// Cleared after the command-line case has been applied once, so later clicks on the case
        /// button always show the selection dialogs.
        /// </summary>
        bool bArgumentManage = true;

        /// <summary>
        /// The configuration must be read before InitializeComponent, because ApplyResources there
        /// picks localized texts and layout by the current UI culture.
        /// </summary>
        public FormMain_v1()
        {
            GlobalVar.ReadConfig();
            if (!string.IsNullOrEmpty(GlobalVar.Prop_Gen_Lang))
            {
                // Throws CultureNotFoundException if the configured name is not a valid culture.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(GlobalVar.Prop_Gen_Lang);
            }

            InitializeComponent();
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            UtilForm.OpenFormDialog("FormSettings");
        }

        private void FormMain_Activated(object sender, EventArgs e)
        {
            SetForm(this);

            if (bFormFirstActivation == true)
            {
                // The window stays hidden until LicControl finishes its awaited license
                // initialisation and sets Visible back to true.
                Visible = false;

                FormSplash f = new FormSplash();
                f.Show();
                f.SetMessage("Loading, please wait...");

                // LicControl is async void and is not awaited, so the steps below run while
                // license initialisation is still pending.
                LicControl();

                // The relative path resolves against the current directory. Its presence marks a
                // first run, and deleting it afterwards makes later starts skip this block.
                string firstrundir = @"DirFirstRun";
                if (Directory.Exists(firstrundir))
                {
                    FormSettings fs = new FormSettings();
                    fs.bGenerateDefault = true;
                    fs.StartPosition = FormStartPosition.CenterScreen;
                    // The settings form is opened at 1x1 pixels with bGenerateDefault set, so it
                    // can produce default settings without being visibly shown.
                    fs.Width = 1;
                    fs.Height = 1;
                    fs.Show();
                    System.IO.Directory.Delete(firstrundir);
                }

                UtilWin.DesktopVisible(true);
                UtilWin.TaskBarVisibleScreens(true);

                CheckVideoCodec();
                CheckSoftware();

                CheckUpdate();

                // This throwaway instance is only used to read the watermark's size. A 1920x1080
                // screen and a 300x100 form give position (1620, 930): the bottom-right corner,
                // lifted 50 px.
                FormWatermark fwm = new FormWatermark();
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                UtilForm.OpenForm("FormWatermark", screen.Width - fwm.Width, screen.Height - fwm.Height - 50, false);
                fwm.Dispose();

                clsCases.LoadCases();
                string[] arguments = Environment.GetCommandLineArgs();
                // Any argument triggers the case handler. It applies the arguments directly only
                // when there are at least three after the executable path, otherwise it shows the
                // dialogs.
                if (arguments.Length > 1) btnCaseStart_Click(this, null);

                bFormFirstActivation = false;
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // Only one browser form may be open at a time. The Edge form being open blocks the
            // Chrome one, and btnBrowseEdge_Click mirrors this check.
            Form fEdge = UtilForm.IsFormOpen("FormBrowserWebView2");
            if (fEdge == null)
            {
                StartNavigation();
                UtilForm.OpenForm("FormBrowserChrome");   
            }
            else
            {
                string sMsg = string.Format(LocRM.GetString("CloseOpenedBrowser.Msg"), "Edge");
                string sMsgTitle = string.Format(LocRM.GetString("CloseOpenedBrowser.Title"), "Edge");
                MessageBox.Show(sMsg, sMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnBrowseEdge_Click(object sender, EventArgs e)
        {
            Form fChrome = UtilForm.IsFormOpen("FormBrowserChrome");
            if (fChrome == null)
            {
                StartNavigation();
                UtilForm.OpenForm("FormBrowserWebView2");   
            }
            else
            {
                string sMsg = string.Format(LocRM.GetString("CloseOpenedBrowser.Msg"), "Chrome");
                string sMsgTitle = string.Format(LocRM.GetString("CloseOpenedBrowser.Title"), "Chrome");
                MessageBox.Show(sMsg, sMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Opens the helper windows that accompany a browser session, sizing each from a temporary
        /// instance that is disposed right after.
        /// </summary>
        private void StartNavigation()
        {
            FormWatermark fwm = new FormWatermark();
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            fwm = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            if (fwm != null)
            {
                // The watermark shows when the setting is empty or converts to true.
                // Convert.ToBoolean throws FormatException for text other than "True" or "False"
                // in any case.
                fwm.Visible = string.IsNullOrEmpty(GlobalVar.Prop_Wtm_Show) || System.Convert.ToBoolean(GlobalVar.Prop_Wtm_Show);
            }

            FormRecorder fr = new FormRecorder();
            // Places the recorder at the top-right edge, 50 px down: a 400 px-wide form on a 1920
            // px screen goes to x = 1520.
            UtilForm.OpenForm("FormRecorder", screen.Width - fr.Width, 50, false);
            fr.Dispose();

            // This flag is set only by CheckSoftware when the capture package is found, so without
            // it no sniffer window opens.
            if (GlobalVar.Glb_NpcapInstalled)
            {
                FormPacketSniffer fps = new FormPacketSniffer();
                // The sniffer is right-aligned and vertically centred: with a 1080 px screen and a
                // 400 px-tall form, y = 540 - 200 = 340.
                UtilForm.OpenForm("FormPacketSniffer", screen.Width - fps.Width, screen.Height / 2 - fps.Height / 2, false);
                fps.Dispose();   
            }

            FormTor frTor = new FormTor();
            // This uses the same top-right position formula as the recorder window.
            UtilForm.OpenForm("FormTor", screen.Width - frTor.Width, 50, false);
            frTor.Dispose();
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the message loop of this thread, closing the application when this form closes.
            Application.ExitThread();
        }

        /// <summary>
        /// Looks for the named codec among those SharpAvi reports for the MPEG-4 VCM encoder. If it
        /// is missing, the bundled installer is run, and then an existing zerolatency registry
        /// value is switched on.
        /// </summary>
        private void CheckVideoCodec()
        {
            CodecInfo[] codecInfo = Mpeg4VcmVideoEncoder.GetAvailableCodecs();
            bool bFind = false;

            if (codecInfo.Length > 0)
            {
                for (int id = 0; id < codecInfo.Length; id++)
                {
                    if (codecInfo[id].Name.Equals("x264vfw - H.264/MPEG-4 AVC codec"))
                    {
                        bFind = true;
                        break;
                    }
                }   
            }
            else
            {
                OLog.Log(LogTarget.File, "video codec=0", false);
            }

            if (!bFind)
            {
                string sDirToolPak = Directory.GetCurrentDirectory() + "\\Tools\\";
                // "cd /d" also changes the drive, so the installer name resolves inside the Tools
                // folder next to the current directory.
                string sCmd = "cd /d \"{0}\"" + "\r\n";
                sCmd += "x264vfw_full_44_2851bm_44825.exe";
                sCmd = string.Format(sCmd, sDirToolPak);
                UtilWin.ExecuteCommandBat(sCmd);
            }

            string sKeyZeroLatency = @"HKEY_CURRENT_USER\SOFTWARE\GNU\x264";
            string sZeroLatencyName = "zerolatency";
            // Registry.GetValue returns null when the key is missing, so the value is only changed
            // where it already exists. A "0" becomes "1", and any other value is left alone.
            if (Registry.GetValue(sKeyZeroLatency, sZeroLatencyName, null) != null)
            {
                string sVal = Registry.GetValue(sKeyZeroLatency, sZeroLatencyName, "0").ToString();
                if (sVal.Equals("0")) Registry.SetValue(sKeyZeroLatency, sZeroLatencyName, "1");
            }

            sKeyZeroLatency = @"HKEY_CURRENT_USER\SOFTWARE\GNU\x264vfw64";
            if (Registry.GetValue(sKeyZeroLatency, sZeroLatencyName, null) != null)
            {
                string sVal = Registry.GetValue(sKeyZeroLatency, sZeroLatencyName, "0").ToString();
                if (sVal.Equals("0")) Registry.SetValue(sKeyZeroLatency, sZeroLatencyName, "1");
            }
        }

        /// <summary>
        /// When the package is missing, this warns, runs its installer and offers a restart.
        /// Declining the restart leaves Glb_NpcapInstalled false for this session.
        /// </summary>
        private void CheckSoftware()
        {
            bool ret = UtilWin.checkInstalled_v0("Npcap");
            if (ret == false)
            {
                string sMsg = LocRM.GetString("Npcap.notInstalled.Msg");
                string sTitle = LocRM.GetString("Npcap.notInstalled.Title");
                MessageBox.Show(sMsg, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                string sDirToolPak = Directory.GetCurrentDirectory() + "\\Tools\\";
                string sCmd = "cd /d \"{0}\"" + "\r\n";
                sCmd += "npcap-1.72.exe";
                sCmd = string.Format(sCmd, sDirToolPak);
                UtilWin.ExecuteCommandBat(sCmd);
                sMsg = LocRM.GetString("Application.Restart.Msg");
                sTitle = LocRM.GetString("Application.Restart.Title");
                DialogResult dResp = MessageBox.Show(sMsg, sTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dResp == DialogResult.Yes) Application.Restart();
            }
            else GlobalVar.Glb_NpcapInstalled = true;
        }

        /// <summary>
        /// Awaits license initialisation, runs the license check once immediately by calling the
        /// tick handler, then closes the splash and reveals the form and its license and case
        /// buttons.
        /// </summary>
        private async void LicControl()
        {
            await UtilLic.Init();

            // The direct call makes the first expiry check happen at startup instead of after the
            // timer interval.
            timer1_Tick(this, null);

            Form fs = UtilForm.IsFormOpen("FormSplash");
            if (fs != null) fs.Close();

            Visible = true;
            btnLicense.Visible = true;
            btnCaseStart.Visible = true;
            timer1.Enabled = true;

            BringToFront();
        }

        private void btnLicense_Click(object sender, EventArgs e)
        {
            Form f = UtilForm.IsFormOpen("FormLicense");
            if (f == null)
            {
                UtilForm.OpenForm("FormLicense");
            }
        }

        /// <summary>
        /// The timer is stopped while the awaited update runs, so ticks cannot overlap. It is
        /// re-armed at the end with a 20-minute interval (1,200,000 ms).
        /// </summary>
        private async void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            // With no serial file there is nothing to check, and the timer is simply re-armed.
            if (!string.IsNullOrEmpty(UtilLic.pSerialFile))
            {
                await UtilLic.UpdateLicInfo();

                if (DateTime.TryParse(UtilLic.pWebLicServerTime, out DateTime dtServer))
                {
                    if (DateTime.TryParse(UtilLic.pWebLicExpire, out DateTime dtExpire))
                    {
                        // Server time is compared instead of the local clock. If either date fails
                        // to parse, the check is skipped for this round.
                        if (dtServer > dtExpire)
                        {
                            OLog.Log(LogTarget.File, "WARNING: Lic_UpdInfo: Fail, License is expired on: " + dtExpire.ToString("d"), false);

                            if (MessageBox.Show("Warning: License is expired on: " + dtExpire.ToString("d"), "License expired", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                            {
                                Process.GetCurrentProcess().Kill(); //uccide se stesso
                            }
                        }
                    }

                }
            }
            timer1.Interval = 1200000; //20 min control
            timer1.Enabled = true;
        }

        /// <summary>
        /// The download path comes from a per-user shell-folders registry value, with an empty
        /// string if that value is absent. The handler is subscribed before Start so that the
        /// result reaches AutoUpdaterOnCheckForUpdateEvent.
        /// </summary>
        private void CheckUpdate()
        {
            if (bUpdateCheck)
            {
                string sDownloadPath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "{374DE290-123F-4565-9164-39C4925E467B}", string.Empty).ToString();
                AutoUpdater.DownloadPath = sDownloadPath;
                AutoUpdater.ReportErrors = true;
                AutoUpdater.ShowSkipButton = false;
                AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
                AutoUpdater.Start(GlobalVar.Glb_WebSiteAutoUpdate);
                bUpdateCheck = false;
            }
        }

        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    DialogResult dialogResult;
                    // A mandatory update offers only OK, so the user cannot decline it. An
                    // optional one asks Yes or No.
                    if (args.Mandatory.Value)
                    {
                        string sMessage = string.Format(LocRM.GetString("NewVersion.Mandatory.Msg"), args.CurrentVersion, args.InstalledVersion);
                        dialogResult = MessageBox.Show(sMessage, LocRM.GetString("NewVersion.Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        string sMessage = string.Format(LocRM.GetString("NewVersion.Msg"), args.CurrentVersion, args.InstalledVersion);
                        dialogResult = MessageBox.Show(sMessage, LocRM.GetString("NewVersion.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    }

                    if (dialogResult.Equals(DialogResult.Yes) || dialogResult.Equals(DialogResult.OK))
                    {
                        try
                        {
                            // The application exits only when DownloadUpdate reports true.
                            // Download exceptions are shown and the program keeps running.
                            if (AutoUpdater.DownloadUpdate(args))
                            {
                                Application.Exit();
                            }
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            else
            {
                // Network failures get a localized message; any other error shows its raw message
                // and type name.
                if (args.Error is WebException)
                {
                    MessageBox.Show(LocRM.GetString("NewVersion.Error.Msg"), LocRM.GetString("NewVersion.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(args.Error.Message, args.Error.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnCaseStart_Click(object sender, EventArgs e)
        {
            string[] arguments = Environment.GetCommandLineArgs();
            // Index 0 is the executable path, so the case name, description and investigator are
            // arguments 1 to 3. For example "app.exe C1 Theft Rossi" sets case C1, description
            // "Theft" and investigator "Rossi".
            if (arguments.Length < 4 || bArgumentManage == false)
            {
                var CasesDesc = GlobalWeb.lstCases.Select(cas => cas.CaseNameDescr).Distinct().ToList();
                string sTitle = LocRM.GetString("CaseSelect.Title");
                string sMessagge = LocRM.GetString("CaseSelect.Msg");
                FormDialogComboBox dlgCb = new FormDialogComboBox(sTitle, sMessagge, CasesDesc.Distinct().ToArray());
                dlgCb.ShowDialog();
                if (!string.IsNullOrEmpty(dlgCb.sRet))
                {
                    // A description maps to the first loaded case carrying it. If no loaded case
                    // matches, the case name is derived from the returned text by
                    // GetValidFilename.
                    var lstCase = GlobalWeb.lstCases.Where(x => x.CaseNameDescr == dlgCb.sRet).Select(x => x.CaseName).ToList();
                    GlobalWeb.sParamCaseDesc = dlgCb.sRet;
                    if (lstCase.Count > 0) GlobalWeb.sParamCase = lstCase[0];
                    else GlobalWeb.sParamCase = UtilString.GetValidFilename(dlgCb.sRet);

                    sTitle = LocRM.GetString("CaseSelect.Investigator.Title");
                    sMessagge = LocRM.GetString("CaseSelect.Investigator.Msg");
                    // The investigator list is gathered from every capture of every loaded case,
                    // without duplicates.
                    var casesInvestig = GlobalWeb.lstCases.SelectMany(x => x.LstCaptures.Select(z => z.Investigator)).Distinct().ToList();

                    dlgCb = new FormDialogComboBox(sTitle, sMessagge, casesInvestig.Distinct().ToArray());
                    dlgCb.ShowDialog();
                    // Cancelling here keeps the case values already stored above but leaves the
                    // label and the browse buttons unchanged.
                    if (!string.IsNullOrEmpty(dlgCb.sRet))
                    {
                        GlobalWeb.sParamInvestigator = dlgCb.sRet;

                        lblDescription.Text = string.Format(LocRM.GetString("CaseSelect.Label"), GlobalWeb.sParamCaseDesc, GlobalWeb.sParamInvestigator);
                        btnBrowse.Visible = true;
                        btnBrowseEdge.Visible = true;
                    }   
                }
            }
            else
            {
                GlobalWeb.sParamCase = arguments[1];
                GlobalWeb.sParamCaseDesc = arguments[2];
                GlobalWeb.sParamInvestigator = arguments[3];

                lblDescription.Text = string.Format(LocRM.GetString("CaseSelect.Label"), GlobalWeb.sParamCaseDesc, GlobalWeb.sParamInvestigator);
                btnBrowse.Visible = true;
                btnBrowseEdge.Visible = true;

                bArgumentManage = false;
            }
        }

        private void btnCaseOpen_Click(object sender, EventArgs e)
        {
            // Opens the selected case's folder under the user's Documents\ForBrowser directory, or
            // the base folder when no case is set or its folder does not exist.
            string homePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ForBrowser";
            if (!string.IsNullOrEmpty(GlobalWeb.sParamCase)) homePath = homePath + @"\" + GlobalWeb.sParamCase;
            if (System.IO.Directory.Exists(homePath)) Process.Start(homePath);
            else Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ForBrowser");
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while the splash is still open, that is, until LicControl has
            // finished license initialisation.
            Form fs = UtilForm.IsFormOpen("FormSplash");
            if (fs != null)
            {
                fs.BringToFront();
                e.Cancel = true;
            }
        }
    }
}
