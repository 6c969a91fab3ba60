/*
 * Drives an FTP evidence capture from connect to saved case. Connect lists the server's working
 * folder on a worker task, binds it to the grid and starts a capture if none is running. Download
 * opens a fresh client and copies each ticked row, recursively, below the save folder, appending a
 * hash line per file to GlobalWeb.sStrFileHash. Session log text gathers in sLogFtp and reaches
 * the global log only in StopCapture, which also finalises the hash file, moves recordings, stores
 * the connection in the case and resets the form. bFtpCaptureActive links these steps and blocks
 * closing while a capture runs.
 */
using FluentFTP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Net;
using System.Resources;
using System.Windows.Forms;
using System.Text.Json;
using System.Threading.Tasks;
using ForBrowser.Utils;
using System.Diagnostics;

namespace ForBrowser
{
    /// <summary>
    /// This form captures the content of an FTP server as evidence. It connects with FluentFTP
    /// (FTPS when the SFTP box is checked), lists the server's folder, downloads the selected
    /// files and folders into FtpRoot with their hashes, and drives the recording forms during
    /// the capture.
    /// </summary>
    public class FormFtp : FormBase
    {
        /// <summary>
        /// GetString reads the current UI culture at each call, so messages follow the language set
        /// in the constructor.
        /// </summary>
        private readonly ResourceManager LocRM = new ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormBrowserBase).Assembly);
        /// <summary>
        /// Set when a capture starts; timer1_Tick shows the time elapsed since this moment.
        /// </summary>
        private DateTime dtFtpCaptureStart;
        /// <summary>
        /// True from a licensed capture start until the end of StopCapture. Connect starts a
        /// capture only while this is false, and FormClosing refuses to close while it is true.
        /// </summary>
        private bool bFtpCaptureActive = false;
        /// <summary>
        /// Subfolder of GlobalWeb.sCurrentFolderSave that receives the downloaded server tree.
        /// </summary>
        private string sSaveFolder = "FtpRoot";

        /// <summary>
        /// Reset on each Connect and appended to GlobalWeb.sStrFileLog only in StopCapture, so
        /// nothing from the session reaches the global log before the capture is stopped.
        /// </summary>
        private string sLogFtp = String.Empty;

        /// <summary>
        /// Used by UtilString.Encrypt in StopCapture and by UtilString.Decrypt in FormFtp_Shown. A
        /// saved password reads back only with the same key.
        /// </summary>
        private string sFtpKey = "YOUR_FTP_ENCRYPTION_KEY";

        /// <summary>
        /// Checked by FormFtp_Shown before it prefills the fields.
        /// </summary>
        private bool bFirstLoad = true;

        /// <summary>
        /// The server folder listed at connect; the names in the grid are relative to it.
        /// </summary>
        private string sFtpDir = "/";

        /// <summary>
        /// Grid rows from the last listing, with Sel as the tick column. Replaced on each Connect
        /// and cleared in StopCapture.
        /// </summary>
        private List<MyFtpInfo> lstFtpInfo = new List<MyFtpInfo>();

        public FormFtp()
        {
            // Set before InitializeComponent so the localised designer resources load in the
            // chosen language.
            if (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_Lang))
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(GlobalVar.Prop_Gen_Lang);

            InitializeComponent();
        }

        private void FormFtp_Shown(object sender, EventArgs e)
        {
            if (bFirstLoad)
            {
                SetForm(this);
                // Applies the mask for the checkbox's initial state, before any prefill.
                ckShowPassword__CheckedChanged(null, null);

                // Only the case named by GlobalWeb.sParamCase is searched. If nothing matches, the
                // fields keep their designer values.
                List<clsCases> lstCurrCase = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.sParamCase).ToList();
                if (lstCurrCase.Count > 0)
                {
                    // The newest capture in this case that has a saved password prefills the
                    // connection fields, the password decrypted with the key used when saving.
                    List<clsCapture> lstCurrCapt = lstCurrCase[0].LstCaptures.Where(y => !String.IsNullOrEmpty(y.FtpPass)).ToList();
                    if (lstCurrCapt.Count > 0)
                    {
                        txtHost_.Text = lstCurrCapt[lstCurrCapt.Count - 1].FtpHost;
                        txtPort_.Text = lstCurrCapt[lstCurrCapt.Count - 1].FtpPort;
                        ckSFTP_.Checked = lstCurrCapt[lstCurrCapt.Count - 1].FtpSFTP;
                        txtUser_.Text = lstCurrCapt[lstCurrCapt.Count - 1].FtpUser;
                        txtPassword_.Text = UtilString.Decrypt(lstCurrCapt[lstCurrCapt.Count - 1].FtpPass, sFtpKey);
                        ckShowPassword_.Checked = lstCurrCapt[lstCurrCapt.Count - 1].FtpShowPass;
                        ckLogPassword_.Checked = lstCurrCapt[lstCurrCapt.Count - 1].FtpLogPass;
                        // Setting Checked raises CheckedChanged only when the value changes, so
                        // the mask is applied explicitly in case the value stayed the same.
                        ckShowPassword__CheckedChanged(null, null);
                    }
                }
            }
        }

        private void ckShowPassword__CheckedChanged(object sender, EventArgs e)
        {
            // A PasswordChar of '\0' shows the text as typed; '*' hides every character.
            txtPassword_.PasswordChar = (ckShowPassword_.Checked) ? '\0' : '*';
        }

        /// <summary>
        /// A client for the connection fields. With SFTP checked the connection is FTPS (explicit
        /// TLS on the control and data channels); the certificate must be valid.
        /// </summary>
        private FtpClient NewFtpClient()
        {
            // Convert.ToInt32 throws on an empty or non-numeric port. Both callers build the
            // client inside their try block, so that error is reported like a connection error.
            FtpClient client = new FtpClient(txtHost_.Text, txtUser_.Text, txtPassword_.Text, Convert.ToInt32(txtPort_.Text));
            // Connect gives up after 15000 ms, that is 15 seconds.
            client.Config.ConnectTimeout = 15000;
            client.Config.ValidateCertificateRevocation = false;
            // Explicit mode connects in plain FTP on the given port and then upgrades to TLS. None
            // keeps the whole session unencrypted.
            client.Config.EncryptionMode = (ckSFTP_.Checked) ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            return client;
        }

        private async void btnConnect_Click(object sender, EventArgs e)
        {
            // Each connect starts a fresh session log, which drops the text of a failed earlier
            // attempt.
            sLogFtp = String.Empty;

            // Kept disabled for the whole attempt so clicks cannot overlap. It is enabled again
            // only by the catch block below or by StopCapture.
            btnConnect.Enabled = false;

            try
            {
                sLogFtp += DateTime.Now.ToString() + ": Ftp capture\r\n";
                sLogFtp += DateTime.Now.ToString() + ": Try connection on: " + txtHost_.Text + ", port: " + txtPort_.Text + ", SFTP: " + ckSFTP_.Checked.ToString() + "\r\n";

                // Resolved before any FTP traffic. An unknown host throws here and goes to the
                // catch block with nothing connected.
                IPAddress[] addresses = Dns.GetHostAddresses(txtHost_.Text);
                // Only the first resolved address is logged. 'Unavailable' covers an empty result.
                string ipAddress = addresses.Length > 0 ? addresses[0].ToString() : "Unavailable";

                sLogFtp += DateTime.Now.ToString() + ": Address: " + ipAddress + "\r\n";
                sLogFtp += DateTime.Now.ToString() + ": User: " + txtUser_.Text;
                // The password is written to the log in clear text only when the log-password box
                // is ticked.
                sLogFtp += (ckLogPassword_.Checked) ? ", Pass: " + txtPassword_.Text : ", Pass: NOT LOGGED";
                sLogFtp += "\r\n";

                lblMsg.Text = LocRM.GetString("Gen.Reading");
                // Lets the label repaint before the blocking DNS lookup.
                Application.DoEvents();

                FtpListItem[] items = null;
                using (FtpClient client = NewFtpClient())
                {
                    // Connect, listing and disconnect run on a worker so the form stays
                    // responsive. items is read only after the await, when the task has finished.
                    await Task.Factory.StartNew(() =>
                    {
                        client.Connect();
                        sLogFtp += DateTime.Now.ToString() + ": Authentication -> Ok\r\n";

                        // The working folder after login becomes sFtpDir, the base to which
                        // btnDownloadSelected_Click joins each row name.
                        sFtpDir = client.GetWorkingDirectory();
                        items = client.GetListing(sFtpDir);

                        client.Disconnect();
                    });
                }

                // The fields are locked because the download client is built from these same text
                // boxes and must reach the same server with the same credentials.
                EnableControls(false);

                // The first connect also starts the capture. btnCaptureStart_Click is async void
                // and is not awaited, so listing continues while it runs.
                if (!bFtpCaptureActive)
                    btnCaptureStart_Click(sender, e);

                lstFtpInfo = new List<MyFtpInfo>();
                foreach (FtpListItem item in items)
                {
                    // Type is stored as the enum name. btnDownloadSelected_Click compares it with
                    // FtpObjectType.Directory.ToString() to tell folders apart.
                    lstFtpInfo.Add(new MyFtpInfo() { Sel = false, Type = item.Type.ToString(), Name = item.Name, LastEdit = item.Modified, Size = item.Size });
                    sLogFtp += DateTime.Now.ToString() + ": Item getted -> " + item.Type.ToString() + " " + item.FullName + "\r\n";
                }

                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                dataGridView1.DataSource = lstFtpInfo;
                // Columns are generated from MyFtpInfo's properties. Sel is made editable so rows
                // can be ticked in the grid.
                dataGridView1.Columns["Sel"].ReadOnly = false;
                lblNRow.Text = lstFtpInfo.Count.ToString();

                pnlFtp.Visible = true;

                lblMsg.Text = LocRM.GetString("Gen.Readed");
            }
            catch (Exception ex)
            {
                lblMsg.Text = "Error: " + ex.Message;
                OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
                // On failure only the button is enabled again; the fields, grid and panel keep
                // their state.
                btnConnect.Enabled = true;
            }
        }

        private void EnableControls(bool bEnable)
        {
            txtHost_.Enabled = bEnable;
            txtPort_.Enabled = bEnable;
            ckSFTP_.Enabled = bEnable;
            txtUser_.Enabled = bEnable;
            txtPassword_.Enabled = bEnable;
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstFtpInfo.Count; i++)
            {
                lstFtpInfo[i].Sel = true;
            }

            // The grid is bound to a plain List, which raises no change events, so it is repainted
            // by hand to show the new Sel values.
            dataGridView1.Invalidate();
        }

        private void btnSelectNone_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstFtpInfo.Count; i++)
            {
                lstFtpInfo[i].Sel = false;
            }

            // Repainted for the same reason as in btnSelectAll_Click.
            dataGridView1.Invalidate();
        }

        private async void btnDownloadSelected_Click(object sender, EventArgs e)
        {
            List<MyFtpInfo> lst = dataGridView1.DataSource as List<MyFtpInfo>;
            // Null means no listing has been bound yet, or StopCapture has cleared the grid.
            if (lst == null) return;

            List<MyFtpInfo> lstSel = lst.Where(x => x.Sel).ToList();

            btnDownloadSelected.Enabled = false;

            lblMsg.Text = LocRM.GetString("Gen.Downloading");
            sLogFtp += DateTime.Now.ToString() + ": Downloading file(s)...\r\n";

            // One step per ticked top-level row, not per file. With nothing ticked the maximum is
            // 1 and the bar stays at 0.
            progressBar1.Maximum = Math.Max(lstSel.Count, 1);
            progressBar1.Value = 0;

            try
            {
                // The server tree is recreated below FtpRoot, for example /pub/a.txt goes to
                // FtpRoot/pub/a.txt.
                string sDir = Path.Combine(GlobalWeb.sCurrentFolderSave, sSaveFolder);

                using (FtpClient client = NewFtpClient())
                {
                    await Task.Factory.StartNew(() =>
                    {
                        client.Connect();

                        foreach (MyFtpInfo fi in lstSel)
                        {
                            // Row names are relative to sFtpDir, and TrimEnd prevents a double
                            // slash. For example, '/' with 'a.txt' gives '/a.txt', and '/pub/'
                            // with 'x' gives '/pub/x'.
                            string sRemote = sFtpDir.TrimEnd('/') + "/" + fi.Name;
                            DownloadItem(client, sRemote, fi.Type == FtpObjectType.Directory.ToString(), sDir);

                            // Invoke runs the update on the UI thread and waits, because controls
                            // may be touched only from that thread.
                            this.Invoke(new Action(() =>
                            {
                                progressBar1.Value++;
                            }));
                        }

                        client.Disconnect();
                    });
                }

                // If any item throws, the rest are skipped, the using block disposes the client,
                // and the catch block shows the error instead of this message.
                lblMsg.Text = LocRM.GetString("Gen.Download.End");
                sLogFtp += DateTime.Now.ToString() + ": File(s) -> Downloaded\r\n";
            }
            catch (Exception ex)
            {
                lblMsg.Text = "Error: " + ex.Message;
                OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
            }

            // Reached whether the download succeeded or failed, so another download can always be
            // started.
            btnDownloadSelected.Enabled = true;
        }

        /// <summary>
        /// Downloads one file, or a folder with everything below it, to the same path under
        /// sLocalRoot, and adds a hash line for each file. Runs on a worker thread.
        /// </summary>
        private void DownloadItem(FtpClient client, string sRemote, bool bFolder, string sLocalRoot)
        {
            // Maps the remote path under the local root. For example, '/pub/a.txt' with root R
            // becomes R\pub\a.txt on Windows. The full remote path is kept, so sFtpDir's own
            // folders appear in the local tree.
            string sLocal = Path.Combine(sLocalRoot, sRemote.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

            if (bFolder)
            {
                // Folders are created even when they are empty, so the local tree matches the
                // server.
                if (!Directory.Exists(sLocal)) Directory.CreateDirectory(sLocal);
                sLogFtp += DateTime.Now.ToString() + ": Folder -> " + sRemote + "\r\n";

                // Recursion follows each child's FullName. Entries that are neither files nor
                // folders, such as links, are skipped.
                foreach (FtpListItem item in client.GetListing(sRemote))
                {
                    if (item.Type == FtpObjectType.File || item.Type == FtpObjectType.Directory)
                        DownloadItem(client, item.FullName, item.Type == FtpObjectType.Directory, sLocalRoot);
                }
            }
            else
            {
                // The worker blocks until the label shows the current file.
                this.Invoke(new Action(() =>
                {
                    lblMsg.Text = LocRM.GetString("Gen.Downloading") + " " + sRemote;
                }));

                // The parent folder is created here because a file can be ticked without its
                // folder.
                if (!Directory.Exists(Path.GetDirectoryName(sLocal))) Directory.CreateDirectory(Path.GetDirectoryName(sLocal));
                // File.Create overwrites an earlier local copy of the same path.
                using (FileStream fs = File.Create(sLocal))
                {
                    client.DownloadStream(fs, sRemote);
                }

                sLogFtp += DateTime.Now.ToString() + ": File downloaded -> " + sRemote + "\r\n";
                // The hash line is added after the stream is closed, so it covers the complete
                // file.
                GlobalWeb.sStrFileHash += UtilString.AddHashes(sLocal);
            }
        }

        private async void btnCaptureStart_Click(object sender, EventArgs e)
        {
            // Licence info is refreshed before Active is checked, unless a refresh is already
            // running or no serial is set.
            if (!UtilLic.LicUpdateRunning && !String.IsNullOrEmpty(UtilLic.pSerial))
            {
                await UtilLic.UpdateLicInfo();

                FormMain frmM = (FormMain)UtilForm.IsFormOpen("FormMain");
                frmM.timer1_Tick(null, null);
            }

            // Without an active licence nothing starts, and bFtpCaptureActive stays false.
            if (UtilLic.Active)
            {
                bFtpCaptureActive = true;
                btnCaptureStart.Enabled = false;
                btnCaptureStop.Enabled = true;

                // The global capture state is reset before the start time is taken and before any
                // recorder starts.
                await GlobalWeb.Reset();

                // Each option string goes through Convert.ToBoolean. Empty means off, and text
                // other than true or false (in any letter case) throws.
                bool bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_MinimizeAllWindows)) && Convert.ToBoolean(GlobalVar.Prop_Gen_MinimizeAllWindows);
                if (bHideIcon)
                {
                    UtilWin.MinimizeAll();
                }

                bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                if (bHideIcon)
                {
                    UtilWin.ToggleDesktopIcons();
                    UtilWin.DesktopVisible(false);
                }

                bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon) UtilWin.TaskBarVisibleScreens(false);

                // Taken after the windows are hidden, so the timer counts from the actual start.
                dtFtpCaptureStart = DateTime.Now;

                timer1.Enabled = true;

                // The recorder and the sniffer start only if their forms are already open.
                FormRecorder fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
                if (fr != null)
                {
                    fr.btnRec_Click(this, new EventArgs());
                }

                FormPacketSniffer fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
                if (fps != null)
                {
                    fps.btnCaptureStart_Click(sender, new EventArgs());
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // hh is the TimeSpan's hours part, 0 to 23, so whole days do not appear in the label.
            lblCaptureTime.Text = DateTime.Now.Subtract(dtFtpCaptureStart).ToString("hh\\:mm\\:ss");
        }

        private async void btnCaptureStop_Click(object sender, EventArgs e)
        {
            // The timer is stopped first so the elapsed time freezes at the moment of stopping.
            timer1.Enabled = false;

            await StopCapture();
        }

        public async Task StopCapture()
        {
            // Both buttons stay off while saving so that no second start or stop can begin.
            btnCaptureStart.Enabled = false;
            btnCaptureStop.Enabled = false;

            pnlFtp.Visible = false;

            FormSplash fs = new FormSplash();
            fs.Show();

            fs.SetMessage(LocRM.GetString("FormBrowserBase.SaveFile"));

            FormStreamCapture fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
            if (fsc != null)
            {
                fsc.StopStreamCapture();
            }

            // The session log joins the global log only at this point.
            GlobalWeb.sStrFileLog += sLogFtp;

            // The marker separates the per-file hashes from the stop lines added below.
            GlobalWeb.sStrFileHash += GlobalWeb.sSplitStopCapture;

            // The SSL key log, if present, is copied under a timestamped name and hashed like the
            // downloaded files.
            if (File.Exists(GlobalWeb.sCurrentFileSSLKeys))
            {
                File.Copy(GlobalWeb.sCurrentFileSSLKeys, Path.Combine(GlobalWeb.sCurrentFolderSave, "Log_SSLKeys_" + GlobalWeb.sCurrentDateTime + ".txt"));
                GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(GlobalWeb.sCurrentFolderSave, "Log_SSLKeys_" + GlobalWeb.sCurrentDateTime + ".txt"));
            }

            FormPacketSniffer fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
            if (fps != null)
            {
                if (fps.btnCaptureStop.Enabled)
                {
                    fps.btnCaptureStop_Click(this, new EventArgs());
                }
            }

            FormWatermark ff = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            // The end time is fixed before ufsw stops and before it is written into the hash text.
            GlobalWeb.MyCapt.dtCaptureEnd = DateTime.Now;
            if (ff != null)
            {
                GlobalWeb.MyCapt.dtWebCaptureEnd = ff.dtWebDate;
            }

            GlobalWeb.ufsw.Stop();

            GlobalWeb.sStrFileHash += "Stop System Date: " + GlobalWeb.MyCapt.dtCaptureEnd.ToString() + "\r\n";
            if (ff != null)
                GlobalWeb.sStrFileHash += "Stop Web Date: " + ff.dtWebDate.ToString() + "\r\n";

            // Computed over the final hash text, after the stop dates. Nothing more is appended to
            // sStrFileHash in this method.
            string sFinalMd5 = UtilString.CalculateMD5OnString(GlobalWeb.sStrFileHash);

            File.WriteAllText(GlobalWeb.sCurrentFileHash, GlobalWeb.sStrFileHash);

            // The hash file is itself hashed into the main log, which is written last.
            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFileHash);

            fs.SetMessage(string.Format(LocRM.GetString("Md5.Splash"), sFinalMd5));
            GlobalWeb.MyCapt.Md5 = sFinalMd5;

            // Sleeps on the calling thread, so the MD5 stays on the splash for two seconds.
            System.Threading.Thread.Sleep(2000);

            fs.SetMessage(LocRM.GetString("FormBrowserBase.SaveAudioVideo.Splash"));

            // All video and audio handling, and the restore of desktop and taskbar, happen only
            // when FormRecorder is open.
            FormRecorder fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
            if (fr != null)
            {
                fr.btnStop_Click(this, new EventArgs());

                bool bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                if (bHideIcon)
                {
                    UtilWin.DesktopVisible(true);
                }

                bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon) UtilWin.TaskBarVisibleScreens(true);

                bool bCreateMov = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_AviToMov)) && Convert.ToBoolean(GlobalVar.Prop_Gen_AviToMov);
                bool bDeleteAvi = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_DelAvi)) && Convert.ToBoolean(GlobalVar.Prop_Gen_DelAvi);
                bool bMergeVideoAudio = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_MergeVideoAudio)) && Convert.ToBoolean(GlobalVar.Prop_Gen_MergeVideoAudio);

                string sFileVideo = String.Empty;
                string sFileAudio = String.Empty;

                // Moves and conversions run on a worker. sFileVideo and sFileAudio are read only
                // after the await.
                await Task.Factory.StartNew(() =>
                {
                    if (File.Exists(GlobalVar.Glb_CaptVideo))
                    {
                        // File.Move throws if ForVideo.avi already exists in the target folder.
                        File.Move(GlobalVar.Glb_CaptVideo, GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                        sFileVideo = GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi";

                        // With MOV output on, sFileVideo points to the .mov, so a later merge uses
                        // that file.
                        if (bCreateMov)
                        {
                            FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi", GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.mov");
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.mov");
                            sFileVideo = GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.mov";
                        }

                        // The AVI is deleted only when both options are on; otherwise its hash is
                        // logged.
                        if (bDeleteAvi & bCreateMov) File.Delete(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                        else
                        {
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                        }
                    }

                    // Extra screens are named by list index, so the first becomes ForVideo_0.avi.
                    for (int i = 0; i < GlobalVar.Glb_CaptVideoExtraScreen.Count; i++)
                    {
                        File.Move(GlobalVar.Glb_CaptVideoExtraScreen[i], GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi");

                        if (bCreateMov)
                        {
                            FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi", GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".mov");
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".mov");
                        }

                        if (bDeleteAvi & bCreateMov) File.Delete(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi");
                        else
                        {
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi");
                        }
                    }

                    if (File.Exists(GlobalVar.Glb_CaptAudio))
                    {
                        File.Move(GlobalVar.Glb_CaptAudio, GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav");
                        GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav");
                        sFileAudio = GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav";
                    }
                });

                // bRis carries the merge result from the first task to the second.
                if (bMergeVideoAudio)
                {
                    bool bRis = false;
                    await Task.Factory.StartNew(() =>
                    {
                        bRis = fr.MergeAudioAndVideo(sFileVideo, sFileAudio, GlobalVar.Glb_CaptVideoAndAudioAVI);
                    });

                    await Task.Factory.StartNew(() =>
                    {
                        // Nothing is moved or hashed when the merge failed or produced no file.
                        if (bRis)
                        {
                            if (File.Exists(GlobalVar.Glb_CaptVideoAndAudioAVI))
                            {
                                File.Move(GlobalVar.Glb_CaptVideoAndAudioAVI, GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");

                                if (bCreateMov)
                                {
                                    FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi", GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.mov");
                                    GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.mov");
                                }

                                if (bDeleteAvi & bCreateMov) File.Delete(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");
                                else
                                {
                                    GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");
                                }
                            }
                        }
                    });
                }
            }

            // Written after every hash line has been appended.
            File.WriteAllText(GlobalWeb.sCurrentFileLog, GlobalWeb.sStrFileLog);

            btnCaptureStart.Enabled = true;
            btnCaptureStop.Enabled = false;

            // '1' or '-1' opens the save folder, '2' asks first, and any other value does nothing.
            if (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_AtCaptureEnd))
            {
                if (GlobalVar.Prop_Gen_AtCaptureEnd.Equals("1") || GlobalVar.Prop_Gen_AtCaptureEnd.Equals("-1")) UtilWin.ShellOpen(GlobalWeb.sCurrentFolderSave);
                if (GlobalVar.Prop_Gen_AtCaptureEnd.Equals("2"))
                {
                    if (MessageBox.Show(LocRM.GetString("OpenCaptureFolderQuestion.Msg"), LocRM.GetString("OpenCaptureFolderQuestion.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) UtilWin.ShellOpen(GlobalWeb.sCurrentFolderSave);
                }
            }

            // The connection settings are stored with the capture so that FormFtp_Shown can
            // prefill them next time. The password is stored only in encrypted form.
            GlobalWeb.MyCapt.FtpHost = txtHost_.Text;
            GlobalWeb.MyCapt.FtpPort = txtPort_.Text;
            GlobalWeb.MyCapt.FtpSFTP = ckSFTP_.Checked;
            GlobalWeb.MyCapt.FtpUser = txtUser_.Text;
            GlobalWeb.MyCapt.FtpPass = UtilString.Encrypt(txtPassword_.Text, sFtpKey);
            GlobalWeb.MyCapt.FtpShowPass = ckShowPassword_.Checked;
            GlobalWeb.MyCapt.FtpLogPass = ckLogPassword_.Checked;

            // If the case is already in the list, the capture is added to it. Otherwise the new
            // case is added together with this capture.
            List<clsCases> CaseExists = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.MyCase.CaseName).ToList();
            if (CaseExists.Count > 0)
            {
                GlobalWeb.lstCases.Single(x => x.CaseName == GlobalWeb.sParamCase).LstCaptures.Add(GlobalWeb.MyCapt);
            }
            else
            {
                GlobalWeb.MyCase.LstCaptures.Add(GlobalWeb.MyCapt);
                GlobalWeb.lstCases.Add(GlobalWeb.MyCase);
            }

            clsCases.SaveCases();

            List<clsCases> caseToPrint = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.MyCase.CaseName).ToList();

            // LicenseKey and IdUsr are set to null here, and WhenWritingNull then leaves them out
            // of the exported JSON.
            caseToPrint[0].LicenseKey = null;
            caseToPrint[0].IdUsr = null;

            for (int i = 0; i < caseToPrint[0].LstCaptures.Count; i++)
            {
                caseToPrint[0].LstCaptures[i].LicenseKey = null;
                caseToPrint[0].LstCaptures[i].IdUsr = null;
            }

            JsonSerializerOptions options = new JsonSerializerOptions() { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
            string sJsonCase = System.Text.Json.JsonSerializer.Serialize<List<clsCases>>(caseToPrint, options);

            // Escaped backslashes become forward slashes. For example, the JSON text "C:\\Cases"
            // becomes "C:/Cases".
            sJsonCase = sJsonCase.Replace(@"\\", "/");
            File.WriteAllText(GlobalWeb.sCurrentFolderCase + @"\" + GlobalWeb.MyCase.CaseName + ".json", sJsonCase);

            // Clearing this flag here is what allows the form to close again.
            bFtpCaptureActive = false;

            // Returns the form to its pre-connect state so a new connect can start.
            EnableControls(true);
            btnConnect.Enabled = true;
            dataGridView1.DataSource = null;

            lstFtpInfo.Clear();

            progressBar1.Value = progressBar1.Minimum;

            lblCaptureTime.Text = "00:00:00";
            lblNRow.Text = "0";
            lblMsg.Text = "...";

            fs.Close();
        }

        private void FormFtp_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this form also closes the recorder and sniffer forms, hides the watermark
            // and brings the main form forward.
            UtilForm.CloseForm(new string[] { "FormRecorder", "FormPacketSniffer" });

            Form fw = UtilForm.IsFormOpen("FormWatermark");
            if (fw != null) fw.Visible = false;

            Form fm = UtilForm.IsFormOpen("FormMain");
            if (fm != null) fm.BringToFront();
        }

        private void FormFtp_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a capture is running.
            e.Cancel = bFtpCaptureActive;
        }

        /// <summary>
        /// Holds the image lists and the timer, so Dispose releases them with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Besides layout, this wires the buttons, the show-password box, the timer and the form's
        /// Shown, FormClosing and FormClosed events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFtp));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblCaptureTime = new System.Windows.Forms.Label();
            this.btnCaptureStop = new System.Windows.Forms.Button();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.btnCaptureStart = new System.Windows.Forms.Button();
            this.pnlFtp = new System.Windows.Forms.Panel();
            this.btnDownloadSelected = new System.Windows.Forms.Button();
            this.imageListFtp = new System.Windows.Forms.ImageList(this.components);
            this.btnSelectNone = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.lblNRow = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblMsg = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.ckSFTP_ = new System.Windows.Forms.CheckBox();
            this.ckLogPassword_ = new System.Windows.Forms.CheckBox();
            this.ckShowPassword_ = new System.Windows.Forms.CheckBox();
            this.txtPassword_ = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtUser_ = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPort_ = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtHost_ = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDescription_ = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.pnlFtp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblCaptureTime);
            this.panel1.Controls.Add(this.btnCaptureStop);
            this.panel1.Controls.Add(this.btnCaptureStart);
            this.panel1.Controls.Add(this.pnlFtp);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Controls.Add(this.lblNRow);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.lblMsg);
            this.panel1.Controls.Add(this.btnConnect);
            this.panel1.Controls.Add(this.ckSFTP_);
            this.panel1.Controls.Add(this.ckLogPassword_);
            this.panel1.Controls.Add(this.ckShowPassword_);
            this.panel1.Controls.Add(this.txtPassword_);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.txtUser_);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.txtPort_);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.txtHost_);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.txtDescription_);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // lblCaptureTime
            // 
            resources.ApplyResources(this.lblCaptureTime, "lblCaptureTime");
            this.lblCaptureTime.Name = "lblCaptureTime";
            // 
            // btnCaptureStop
            // 
            resources.ApplyResources(this.btnCaptureStop, "btnCaptureStop");
            this.btnCaptureStop.ImageList = this.imageList2;
            this.btnCaptureStop.Name = "btnCaptureStop";
            this.btnCaptureStop.UseVisualStyleBackColor = true;
            this.btnCaptureStop.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "ArrowLeft.png");
            this.imageList2.Images.SetKeyName(1, "ArrowRight.png");
            this.imageList2.Images.SetKeyName(2, "Refresh_B.png");
            this.imageList2.Images.SetKeyName(3, "camera_B.png");
            this.imageList2.Images.SetKeyName(4, "internet_B.png");
            this.imageList2.Images.SetKeyName(5, "plus_B.png");
            this.imageList2.Images.SetKeyName(6, "close_R.png");
            this.imageList2.Images.SetKeyName(7, "Record_512.png");
            this.imageList2.Images.SetKeyName(8, "Stop_512.png");
            this.imageList2.Images.SetKeyName(9, "Tor_icon.png");
            this.imageList2.Images.SetKeyName(10, "new-user_B.png");
            this.imageList2.Images.SetKeyName(11, "script_B.png");
            // 
            // btnCaptureStart
            // 
            resources.ApplyResources(this.btnCaptureStart, "btnCaptureStart");
            this.btnCaptureStart.ImageList = this.imageList2;
            this.btnCaptureStart.Name = "btnCaptureStart";
            this.btnCaptureStart.UseVisualStyleBackColor = true;
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // pnlFtp
            // 
            this.pnlFtp.Controls.Add(this.btnDownloadSelected);
            this.pnlFtp.Controls.Add(this.btnSelectNone);
            this.pnlFtp.Controls.Add(this.btnSelectAll);
            resources.ApplyResources(this.pnlFtp, "pnlFtp");
            this.pnlFtp.Name = "pnlFtp";
            // 
            // btnDownloadSelected
            // 
            resources.ApplyResources(this.btnDownloadSelected, "btnDownloadSelected");
            this.btnDownloadSelected.ImageList = this.imageListFtp;
            this.btnDownloadSelected.Name = "btnDownloadSelected";
            this.btnDownloadSelected.UseVisualStyleBackColor = true;
            this.btnDownloadSelected.Click += new System.EventHandler(this.btnDownloadSelected_Click);
            // 
            // imageListFtp
            // 
            this.imageListFtp.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListFtp.ImageStream")));
            this.imageListFtp.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListFtp.Images.SetKeyName(0, "connect.png");
            this.imageListFtp.Images.SetKeyName(1, "connected.png");
            this.imageListFtp.Images.SetKeyName(2, "download_B.png");
            this.imageListFtp.Images.SetKeyName(3, "download_stop.png");
            this.imageListFtp.Images.SetKeyName(4, "selectAll_B.png");
            this.imageListFtp.Images.SetKeyName(5, "selectNone_B.png");
            this.imageListFtp.Images.SetKeyName(6, "save-icon-32x32-27_512_B.png");
            // 
            // btnSelectNone
            // 
            resources.ApplyResources(this.btnSelectNone, "btnSelectNone");
            this.btnSelectNone.ImageList = this.imageListFtp;
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.UseVisualStyleBackColor = true;
            this.btnSelectNone.Click += new System.EventHandler(this.btnSelectNone_Click);
            // 
            // btnSelectAll
            // 
            resources.ApplyResources(this.btnSelectAll, "btnSelectAll");
            this.btnSelectAll.ImageList = this.imageListFtp;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // lblNRow
            // 
            resources.ApplyResources(this.lblNRow, "lblNRow");
            this.lblNRow.Name = "lblNRow";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // lblMsg
            // 
            resources.ApplyResources(this.lblMsg, "lblMsg");
            this.lblMsg.Name = "lblMsg";
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.ImageList = this.imageListFtp;
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // ckSFTP_
            // 
            resources.ApplyResources(this.ckSFTP_, "ckSFTP_");
            this.ckSFTP_.Name = "ckSFTP_";
            this.ckSFTP_.UseVisualStyleBackColor = true;
            // 
            // ckLogPassword_
            // 
            resources.ApplyResources(this.ckLogPassword_, "ckLogPassword_");
            this.ckLogPassword_.Name = "ckLogPassword_";
            this.ckLogPassword_.UseVisualStyleBackColor = true;
            // 
            // ckShowPassword_
            // 
            resources.ApplyResources(this.ckShowPassword_, "ckShowPassword_");
            this.ckShowPassword_.Name = "ckShowPassword_";
            this.ckShowPassword_.UseVisualStyleBackColor = true;
            this.ckShowPassword_.CheckedChanged += new System.EventHandler(this.ckShowPassword__CheckedChanged);
            // 
            // txtPassword_
            // 
            resources.ApplyResources(this.txtPassword_, "txtPassword_");
            this.txtPassword_.Name = "txtPassword_";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // txtUser_
            // 
            resources.ApplyResources(this.txtUser_, "txtUser_");
            this.txtUser_.Name = "txtUser_";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // txtPort_
            // 
            resources.ApplyResources(this.txtPort_, "txtPort_");
            this.txtPort_.Name = "txtPort_";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtHost_
            // 
            resources.ApplyResources(this.txtHost_, "txtHost_");
            this.txtHost_.Name = "txtHost_";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // txtDescription_
            // 
            resources.ApplyResources(this.txtDescription_, "txtDescription_");
            this.txtDescription_.Name = "txtDescription_";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormFtp
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.panel1);
            this.Name = "FormFtp";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormFtp_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormFtp_FormClosed);
            this.Shown += new System.EventHandler(this.FormFtp_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pnlFtp.ResumeLayout(false);
            this.pnlFtp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblCaptureTime;
        public System.Windows.Forms.Button btnCaptureStop;
        public System.Windows.Forms.Button btnCaptureStart;
        private System.Windows.Forms.Panel pnlFtp;
        private System.Windows.Forms.Button btnDownloadSelected;
        private System.Windows.Forms.Button btnSelectNone;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblNRow;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblMsg;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.CheckBox ckSFTP_;
        private System.Windows.Forms.CheckBox ckLogPassword_;
        private System.Windows.Forms.CheckBox ckShowPassword_;
        private System.Windows.Forms.TextBox txtPassword_;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtUser_;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtPort_;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtHost_;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDescription_;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.ImageList imageList2;
        /// <summary>
        /// Ticks every 1000 ms while enabled, from capture start until stop, to refresh
        /// lblCaptureTime.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ImageList imageListFtp;
    }
}
