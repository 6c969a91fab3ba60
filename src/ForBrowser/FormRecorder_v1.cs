/*
 * A Windows Forms recorder that captures screen video through Recorder objects and the system's
 * audio output through a WASAPI loopback capture into separate files, then offers ffmpeg-based
 * merging and conversion of those files. Record deletes the previous output files, builds either
 * one Recorder per screen or a single Recorder, checks WMI for a working sound device before
 * starting audio, and disables the option checkboxes. Stop reads the same checkboxes to decide
 * what to release, which is why they stay disabled while recording. The audio fields
 * (CaptureInstance, RecordedAudioWriter, sp) are shared between AudioStart, its event handlers and
 * AudioStop. The static FFMPEG methods build a batch script that runs ffmpeg.exe from the current
 * directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using NAudio.CoreAudioApi;
using NAudio.Wave;

using ForBrowser.Properties;

using System.Net.Http;
using System.Net.Http.Headers;

using CefSharp;
using Microsoft.CSharp.RuntimeBinder;

using SharpAvi;
using SharpAvi.Codecs;
using SharpAvi.Sample;

namespace ForBrowser
{
    /// <summary>
    /// The form inherits FormBase, which supplies the FormSettingsLoad, FormSettingsSave and
    /// SetForm calls used when the form is shown and closed.
    /// </summary>
    public class FormRecorder_v1 : FormBase
    {
        #region Declaration

        //----------------------------------------------------------------------
        #region Capture
        //----------------------------------------------------------------------

        //------------------------------------------
        private Recorder recNew;
        /// <summary>
        /// Set when Record is clicked; timer1_Tick subtracts it from the current time to show the
        /// elapsed time.
        /// </summary>
        private DateTime dtStart;
        //------------------------------------------

        private System.Media.SoundPlayer sp;

        /// <summary>
        /// Holds one Recorder per screen in All-screens mode, in Screen.AllScreens order. It is
        /// cleared at the next start, not when the recorders are disposed at stop.
        /// </summary>
        private List<Recorder> lstRecorders = new List<Recorder>();

        // Records from the first active playback device
        private WaveFileWriter RecordedAudioWriter = null;
        /// <summary>
        /// Null while no audio is being captured. AudioStart sets it, and either the
        /// RecordingStopped handler or AudioStop disposes it and sets it back to null.
        /// </summary>
        private WasapiLoopbackCapture CaptureInstance = null;

        private System.Windows.Forms.ImageList imageList1;
        /// <summary>
        /// Its interval is 950 ms, a little under a second, so every elapsed second gets at least
        /// one refresh of the label.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox ckVideo;
        private System.Windows.Forms.CheckBox ckAudio;
        private System.Windows.Forms.Button btnRec;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// Chooses between per-screen recorders in lstRecorders and the single recNew, both at
        /// start and at stop.
        /// </summary>
        private System.Windows.Forms.CheckBox ckAllScreen;

        //----------------------------------------------------------------------
        #endregion Capture
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        private System.ComponentModel.IContainer components;

        //----------------------------------------------------------------------
        public FormRecorder_v1()
        {
            InitializeComponent();
        }

        //----------------------------------------------------------------------
        private void FormRecorder_Shown(object sender, System.EventArgs e)
        {
            FormSettingsLoad(this);
            SetForm(this);
        }

        //----------------------------------------------------------------------
        private void FormRecorder_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A recording still running is stopped, so its files are closed.
            if (btnStop.Enabled)
                btnStop_Click(this, EventArgs.Empty);
            // Any running recording has already been stopped above, so settings are saved after
            // its files are released.
            FormSettingsSave(this);
        }
        #endregion Declaration


        #region Events
        //----------------------------------------------------------------------
        public void btnRec_Click(object sender, EventArgs e)
        {
            // Files from a previous session are removed first. Without this, an old audio file
            // could still exist when no audio is captured this time, and MergeAudioAndVideo, which
            // only checks file existence, would merge it.
            if (File.Exists(GlobalVar.Glb_CaptVideo))
            {
                File.Delete(GlobalVar.Glb_CaptVideo);
            }

            // The list still holds the extra-screen file names from the last All-screens session,
            // so those files are deleted before the list is cleared below.
            for (int n = 0; n < GlobalVar.Glb_CaptVideoExtraScreen.Count; n++)
            {
                if (File.Exists(GlobalVar.Glb_CaptVideoExtraScreen[n]))
                {
                    File.Delete(GlobalVar.Glb_CaptVideoExtraScreen[n]);
                }
            }

            if (File.Exists(GlobalVar.Glb_CaptAudio))
            {
                File.Delete(GlobalVar.Glb_CaptAudio);
            }

            if (File.Exists(GlobalVar.Glb_CaptVideoAndAudioAVI))
            {
                File.Delete(GlobalVar.Glb_CaptVideoAndAudioAVI);
            }

            if (ckVideo.Checked)
            {   // Start video capture
                if (ckAllScreen.Checked)
                {
                    // Both lists are rebuilt from the current set of screens, so a screen added or
                    // removed since the last session is handled.
                    lstRecorders.Clear();
                    GlobalVar.Glb_CaptVideoExtraScreen.Clear();
                    // Any screen may have a different DPI, so each screen is recorded
                    // to its own file with its own size and scaling.
                    int indscreen = 0;
                    foreach (Screen myscreen in Screen.AllScreens)
                    {
                        // The factor scales the screen's bounds into the recorded size. For
                        // example, a 1920x1080 screen with factor 1.25 gives 2400x1350.
                        double myfactor = UtilWin.GetDpiForScreen(indscreen);
                        string filename = GlobalVar.Glb_CaptVideo;
                        // The first screen keeps the base name. Screen 2 of "capt.avi" becomes
                        // "capt_2.avi". Only these suffixed names are tracked in
                        // Glb_CaptVideoExtraScreen.
                        if (!indscreen.Equals(0))
                        {
                            filename = GlobalVar.Glb_CaptVideo.Replace(".avi", "_" + indscreen.ToString() + ".avi");
                            GlobalVar.Glb_CaptVideoExtraScreen.Add(filename);
                        }
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }

                        // Video quality
                        string VideoCodec = String.IsNullOrEmpty(GlobalVar.Prop_Gen_VideoCodec) ? "MotionJpeg" : GlobalVar.Prop_Gen_VideoCodec;
                        int width = (int)Math.Round(myscreen.Bounds.Width * myfactor);
                        int height = (int)Math.Round(myscreen.Bounds.Height * myfactor);
                        // An empty setting falls back to "MotionJpeg". Any other value selects
                        // X264, and both branches otherwise pass identical arguments.
                        if (VideoCodec.Equals("MotionJpeg"))
                        {   // Codec is old and image quality is low, but the size of the video is not very large
                            lstRecorders.Add(new Recorder(filename, CodecIds.MotionJpeg, 70, -1,
                                                          SupportedWaveFormat.WAVE_FORMAT_44M16, false, 64,
                                                          width, height,
                                                          myscreen.Bounds.X, myscreen.Bounds.Y,
                                                          indscreen, myfactor));
                        }
                        else
                        {
                            lstRecorders.Add(new Recorder(filename, CodecIds.X264, 70, -1, 
                                                          SupportedWaveFormat.WAVE_FORMAT_44M16, false, 64,
                                                          width, height, 
                                                          myscreen.Bounds.X, myscreen.Bounds.Y,
                                                          indscreen, myfactor));
                        }
                        // The index follows Screen.AllScreens order, so index 0 is whichever
                        // screen that array lists first.
                        indscreen++;
                    }

                }
                else
                {
                    // 70 is a good quality setting. You can use lower settings to lower the file size further.
                    recNew = new Recorder(GlobalVar.Glb_CaptVideo, CodecIds.MotionJpeg, 70, -1,
                        SupportedWaveFormat.WAVE_FORMAT_44M16, false, 64);
                }
            }

            // PassAudio becomes true if at least one Win32_SoundDevice reports
            // ConfigManagerErrorCode 0, the WMI code for a device working properly. With no sound
            // devices it stays false.
            bool PassAudio = false;
            string query = "SELECT Caption, ConfigManagerErrorCode FROM Win32_SoundDevice";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                foreach (ManagementObject queryObj in collection)
                {
                    string errorCode = (queryObj["ConfigManagerErrorCode"].ToString());
                    if (errorCode.Equals("0"))
                    {
                        PassAudio = true;
                    }
                }
            }

            // Audio starts only when the box is checked and WMI found a working device. Otherwise
            // no audio file is written, and MergeAudioAndVideo later returns false because the
            // file is missing.
            if (ckAudio.Checked & PassAudio)
            {   // Start audio capture
                AudioStart();
            }

            // From here the checkboxes are locked, so btnStop_Click sees the same Video, Audio and
            // All-screens choices that were used to start.
            dtStart = System.DateTime.Now;
            timer1.Enabled = true;
            ckVideo.Enabled = false;
            ckAudio.Enabled = false;
            ckAllScreen.Enabled = false;
            btnRec.Enabled = false;
            btnStop.Enabled = true; // Activate stop button
        }

        // Records the output of the first active playback device
        private void AudioStart()
        {
            // The SoundPlayer is created once and reused, loading img\dummy.wav relative to the
            // current directory. WASAPI loopback delivers no data while nothing plays, so a
            // looping sound keeps the device producing samples.
            if (sp == null)
            {
                sp = new System.Media.SoundPlayer("img\\dummy.wav");
            }
            // The loop starts before any device check and keeps playing after an early return or
            // failure, until AudioStop stops it.
            sp.PlayLooping();

            try
            {
                var enumerator = new MMDeviceEnumerator();
                // Only active render (output) endpoints are listed. The first in enumeration order
                // is used, which need not be the default device.
                var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                if (devices == null || devices.Count == 0)
                {
                    OLog.Log(LogTarget.File, "WARNING: No active audio output device found. Audio capture skipped (possibly RDP with audio redirected).", false);
                    System.Windows.Forms.MessageBox.Show(
                        "No active audio output device found.\n\n" +
                        "If you are connected via Remote Desktop,\nDownload and install (on Remote PC): Virtual Audio Cable (VAC) Lite, https://audio-cable.example/en/download.htm\n" +
                        "select 'Play on local computer' in Remote Audio settings to allow sound capture.",
                        "Audio Capture Unavailable",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    // Returning here leaves CaptureInstance and RecordedAudioWriter null, so
                    // AudioStop skips capture cleanup and no audio file exists.
                    return;
                }

                CaptureInstance = new WasapiLoopbackCapture(devices[0]);
                // The writer takes the capture's own wave format, so samples are stored without
                // conversion. The WAV header is completed only when the writer is disposed.
                RecordedAudioWriter = new WaveFileWriter(GlobalVar.Glb_CaptAudio, CaptureInstance.WaveFormat);

                // EventHandler for DataAvailable to actually write incoming audio stream data
                CaptureInstance.DataAvailable += (object s, WaveInEventArgs a) =>
                {
                    try
                    {
                        RecordedAudioWriter.Write(a.Buffer, 0, a.BytesRecorded);
                    }
                    catch (Exception exWrite)
                    {
                        OLog.Log(LogTarget.File, "ERROR: Audio write error: " + exWrite.Message, false);
                    }
                };

                // This handler and AudioStop can both clean up, so every step null-checks and
                // resets the field, and whichever runs second finds nothing left to dispose.
                CaptureInstance.RecordingStopped += (object s, NAudio.Wave.StoppedEventArgs a) =>
                {
                    try
                    {
                        if (RecordedAudioWriter != null)
                        {
                            RecordedAudioWriter.Dispose();
                            RecordedAudioWriter = null;
                        }
                        if (CaptureInstance != null)
                        {
                            CaptureInstance.Dispose();
                            CaptureInstance = null;
                        }
                    }
                    catch (Exception exDispose)
                    {
                        OLog.Log(LogTarget.File, "ERROR: Audio cleanup error: " + exDispose.Message, false);
                    }
                };

                // Recording begins here. DataAvailable writes start only after the handlers above
                // are attached.
                CaptureInstance.StartRecording();
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: AudioStart error: " + ex.Message, false);
                System.Windows.Forms.MessageBox.Show(
                    "Audio capture could not be started.\n\nReason: " + ex.Message +
                    "\n\nIf you are using Remote Desktop, enable 'Play on remote computer' in the Remote Audio settings.",
                    "Audio Capture Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                // On any failure, whatever was created is released and nulled, so a later
                // AudioStop finds nothing half-open.
                if (RecordedAudioWriter != null) { RecordedAudioWriter.Dispose(); RecordedAudioWriter = null; }
                if (CaptureInstance != null) { CaptureInstance.Dispose(); CaptureInstance = null; }
            }
        }

        //------------------------------------------
        private void AudioStop()
        {
            try
            {
                if (CaptureInstance != null)
                {
                    try
                    {
                        // StopRecording is requested only while actually capturing. Errors are
                        // logged and the code still goes on to waiting and disposal.
                        if (CaptureInstance.CaptureState == CaptureState.Capturing)
                            CaptureInstance.StopRecording();
                    }
                    catch (Exception exStop)
                    {
                        OLog.Log(LogTarget.File, "ERROR: Error while stopping capture: " + exStop.Message, false);
                    }

                    // Wait until capture stopped
                    while (CaptureInstance != null && CaptureInstance.CaptureState != CaptureState.Stopped)
                    {
                        Application.DoEvents();
                    }

                    try
                    {
                        // The null-conditional call covers the case where RecordingStopped already
                        // disposed and cleared the capture.
                        CaptureInstance?.Dispose();
                        CaptureInstance = null;
                    }
                    catch (Exception exDispCap)
                    {
                        OLog.Log(LogTarget.File, "ERROR: Error disposing CaptureInstance: " + exDispCap.Message, false);
                    }
                }

                // The writer is closed only after capture has stopped, so no DataAvailable write
                // reaches a disposed writer. Disposing it finalizes the WAV header.
                if (RecordedAudioWriter != null)
                {
                    try
                    {
                        RecordedAudioWriter.Dispose();
                        RecordedAudioWriter = null;
                    }
                    catch (Exception exDispW)
                    {
                        OLog.Log(LogTarget.File, "ERROR: Error disposing RecordedAudioWriter: " + exDispW.Message, false);
                    }
                }
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: AudioStop general error: " + ex.Message, false);
            }

            // The looping sound is stopped even when capture cleanup failed, because these errors
            // are caught above.
            if (sp != null)
            {
                try
                {
                    sp.Stop();
                }
                catch (Exception spEx)
                {
                    OLog.Log(LogTarget.File, "ERROR: Error stopping sound player: " + spEx.Message, false);
                }
            }
        }

        //----------------------------------------------------------------------
        public void btnStop_Click(object sender, EventArgs e)
        {
            // AudioStop runs whenever Audio is checked, even if capture never started. Its null
            // checks make that a no-op apart from stopping the sound player.
            if (ckAudio.Checked)
            {   // Stop audio capture
                AudioStop();
            }

            if (ckVideo.Checked)
            {   // Stop video capture
                // The recorders released follow the All-screens choice made at start, which cannot
                // have changed because the checkbox was disabled.
                if (ckAllScreen.Checked)
                {
                    for (int ind = 0; ind < lstRecorders.Count; ind++)
                        lstRecorders[ind].Dispose();
                }
                else recNew.Dispose();
            }
            btnRec.Enabled = true;
            ckVideo.Enabled = true;
            ckAudio.Enabled = true;
            ckAllScreen.Enabled = true;
            btnStop.Enabled = false;
            timer1.Enabled = false;
        }

        //----------------------------------------------------------------------
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The "hh" format is the hours component only, so a recording longer than 24 hours
            // wraps. For example, 25 hours shows as 01:00:00.
            lblStatus.Text = System.DateTime.Now.Subtract(dtStart).ToString(@"hh\:mm\:ss");
        }
        #endregion Events


        #region Methods

        //----------------------------------------------------------------------
        public bool MergeAudioAndVideo()
        {
            // Merges the default capture paths only when both Video and Audio are checked and both
            // files exist. True means ffmpeg was launched, not that it succeeded.
            if (ckVideo.Checked)
            {
                if (ckAudio.Checked)
                {
                    // For merge Video and Audio
                    if (File.Exists(GlobalVar.Glb_CaptVideo) && File.Exists(GlobalVar.Glb_CaptAudio))
                    {
                        FFMPEG_MergeVideoAndAudio(GlobalVar.Glb_CaptVideo, GlobalVar.Glb_CaptAudio, GlobalVar.Glb_CaptVideoAndAudioAVI);
                        return true;
                    }
                }
            }
            return false;
        }

        //----------------------------------------------------------------------
        public bool MergeAudioAndVideo(string FileVideo, string FileAudio, string FileVideoAndAudio)
        {
            // Same checks as the parameterless overload, applied to caller-supplied paths.
            if (ckVideo.Checked)
            {
                if (ckAudio.Checked)
                {
                    // For merge Video and Audio
                    if (File.Exists(FileVideo) && File.Exists(FileAudio))
                    {
                        FFMPEG_MergeVideoAndAudio(FileVideo, FileAudio, FileVideoAndAudio);
                        return true;
                    }
                }
            }
            return false;
        }        
        //----------------------------------------------------------------------
        public static void FFMPEG_MergeVideoAndAudio(string InputPathVideo, string InputPathAudio, string OutputPath)
        {
            // The old output is deleted up front. If an input is missing, the method ends with no
            // output file at all.
            if (File.Exists(OutputPath)) { File.Delete(OutputPath); }
            if (File.Exists(InputPathVideo) && File.Exists(InputPathAudio))
            {   // Exists files for merge
                // The script switches to the current directory, and "cd /d" also changes the
                // drive, so ffmpeg.exe is found there. Paths are quoted, so spaces in them work.
                string currentDir = Directory.GetCurrentDirectory() + @"\";

                string commandSet = "cd /d \"{0}\"\r\n";
                // The video stream is taken from the first input and the audio from the second.
                // "-c copy" keeps the video as is, while the later "-c:a pcm_s16le" re-encodes the
                // audio so the adelay filter can shift both channels 500 ms later. "-y" overwrites
                // the output.
                commandSet += "ffmpeg.exe -i \"{1}\" -i \"{2}\" -map 0:v -map 1:a -c copy -y -af \"adelay=500|500\" -c:a pcm_s16le \"{3}\"";
                commandSet = String.Format(commandSet, currentDir, InputPathVideo, InputPathAudio, OutputPath);

                UtilWin.ExecuteCommandBat(commandSet);
            }
        }

        //----------------------------------------------------------------------
        public static void FFMPEG_AviToMp4(string InputPathAVI, string OutputPathMP4)
        {
            if (File.Exists(OutputPathMP4)) { File.Delete(OutputPathMP4); }
            if (File.Exists(InputPathAVI))
            {   // Exists file for convert
                string currentDir = Directory.GetCurrentDirectory() + @"\";

                string commandSet = "cd /d \"{0}\"\r\n";
                // Re-encodes the video with libx264 at CRF 19, where lower means higher quality,
                // and copies the audio stream unchanged.
                commandSet += "ffmpeg.exe -i \"{1}\" -c:v libx264 -crf 19 -c:a copy \"{2}\"";
                commandSet = String.Format(commandSet, currentDir, InputPathAVI, OutputPathMP4);

                UtilWin.ExecuteCommandBat(commandSet);
            }
        }

        //----------------------------------------------------------------------
        public static void FFMPEG_AviToMov(string InputPathAVI, string OutputPathMov)
        {
            if (File.Exists(OutputPathMov)) { File.Delete(OutputPathMov); }
            if (File.Exists(InputPathAVI))
            {   // Exists file for convert
                string currentDir = Directory.GetCurrentDirectory() + @"\";

                string commandSet = "cd /d \"{0}\"\r\n";
                // The same conversion as FFMPEG_AviToMp4 but without -crf, so libx264 uses its
                // default quality setting.
                commandSet += "ffmpeg.exe -i \"{1}\" -c:v libx264 -c:a copy \"{2}\"";
                commandSet = String.Format(commandSet, currentDir, InputPathAVI, OutputPathMov);

                UtilWin.ExecuteCommandBat(commandSet);
            }
        }
        #endregion Methods
        #region Code Generated by Microsoft

        //----------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            // components owns imageList1 and timer1, so they are released together with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //----------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRecorder));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.ckVideo = new System.Windows.Forms.CheckBox();
            this.ckAudio = new System.Windows.Forms.CheckBox();
            this.btnRec = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.ckAllScreen = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Record_512.png");
            this.imageList1.Images.SetKeyName(1, "Stop_512.png");
            // 
            // timer1
            // 
            this.timer1.Interval = 950;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ckVideo
            // 
            this.ckVideo.AutoSize = true;
            this.ckVideo.Checked = true;
            this.ckVideo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckVideo.Location = new System.Drawing.Point(12, 15);
            this.ckVideo.Name = "ckVideo";
            this.ckVideo.Size = new System.Drawing.Size(69, 25);
            this.ckVideo.TabIndex = 4;
            this.ckVideo.Text = "Video";
            this.ckVideo.UseVisualStyleBackColor = true;
            // 
            // ckAudio
            // 
            this.ckAudio.AutoSize = true;
            this.ckAudio.Checked = true;
            this.ckAudio.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckAudio.Location = new System.Drawing.Point(149, 15);
            this.ckAudio.Name = "ckAudio";
            this.ckAudio.Size = new System.Drawing.Size(70, 25);
            this.ckAudio.TabIndex = 5;
            this.ckAudio.Text = "Audio";
            this.ckAudio.UseVisualStyleBackColor = true;
            // 
            // btnRec
            // 
            this.btnRec.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRec.ImageIndex = 0;
            this.btnRec.ImageList = this.imageList1;
            this.btnRec.Location = new System.Drawing.Point(12, 68);
            this.btnRec.Name = "btnRec";
            this.btnRec.Size = new System.Drawing.Size(131, 47);
            this.btnRec.TabIndex = 7;
            this.btnRec.Text = "Record";
            this.btnRec.UseVisualStyleBackColor = true;
            this.btnRec.Click += new System.EventHandler(this.btnRec_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStop.ImageIndex = 1;
            this.btnStop.ImageList = this.imageList1;
            this.btnStop.Location = new System.Drawing.Point(149, 68);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(132, 47);
            this.btnStop.TabIndex = 8;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 131);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(19, 21);
            this.lblStatus.TabIndex = 6;
            this.lblStatus.Text = "...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ckAllScreen
            // 
            this.ckAllScreen.AutoSize = true;
            this.ckAllScreen.Checked = true;
            this.ckAllScreen.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckAllScreen.Location = new System.Drawing.Point(266, 15);
            this.ckAllScreen.Name = "ckAllScreen";
            this.ckAllScreen.Size = new System.Drawing.Size(103, 25);
            this.ckAllScreen.TabIndex = 9;
            this.ckAllScreen.Text = "All screens";
            this.ckAllScreen.UseVisualStyleBackColor = true;
            // 
            // FormRecorder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 161);
            this.Controls.Add(this.ckAllScreen);
            this.Controls.Add(this.ckVideo);
            this.Controls.Add(this.ckAudio);
            this.Controls.Add(this.btnRec);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblStatus);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "FormRecorder";
            this.Text = "Recorder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormRecorder_FormClosing);
            this.Shown += new System.EventHandler(this.FormRecorder_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        //----------------------------------------------------------------------
        #endregion Code Generated by Microsoft
    }
}
