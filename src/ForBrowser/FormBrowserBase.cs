/*
 * Provides the shared base window for the browser forms: a toolbar, a capture session that saves
 * and hashes HTTP traffic, screen video and audio, and Tor proxy control. Starting a capture
 * refreshes the license and resets GlobalWeb. It then hides the desktop and taskbar if set, starts
 * the elapsed-time timer, and triggers the recorder and packet sniffer windows when they are open.
 * StopCapture writes the request and response logs, builds a hash record and its MD5, moves and
 * optionally converts the video files, updates the case list and exports the case as JSON. State
 * travels through the static GlobalWeb and GlobalVar members and through other open forms found by
 * name with UtilForm.IsFormOpen. When a proxy was in use, or the concrete form is
 * FormBrowserChrome, stopping restarts the program with the case parameters.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ForBrowser.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace ForBrowser
{
    public partial class FormBrowserBase : FormBase
    {
        #region FORMS
        /// <summary>
        /// Local time when the current capture started; timer1_Tick subtracts it from now, so it
        /// must be set before timer1 is enabled.
        /// </summary>
        DateTime dtCaptureStart;
        #endregion
        #region LOC
        /// <summary>
        /// Looks up localized texts, such as splash and message box strings, in the
        /// ForBrowser.ForBrowserStrings resources of this assembly.
        /// </summary>
        readonly System.Resources.ResourceManager LocRM = new System.Resources.ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormBrowserBase).Assembly);
        #endregion
        #region public variables
        /// <summary>
        /// True from a successful capture start until StopCapture has written its files; while
        /// true, FormBrowserBase_FormClosing refuses to close the window.
        /// </summary>
        public bool bCaptureActive = false;
        /// <summary>
        /// Proxy URL copied from FormTor once Tor reports active; a non-empty value makes
        /// StopCapture and FormBrowserBase_FormClosed restart the program.
        /// </summary>
        public string sActiveProxy = string.Empty;
        /// <summary>
        /// Host and port are taken from FormTor together with sActiveProxy and keep their defaults
        /// until Tor connects.
        /// </summary>
        public string sActiveProxyAddress = string.Empty;
        public int iActiveProxyPort = 0;
        #endregion
        public FormBrowserBase()
        {
            // The UI culture is set before InitializeComponent so that resources.ApplyResources
            // loads the texts and layout for the configured language; an empty setting keeps the
            // current culture, and an unknown culture name throws CultureNotFoundException.
            if (!string.IsNullOrEmpty(GlobalVar.Prop_Gen_Lang))
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(GlobalVar.Prop_Gen_Lang);

            InitializeComponent();
        }
        private void FormBrowserBase_Load(object sender, EventArgs e)
        {
            // Only when no license update is running and a serial is present, FormMain's timer
            // handler is run once directly; the cast result is used as is, so FormMain is expected
            // to be open.
            if (!UtilLic.LicUpdateRunning && !string.IsNullOrEmpty(UtilLic.pSerial))
            {
                FormMain frmM= (FormMain)UtilForm.IsFormOpen("FormMain");
                frmM.timer1_Tick(null, null);
            }

            //check if tor is active
            FormTor? formT = (FormTor)UtilForm.IsFormOpen("FormTor");
            // A browser window opened after Tor was started elsewhere adopts the running
            // connection: Activate is disabled, New Identity enabled and the proxy fields copied,
            // so StopCapture and closing treat this window as proxied.
            if (formT != null)
            {
                if (formT.bTorIsActive)
                {
                    btnTorActivate.Enabled = false;
                    btnTorNewIdentity.Enabled = true;
                    lblTor.Text = "Connected on Tor...";
                    sActiveProxy = formT.sProxyUrl;
                    sActiveProxyAddress = formT.sProxyAddress;
                    iActiveProxyPort = formT.iProxyPort;
                }
            }
        }
        /// <summary>
        /// Starts a capture. The license is refreshed first and awaited, so the UtilLic.Active
        /// check below sees current data; with an inactive license nothing else happens and the
        /// buttons stay as they were.
        /// </summary>
        async void btnCaptureStart_Click(object sender, EventArgs e)
        {
            if (!UtilLic.LicUpdateRunning && !string.IsNullOrEmpty(UtilLic.pSerial))
            {
                FormMain frmM;
                await UtilLic.UpdateLicInfo();
                frmM = (FormMain)UtilForm.IsFormOpen("FormMain");
                frmM.timer1_Tick(null, null);
            }

            if (UtilLic.Active)
            {
                // Start is disabled before the awaited reset, so a second click while
                // GlobalWeb.Reset runs cannot begin a parallel capture.
                btnCaptureStart.Enabled = false;

                btnCaptureStop.Enabled = true;
                btnSnapshot.Enabled = true;

                // The reset is awaited so the new session state is in place before bCaptureActive
                // is raised.
                await GlobalWeb.Reset();
                bCaptureActive = true;

                //minimize all
                bool bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_MinimizeAllWindows) && Convert.ToBoolean(GlobalVar.Prop_Gen_MinimizeAllWindows);
                // Each display setting is stored as a string: empty means off, otherwise
                // Convert.ToBoolean must read it as True or False, ignoring case, and any other
                // text throws FormatException.
                if (bHideIcon)
                {
                    UtilWin.MinimizeAll();
                }

                //hide icons
                bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                // Desktop icons are toggled and then the desktop hidden; StopCapture brings it
                // back only through DesktopVisible(true).
                if (bHideIcon)
                {
                    UtilWin.ToggleDesktopIcons();
                    UtilWin.DesktopVisible(false);
                }

                bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon)
                {
                    UtilWin.TaskBarVisibleScreens(false);
                }

                // The start time is taken just before the timer, whose interval is 1000 ms, is
                // enabled, so the first tick shows about 00:00:01.
                dtCaptureStart = DateTime.Now;
                timer1.Enabled = true;

                // The recorder and sniffer start handlers are invoked directly when their windows
                // are open, so video and packets are captured together with HTTP; a closed window
                // means that part is not recorded.
                FormRecorder? fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
                if (fr!=null)
                {
                    fr.btnRec_Click(this, new EventArgs());

                }

                FormPacketSniffer? fps= (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
                if (fps != null)
                {
                    fps.btnCaptureStart_Click(sender, new EventArgs());
                }
            }
        }
        #region start e stop catture

        /// <summary>
        /// Windows message that turns redrawing of a window off when wParam is 0 and on when it is
        /// 1.
        /// </summary>
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Makes a maximized window recompute its bounds, for example after a DPI change, by
        /// minimizing and maximizing it again; windows that are not maximized are left alone.
        /// </summary>
        private void RefreshMaximizedWindowForDpi()
        {
            try
            {
                if (WindowState != FormWindowState.Maximized) return;

                // blocca il repaint durante la transizione
                SendMessage(this.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero); // WM_SETREDRAW false

                // Redraw was switched off first so the minimize/maximize pair does not flash; the
                // finally block turns it back on even if changing WindowState throws, otherwise
                // the form would stop painting.
                try
                {
                    // forza il ricalcolo: minimize/maximize
                    WindowState = FormWindowState.Minimized;
                    WindowState = FormWindowState.Maximized;
                }
                finally
                {
                    // rimetti il repaint
                    SendMessage(this.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero); // WM_SETREDRAW true
                    // Invalidate(true) marks the child controls as well, and Update paints them at
                    // once instead of waiting for the next paint message.
                    this.Invalidate(true);
                    this.Update();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the window stays in whatever state it reached.
                OLog.Log(LogTarget.File, "ERROR: RefreshMaximizedWindowForDpi " + ex.Message, false);
            }
        }

        /// <summary>
        /// Standard SetWindowPos flags that keep position, size, z-order and activation unchanged
        /// while applying frame changes.
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_FRAMECHANGED = 0x0020;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(
            IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// Runs the same start sequence as btnCaptureStart_Click, preceded by reading the window's
        /// DPI and followed by a lookup of the watermark window.
        /// </summary>
        async void btnCaptureStart_ClickNolog(object sender, EventArgs e)
        {
            // 96 is the baseline Windows DPI and stays the value if GetDpiForWindow throws, for
            // example when user32 does not export it.
            uint currentDpi = 96;
            try
            {
                currentDpi = GetDpiForWindow(this.Handle);
            }
            catch
            {
                currentDpi = 96;
            }

            if (!UtilLic.LicUpdateRunning && !string.IsNullOrEmpty(UtilLic.pSerial))
            {
                FormMain frmM;
                await UtilLic.UpdateLicInfo();
                frmM = (FormMain)UtilForm.IsFormOpen("FormMain");
                frmM.timer1_Tick(null, null);
            }

            if (UtilLic.Active)
            {
                btnCaptureStart.Enabled = false;

                btnCaptureStop.Enabled = true;
                btnSnapshot.Enabled = true;

                await GlobalWeb.Reset();
                bCaptureActive = true;

                

                //minimize all
                bool bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_MinimizeAllWindows) && Convert.ToBoolean(GlobalVar.Prop_Gen_MinimizeAllWindows);
                if (bHideIcon)
                {
                    UtilWin.MinimizeAll();
                }

                //hide icons
                bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                if (bHideIcon)
                {
                    UtilWin.ToggleDesktopIcons();
                    UtilWin.DesktopVisible(false);
                }

                bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon)
                    UtilWin.TaskBarVisibleScreens(false);

                

                dtCaptureStart = DateTime.Now;
                timer1.Enabled = true;

                FormRecorder? fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
                if (fr != null)
                {
                    fr.btnRec_Click(this, new EventArgs());

                }

                FormPacketSniffer? fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
                if (fps != null)
                {
                    fps.btnCaptureStart_Click(sender, new EventArgs());
                }

                FormWatermark? ff = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
                if (ff != null)
                {
                }
            }
        }

        /// <summary>
        /// Ends a capture and saves its evidence. Being async void, it returns to its caller at the
        /// first await; all three buttons are disabled first so no start, stop or snapshot can
        /// interleave while files are written.
        /// </summary>
        public async void StopCapture()
        {
            btnCaptureStart.Enabled = false;
            btnCaptureStop.Enabled = false;
            btnSnapshot.Enabled = false;

            // The splash stays open for the whole stop sequence, and FormBrowserBase_FormClosing
            // also refuses to close while any FormSplash is open.
            FormSplash fs = new FormSplash();
            fs.Show();
            // Tor is stopped before anything is saved; StopTor leaves sActiveProxy set, and that
            // value later decides the restart.
            StopTor();

            fs.SetMessage(LocRM.GetString("FormBrowserBase.SaveFile"));

            //Stop Stream Capture
            FormStreamCapture? fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
            // Stream capture, if its window is open, is stopped before the HTTP logs are
            // finalized.
            if (fsc != null)
            {
                fsc.StopStreamCapture();
            }

            //STOP HTTP CAPT
            GlobalWeb.sStrFileHash += GlobalWeb.sSplitStopCapture;
        
            //scarico il contenuto della richiesta http su file
            File.WriteAllText(GlobalWeb.sCurrentFileRequestLog, GlobalWeb.sStrFileRequest);
            // Each log is hashed only after it is written, so the digest matches the file on disk;
            // responses follow the same order.
            GlobalWeb.sStrFileHash += UtilString.AddHashes(GlobalWeb.sCurrentFileRequestLog);

            //scarico il contenuto della risposta http su file
            File.WriteAllText(GlobalWeb.sCurrentFileResponseLog, GlobalWeb.sStrFileResponse);
            GlobalWeb.sStrFileHash += UtilString.AddHashes(GlobalWeb.sCurrentFileResponseLog);

            //copio il file key generato TLS
            if (File.Exists(GlobalWeb.sCurrentFileSSLKeys))
                File.Copy(GlobalWeb.sCurrentFileSSLKeys, Path.Combine(GlobalWeb.sCurrentFolderSave, "Log_SSLKeys_" + GlobalWeb.sCurrentDateTime + ".txt"));

            // The TLS key log is copied beside the capture under a name with sCurrentDateTime, and
            // that copy's path is hashed into the record.
            GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(GlobalWeb.sCurrentFolderSave, "Log_SSLKeys_" + GlobalWeb.sCurrentDateTime + ".txt"));

            //STOP PACKET SNIFFER
            FormPacketSniffer? fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
            // The sniffer is stopped only while its own Stop button is enabled, so a sniffer that
            // is not capturing is skipped.
            if (fps != null)
            {
                if (fps.btnCaptureStop.Enabled)
                {
                    fps.btnCaptureStop_Click(this, new EventArgs());
                }
            }

            //Salvo Log file e Hash files
            FormWatermark? ff = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            // The end time comes from the local clock; the web date comes from the watermark
            // window when it is open.
            GlobalWeb.MyCapt.dtCaptureEnd = DateTime.Now;
            if (ff != null)
            {
                GlobalWeb.MyCapt.dtWebCaptureEnd = ff.dtWebDate;
            }
            

            // After the stop dates close the hash record, its MD5 is computed from the same string
            // that is then written to the hash file.
            GlobalWeb.ufsw.Stop();
            GlobalWeb.sStrFileHash += "Stop System Date: " + GlobalWeb.MyCapt.dtCaptureEnd.ToString() + "\r\n";
            GlobalWeb.sStrFileHash += "Stop Web Date: " + (ff != null ? ff.dtWebDate.ToString() : string.Empty) + "\r\n";
            string sFinalMd5 = UtilString.CalculateMD5OnString(GlobalWeb.sStrFileHash);
            File.WriteAllText(GlobalWeb.sCurrentFileHash, GlobalWeb.sStrFileHash);
            // The hash file's own hash goes into sStrFileLog rather than into the hash file, which
            // is already written at this point.
            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFileHash);
            fs.SetMessage(string.Format(LocRM.GetString("Md5.Splash"),sFinalMd5));

            GlobalWeb.MyCapt.Md5= sFinalMd5;
            // Keeps the MD5 message on the splash for two seconds; the UI thread does nothing else
            // in that time.
            System.Threading.Thread.Sleep(2000);


            fs.SetMessage(LocRM.GetString("FormBrowserBase.SaveAudioVideo.Splash"));

            //Salvo Video File
            FormRecorder? fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
            // Video handling runs only when the recorder window is open, and desktop and taskbar
            // are restored inside this branch, so with the recorder closed they stay as the start
            // handler left them.
            if (fr != null)
            {
                fr.btnStop_Click(this, new EventArgs());


                //Re enable icons
                bool bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                if (bHideIcon)
                {


                    UtilWin.DesktopVisible(true);
                }
                //Re enable hiding taskbar
                bHideIcon = !string.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon)
                    UtilWin.TaskBarVisibleScreens(true);

                //converto avi to mov
                bool bCreateMov = (false || !string.IsNullOrEmpty(GlobalVar.Prop_Gen_AviToMov) && Convert.ToBoolean(GlobalVar.Prop_Gen_AviToMov));
                //avi to mov with extension
                bool bDeleteAvi = (false || !string.IsNullOrEmpty(GlobalVar.Prop_Gen_DelAvi) && Convert.ToBoolean(GlobalVar.Prop_Gen_DelAvi));

                //merge audio video
                bool bMergeVideoAudio = (false || !string.IsNullOrEmpty(GlobalVar.Prop_Gen_MergeVideoAudio) && Convert.ToBoolean(GlobalVar.Prop_Gen_MergeVideoAudio));

                // These paths stay empty unless the matching capture file exists; the video path
                // ends as the MOV when conversion ran, otherwise the AVI, and both are handed to
                // the merge step.
                string sFileVideo = string.Empty;
                string sFileAudio = string.Empty;
                // Moves and conversions run on a thread-pool thread, and the UI thread resumes
                // only after all of them finish; the lambda appends to GlobalWeb.sStrFileLog from
                // that thread.
                await Task.Factory.StartNew(() =>
                {
                    //Move Capture avi to Dir
                    if (File.Exists(GlobalVar.Glb_CaptVideo))
                    {
                        // The captured file is renamed to the fixed name ForVideo.avi; File.Move
                        // throws if that file already exists in the target folder.
                        File.Move(GlobalVar.Glb_CaptVideo, GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi");
                        sFileVideo = GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi";

                        if (bCreateMov)
                        {
                            FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi", GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.mov");

                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.mov");
                            sFileVideo = GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.mov";
                        }

                        // The AVI is deleted only when both DelAvi and AviToMov are set, otherwise
                        // it stays and is hashed. Example: AviToMov on and DelAvi off yields
                        // hashes for both ForVideo.mov and ForVideo.avi, while AviToMov off
                        // ignores DelAvi.
                        if (bDeleteAvi && bCreateMov)
                            File.Delete(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi");
                        else
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi");

                    }
                    //Move extra video
                    for (int i = 0; i < GlobalVar.Glb_CaptVideoExtraScreen.Count; i++)
                    {
                        // Extra screens are renamed by list index, so the first becomes
                        // ForVideo_0.avi and the second ForVideo_1.avi, each under the same
                        // convert, delete and hash rules as the main video.
                        File.Move(GlobalVar.Glb_CaptVideoExtraScreen[i], GlobalWeb.sCurrentFolderForVideo + "\\ForVideo_" + i.ToString() + ".avi");

                        if (bCreateMov)
                        {
                            FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo_" + i.ToString() + ".avi", GlobalWeb.sCurrentFolderForVideo + "\\ForVideo_" + i.ToString() + ".mov");
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo_" + i.ToString() + ".mov");

                        }

                        if (bDeleteAvi && bCreateMov)
                            File.Delete(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo_" + i.ToString() + ".avi");
                        else
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo_" + i.ToString() + ".avi");
                    }

                    //Move Capture Audio
                    if (File.Exists(GlobalVar.Glb_CaptAudio))
                    {
                        // Audio is moved and hashed but never converted; sFileAudio stays empty
                        // when no audio file was captured.
                        File.Move(GlobalVar.Glb_CaptAudio, GlobalWeb.sCurrentFolderForVideo + "\\ForAudio.wav");
                        GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForAudio.wav");
                        sFileAudio = GlobalWeb.sCurrentFolderForVideo + "\\ForAudio.wav";
                    }
                });



                // The merge runs on the thread pool and its boolean result gates the move, so when
                // it returns false no merged file is moved or hashed.
                if (bMergeVideoAudio)
                {
                    bool bRis = false;
                    await Task.Factory.StartNew(() =>
                    {
                        bRis = fr.MergeAudioAndVideo(sFileVideo, sFileAudio, GlobalVar.Glb_CaptVideoAndAudioAVI);
                    });

                    //Move Merged Video + Audio
                    await Task.Factory.StartNew(() =>
                    {
                        if (bRis)
                        {
                            if (File.Exists(GlobalVar.Glb_CaptVideoAndAudioAVI))
                            {
                                // The merged file gets the same AVI and MOV handling as the main
                                // video, under the name ForVideoAndAudio.
                                File.Move(GlobalVar.Glb_CaptVideoAndAudioAVI, GlobalWeb.sCurrentFolderForVideo + "\\ForVideoAndAudio.avi");


                                if (bCreateMov)
                                {
                                    FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + "\\ForVideoAndAudio.avi", GlobalWeb.sCurrentFolderForVideo + "\\ForVideoAndAudio.mov");
                                    GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForVideoAndAudio.mov");
                                }

                                if (bDeleteAvi && bCreateMov)
                                    File.Delete(GlobalWeb.sCurrentFolderForVideo + "\\ForVideoAndAudio.avi");
                                else
                                    GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + "\\ForVideoAndAudio.avi");

                            }
                        }
                    });
                }
            }

            

            // The log is written only after all video and audio hashes are appended, so it lists
            // them; anything appended to sStrFileLog later is not saved.
            File.WriteAllText(GlobalWeb.sCurrentFileLog, GlobalWeb.sStrFileLog);

            // The buttons return to their idle state, ready for a new capture unless the program
            // restarts below.
            btnCaptureStart.Enabled = true;
            btnCaptureStop.Enabled = false;
            btnSnapshot.Enabled = false;

            //gestione apertura folder al termine della cattura
            if (!string.IsNullOrEmpty(GlobalVar.Prop_Gen_AtCaptureEnd))
            {

                // For the AtCaptureEnd setting, "1" or "-1" opens the save folder at once, "2"
                // asks first, and any other value does nothing.
                if (GlobalVar.Prop_Gen_AtCaptureEnd.Equals("1") || GlobalVar.Prop_Gen_AtCaptureEnd.Equals("-1"))
                    UtilWin.ShellOpen(GlobalWeb.sCurrentFolderSave);

                if (GlobalVar.Prop_Gen_AtCaptureEnd.Equals("2"))
                {
                    if (MessageBox.Show(LocRM.GetString("OpenCaptureFolderQuestion.Msg"), LocRM.GetString("OpenCaptureFolderQuestion.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        UtilWin.ShellOpen(GlobalWeb.sCurrentFolderSave);
                }
            }

            #region aggiorna la lista dei casi
            // The capture joins an existing case whose name matches MyCase.CaseName; otherwise
            // MyCase, now holding this capture, is added as a new case. The existing-case branch
            // looks up sParamCase with Single, which throws unless exactly one case has that name.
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

            // Cases are saved before the license fields are cleared below; caseToPrint holds the
            // same objects as lstCases, so the clearing also changes the in-memory list.
            clsCases.SaveCases();

            // At least one match exists, because the block above either found the case or added
            // it, so caseToPrint[0] is valid.
            List<clsCases> caseToPrint = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.MyCase.CaseName).ToList();

            //Creo il file json del caso con tutte le propriete
            caseToPrint[0].LicenseKey = null;
            caseToPrint[0].IdUsr = null;

            for (int i = 0; i < caseToPrint[0].LstCaptures.Count; i++)
            {
                caseToPrint[0].LstCaptures[i].LicenseKey = null;
                caseToPrint[0].LstCaptures[i].IdUsr = null;
            }

            // WhenWritingNull drops the cleared LicenseKey and IdUsr properties from the JSON
            // instead of writing them as null.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
            string sJsonCase = JsonSerializer.Serialize(caseToPrint, options);
            // Turns the escaped backslashes into single slashes, so paths read as single
            // separators and the exported file stays valid JSON.
            sJsonCase = sJsonCase.Replace(@"\\", "/");
            // The export goes to sCurrentFolderCase under the case name, and File.WriteAllText
            // replaces any earlier export of the same case.
            File.WriteAllText(GlobalWeb.sCurrentFolderCase + "\\" + GlobalWeb.MyCase.CaseName + ".json", sJsonCase);

            


            #endregion

            // The capture is marked inactive only after every file is written, so closing the
            // window stays blocked until this point.
            bCaptureActive = false;

            string sDerivedName = this.GetType().Name;
            // A restart happens when a proxy was used or the runtime type is FormBrowserChrome;
            // GetType().Name gives the derived class name, not FormBrowserBase.
            if (!string.IsNullOrEmpty(sActiveProxy) || sDerivedName.Equals("FormBrowserChrome"))
            {
                fs.SetMessage("Restarting...");
                // DoEvents lets the splash paint its message before the process ends.
                Application.DoEvents();


                // An empty value removes SSLKEYLOGFILE for this process, which the new process
                // inherits, and at machine level; the machine-level change needs administrative
                // rights.
                Environment.SetEnvironmentVariable("SSLKEYLOGFILE", string.Empty);
                Environment.SetEnvironmentVariable("SSLKEYLOGFILE", string.Empty, EnvironmentVariableTarget.Machine);


                // The three case parameters are quoted with QuoteArg, so spaces and quotes survive
                // as three separate arguments of the new ForBrowser.exe process.
                string sArgs = QuoteArg(GlobalWeb.sParamCase) + " " + QuoteArg(GlobalWeb.sParamCaseDesc) + " " + QuoteArg(GlobalWeb.sParamInvestigator);
                Process.Start("ForBrowser.exe", sArgs);
                // Kill ends this process at once, so fs.Close and the FormClosing and FormClosed
                // handlers do not run on this path.
                Process.GetCurrentProcess().Kill();
            }

            fs.Close();
        }

        /// <summary>
        /// Quotes one value for a Windows command line so the standard argument parser gives it
        /// back unchanged; null becomes an empty quoted argument.
        /// </summary>
        internal static string QuoteArg(string sValue)
        {
            string s = sValue ?? string.Empty;
            // Backslashes before a quote are doubled and the quote escaped: a\"b becomes a\\\"b,
            // which the parser reads back as a\"b.
            s = Regex.Replace(s, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
            // becomes "C:\dir\\" and is read back as C:\dir\.
            s = Regex.Replace(s, @"(\\+)$", "$1$1");
            return "\"" + s + "\"";
        }
        #endregion

        #region close form e capture vaild before exit
        /// <summary>
        /// Closing is cancelled with a warning while a capture runs or a splash window is open,
        /// which covers the whole StopCapture sequence.
        /// </summary>
        private void FormBrowserBase_FormClosing(object sender, FormClosingEventArgs e)
        {
            Form? f1 = UtilForm.IsFormOpen("FormSplash");
            if (bCaptureActive || f1 != null)
            {
                MessageBox.Show(LocRM.GetString("CaptureIsOpened.Msg"), LocRM.GetString("CaptureIsOpened.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }
        /// <summary>
        /// After the window closes, the recorder and sniffer windows are closed, the watermark is
        /// hidden and the main window is brought forward.
        /// </summary>
        private void FormBrowserBase_FormClosed(object sender, FormClosedEventArgs e)
        {
            UtilForm.CloseForm("FormRecorder");
            UtilForm.CloseForm("FormPacketSniffer");


            Form? f1 = UtilForm.IsFormOpen("FormWatermark");
            if (f1 != null)
                f1.Visible = false;

            Form? f = UtilForm.IsFormOpen("FormMain");
            if (f != null)
                f.BringToFront();

            //Stop Tor
            if (!string.IsNullOrEmpty(sActiveProxy))
            {
                // With a proxy in use, Tor is stopped and the program restarts with the same case
                // parameters, as at the end of StopCapture.
                StopTor();

                string sArgs = QuoteArg(GlobalWeb.sParamCase) + " " + QuoteArg(GlobalWeb.sParamCaseDesc) + " " + QuoteArg(GlobalWeb.sParamInvestigator);
                Process.Start("ForBrowser.exe", sArgs);
                Process.GetCurrentProcess().Kill();
            }
        }
        #endregion
        #region Tor
        /// <summary>
        /// Go and New Tab are disabled while connecting so no page loads before the proxy is known;
        /// they are re-enabled at the end whether Tor connected or not, and also when FormTor is
        /// not open.
        /// </summary>
        private async void btnTorActivate_Click(object sender, EventArgs e)
        {
            btnGo.Enabled = false;
            btnNewTab.Enabled = false;

            FormTor? ft = (FormTor)UtilForm.IsFormOpen(nameof(FormTor));
            if (ft != null)
            {
                lblTor.Text = "Connecting on Tor...";
                await ft.StartCmdAsync();
                // Polls once per second for at most 120 checks, about two minutes; the first check
                // comes after one second, and the loop exits as soon as FormTor reports active.
                int iCntMaxWait = 120;
                int iCnt = 0;
                while (iCnt < iCntMaxWait)
                {
                    await Task.Delay(1000);
                    iCnt++;

                    if (ft.bTorIsActive)
                    {
                        break;
                    }
                }
                if (ft.bTorIsActive)
                {
                    sActiveProxy = ft.sProxyUrl;
                    sActiveProxyAddress = ft.sProxyAddress;
                    iActiveProxyPort = ft.iProxyPort;
                    lblTor.Text = "Connected on Tor...";
                    btnTorActivate.Enabled = false;
                }
                else
                {
                    lblTor.Text = "Not connected on Tor...";
                }

                // New Identity is enabled only when the connection came up.
                btnTorNewIdentity.Enabled = ft.bTorIsActive;
            }
            btnGo.Enabled = true;
            btnNewTab.Enabled = true;
        }

        private async void btnTorNewIdentity_Click(object sender, EventArgs e)
        {
            FormTor? ft = (FormTor)UtilForm.IsFormOpen(nameof(FormTor));
            if (ft != null)
            {
                // The active flag is cleared before requesting a new identity, so the loop below
                // waits for FormTor to report active again instead of exiting at once on the old
                // state.
                ft.bTorIsActive = false;
                lblTor.Text = "Connecting on Tor...";
                ft.btnNewIdentity_Click(sender, e);
                int iCntMaxWait = 120;
                int iCnt = 0;
                while (iCnt < iCntMaxWait)
                {
                    await Task.Delay(1000);
                    iCnt++;

                    if (ft.bTorIsActive)
                    {
                        break;
                    }
                }

                if (ft.bTorIsActive)
                {
                    sActiveProxy = ft.sProxyUrl;
                    sActiveProxyAddress = ft.sProxyAddress;
                    iActiveProxyPort = ft.iProxyPort;
                    lblTor.Text = "Connected on Tor...";
                    btnTorActivate.Enabled = false;
                }
                else
                {
                    lblTor.Text = "Not connected on Tor...";
                }
            }
        }
       
        /// <summary>
        /// Only an active Tor session is stopped; the FormTor window is then closed, disposed and
        /// replaced by a freshly opened one, so later lookups by name still find a FormTor.
        /// </summary>
        void StopTor()
        {
            FormTor? ft = (FormTor)UtilForm.IsFormOpen(nameof(FormTor));
            if (ft != null)
            {
                if (ft.bTorIsActive)
                {
                    ft.btnStopCmd_Click(null, null);
                    ft.Close();
                    ft.Dispose();

                    UtilForm.OpenForm(nameof(FormTor), 0, 0, false);
                }
            }
        }


        
        #endregion
        #region eventi grafici vari

        /// <summary>
        /// Ticks every second while the timer is enabled. The hh format shows the TimeSpan's hours
        /// component, 0 to 23, so 1 h 2 min 5 s shows 01:02:05 and whole days do not appear.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            lblCaptureTime.Text= DateTime.Now.Subtract(dtCaptureStart).ToString("hh\\:mm\\:ss");
        }

        /// <summary>
        /// This handler only stops the elapsed-time timer, and the label keeps its last value.
        /// </summary>
        private void btnCaptureStop_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
        }
        #endregion
    }
}
