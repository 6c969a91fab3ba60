/*
 * Records the screen and the system's playback sound into separate files, then has ffmpeg merge or
 * convert them. btnRec_Click clears old outputs, restarts a shared Stopwatch and starts one
 * Recorder per screen (or one for the primary screen) plus WASAPI loopback capture; btnStop_Click
 * stops audio first, disposes the recorders and turns the two measured start times into an
 * audio/video offset. The audio callback pads the WAV file with silence whenever the clock runs
 * ahead of the bytes written, so the audio length follows the clock. MergeAudioAndVideo is meant
 * to run after a stop, because it reads the offset and the checkbox states that the stop leaves
 * behind.
 */
#region usings
using System;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Forms;
using NAudio.Wave;
using SharpAvi;
using NAudio.CoreAudioApi;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
#endregion
namespace ForBrowser
{
    public partial class FormRecorder : FormBase
    {
        [DllImport("user32.dll")]
        static extern uint GetDpiForWindow(IntPtr hwnd);
        /// <summary>
        /// Recorder for the primary screen when "All screens" is off; btnStop_Click disposes it in
        /// that case.
        /// </summary>
        SharpAvi.Sample.Recorder recNew;
        #region variables
        /// <summary>
        /// One recorder per screen when "All screens" is on, in Screen.AllScreens order; emptied at
        /// the start of each such recording.
        /// </summary>
        List<SharpAvi.Sample.Recorder> lstRecorders = new List<SharpAvi.Sample.Recorder>();
        /// <summary>
        /// WAV writer for the loopback audio; guarded by audioWriteLock and set to null by
        /// CleanupAudio, which the capture callback checks before every write.
        /// </summary>
        private WaveFileWriter RecordedAudioWriter = null;
        private WasapiLoopbackCapture CaptureInstance = null;
        /// <summary>
        /// Set while CleanupAudio runs, so the capture callback drops buffers that arrive during
        /// stop and a nested CleanupAudio call returns at once.
        /// </summary>
        private bool audioStopping = false;
        /// <summary>
        /// Offsets whose magnitude is at most this many milliseconds are merged without any audio
        /// delay or trim.
        /// </summary>
        private const long AV_SYNC_THRESHOLD_MS = 20;
        private DateTime dtStart;
        private System.Media.SoundPlayer sp;
        /// <summary>
        /// Shared time base for both streams: video and audio start times and the silence padding
        /// are all measured against this one clock.
        /// </summary>
        System.Diagnostics.Stopwatch recordingClock = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// -1 means no first video frame was reported yet; set once by the FirstVideoFrameCaptured
        /// handler.
        /// </summary>
        private long videoStartMs = -1;
        /// <summary>
        /// -1 means no audio buffer has arrived yet; the first DataAvailable call sets it to the
        /// estimated start of that buffer's data.
        /// </summary>
        private long audioStartMs = -1;
        /// <summary>
        /// Video start minus audio start, in ms; a positive value means audio began earlier. Left
        /// at 0 when either start time is missing.
        /// </summary>
        private long audioVideoOffsetMs = 0;
        /// <summary>
        /// Bytes written to the WAV file so far, real audio plus padded silence; compared with the
        /// clock to find gaps.
        /// </summary>
        private long audioBytesWritten = 0;
        /// <summary>
        /// Serializes the capture callback against CompleteAudioTimeline, so the byte count and the
        /// writer change together.
        /// </summary>
        private readonly object audioWriteLock = new object();
        /// <summary>
        /// Gaps up to 150 ms are left alone; only a larger shortfall between clock time and written
        /// bytes gets silence.
        /// </summary>
        private const int AUDIO_GAP_TOLERANCE_MS = 150;
        #endregion
        public FormRecorder()
        {
            InitializeComponent();
        }             
        private void FormRecorder_Shown(object sender, EventArgs e)
        {
            FormSettingsLoad(this);
            SetForm(this);
        }
        private void FormRecorder_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A recording still running is stopped, so its video files are closed too.
            if (btnStop.Enabled)
                btnStop_Click(this, EventArgs.Empty);
            // Audio cleanup errors are only logged, so the settings save below still runs.
            try
            {
                CleanupAudio();
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: FormRecorder closing audio cleanup: " + ex.Message, false);
            }
            FormSettingsSave(this);
        }
        #region buttons        
        
        public void btnRec_Click(object sender, EventArgs e)
        {
            // Outputs from an earlier run are deleted first, so the existence checks in the merge
            // methods only see files from this run.
            if (File.Exists(GlobalVar.Glb_CaptVideo))
               File.Delete(GlobalVar.Glb_CaptVideo);

            // The extra-screen list still holds the previous run's paths here; it is cleared
            // further down only when all screens are recorded.
            for (int i = 0; i < GlobalVar.Glb_CaptVideoExtraScreen.Count; i++)
            {
                if (File.Exists(GlobalVar.Glb_CaptVideoExtraScreen[i]))
                    File.Delete(GlobalVar.Glb_CaptVideoExtraScreen[i]);
            }

            if (File.Exists(GlobalVar.Glb_CaptAudio))
                File.Delete(GlobalVar.Glb_CaptAudio);

            if (File.Exists(GlobalVar.Glb_CaptVideoAndAudioAVI))
                File.Delete(GlobalVar.Glb_CaptVideoAndAudioAVI);

            // Reset then Start puts the clock at zero, and the -1 markers let the first video
            // frame and the first audio buffer each record their own start.
            recordingClock.Reset();
            videoStartMs = -1;
            audioStartMs = -1;
            audioBytesWritten = 0;
            recordingClock.Start();

            if (ckVideo.Checked)
            {
                // An empty codec setting falls back to MotionJpeg. Any other value selects X264,
                // for all screens and for the primary one.
                string strCodec = string.IsNullOrEmpty(GlobalVar.Prop_Gen_VideoCodec) ? "MotionJpeg" : GlobalVar.Prop_Gen_VideoCodec;
                if (ckAllScreen.Checked)
                {
                    // A fresh list per run; the old recorders were disposed by btnStop_Click.
                    lstRecorders.Clear();
                    GlobalVar.Glb_CaptVideoExtraScreen.Clear();

                    int index = 0;
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        // A screen whose monitor info can't be read gets no recorder, but index
                        // still advances, so the file suffixes keep matching the screen positions.
                        PhysicalMonitorInfo info = UtilWin.GetPhysicalMonitorInfo(index);
                        if (info == null)
                        {
                            OLog.Log(LogTarget.File, "WARN: Unable to get monitor info - " + string.Format("Screen={0}", index), false);
                            index++;
                            continue;
                        }

                        if (GlobalVar.Glb_DebugLog)
                            OLog.Log(LogTarget.File, "DEBUG: DPI - Screen=" + index + ", DpiScale=" + info.DpiScale.ToString("F2") + ", DPI=" + info.Dpi.ToString("F0") + string.Format(",DeviceName={0}, Width={1}, Height={2}, X={3}, Y={4}, IsPrimary={5}", info.DeviceName, info.Width, info.Height, info.X, info.Y, info.IsPrimary), false);

                        string outputPath = GlobalVar.Glb_CaptVideo;
                        // Screen 0 writes to the base path; every other screen gets a suffixed
                        // copy, e.g. "capt.avi" becomes "capt_2.avi" for index 2, and that path is
                        // listed for deletion on the next run.
                        if (!index.Equals(0))
                        {
                            outputPath = GlobalVar.Glb_CaptVideo.Replace(".avi", "_" + index + ".avi");
                            GlobalVar.Glb_CaptVideoExtraScreen.Add(outputPath);
                        }

                        if (File.Exists(outputPath))
                            File.Delete(outputPath);

                        SharpAvi.Sample.Recorder recNew;
                        if (strCodec.Equals("MotionJpeg"))
                            recNew = new SharpAvi.Sample.Recorder(outputPath, SharpAvi.CodecIds.MotionJpeg, 70, -1, NAudio.Wave.SupportedWaveFormat.WAVE_FORMAT_44M16, false, 64, info);
                        else
                            recNew = new SharpAvi.Sample.Recorder(outputPath, SharpAvi.CodecIds.X264, 70, -1, NAudio.Wave.SupportedWaveFormat.WAVE_FORMAT_44M16, false, 64, info);

                        // Only the recorder for index 0 reports its first frame, so videoStartMs
                        // belongs to that screen's file, the one MergeAudioAndVideo uses.
                        if (index == 0)
                        {
                            recNew.FirstVideoFrameCaptured += () =>
                            {
                                // The check keeps the first report; later calls leave the value
                                // alone.
                                if (videoStartMs < 0)
                                    videoStartMs = recordingClock.ElapsedMilliseconds;
                            };
                        }

                        lstRecorders.Add(recNew);
                        ++index;
                    }
                }
                else
                {
                    Screen[] screens = Screen.AllScreens;
                    int primaryScreenIndex = -1;
                    PhysicalMonitorInfo info;

                    // The first screen with Primary set is used; its position in Screen.AllScreens
                    // is the index passed to GetPhysicalMonitorInfo.
                    for (int i = 0; i < screens.Length; i++)
                    {
                        if (screens[i].Primary)
                        {
                            primaryScreenIndex = i;
                            break;
                        }
                    }

                    if (primaryScreenIndex < 0)
                    {
                        OLog.Log(LogTarget.File, "WARN: Primary screen not found", false);
                        return;
                    }

                    info = UtilWin.GetPhysicalMonitorInfo( primaryScreenIndex);
                    if (info == null)
                    {
                        OLog.Log(LogTarget.File, string.Format("WARN: Unable to get physical monitor info for screen {0}", primaryScreenIndex), false);
                        return;
                    }

                    // The codec choice is the same as in the all-screens branch, written as one
                    // conditional expression.
                    recNew =  new SharpAvi.Sample.Recorder(GlobalVar.Glb_CaptVideo, strCodec.Equals("MotionJpeg") ? SharpAvi.CodecIds.MotionJpeg : SharpAvi.CodecIds.X264, 70, -1, NAudio.Wave.SupportedWaveFormat.WAVE_FORMAT_44M16, false, 64,info);
                    recNew.FirstVideoFrameCaptured += () =>
                    {
                        if (videoStartMs < 0)
                            videoStartMs = recordingClock.ElapsedMilliseconds;
                    };
                }
            }

            // Sound devices are queried through WMI; a device counts when its
            // ConfigManagerErrorCode is 0, the Win32 code for a working device.
            bool audioCrdFound = false;
            try
            {
                string WMIQuery = "SELECT Caption, ConfigManagerErrorCode FROM Win32_SoundDevice";
                using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(WMIQuery))
                using (ManagementObjectCollection audioCrds = managementObjectSearcher.Get())
                {
                    foreach (ManagementObject soundDevice in audioCrds)
                    {                
                        if (soundDevice["ConfigManagerErrorCode"].ToString().Equals("0"))
                            audioCrdFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Without WMI the sound devices can't be listed; AudioStart then finds out itself.
                OLog.Log(LogTarget.File, "WARN: Sound devices not listed: " + ex.Message, false);
                audioCrdFound = true;
            }
            // The non-short-circuit & evaluates both sides; since both are plain bools the result
            // equals &&.
            if (ckAudio.Checked & audioCrdFound)
                AudioStart();

            // dtStart is wall-clock time for the status label only; sync calculations use
            // recordingClock.
            dtStart = System.DateTime.Now;
            timer1.Enabled = true;

            // The checkboxes are locked while recording, so btnStop_Click sees the same Video,
            // Audio and All-screens choices that started it and stops the right things.
            ckVideo.Enabled = false;
            ckAudio.Enabled = false;
            ckAllScreen.Enabled = false;
            btnRec.Enabled = false;
            btnStop.Enabled = true;
        }
        #endregion

        #region AudioVideo
        /// <summary>
        /// Sets up WASAPI loopback capture on the first active render endpoint and writes what it
        /// hears to Glb_CaptAudio. Any earlier capture is closed first; failures are logged,
        /// resources are released and the user is told with a message box, so a recording can still
        /// go on without audio.
        /// </summary>
        private void AudioStart()
        {
            // Releases any writer or capture from a previous run before new ones are created on
            // the same file path.
            CleanupAudio();

            if (sp == null)
                sp = new System.Media.SoundPlayer(Path.Combine("img", "dummy.wav"));
            // A looping sound is played for the whole recording, so the loopback device keeps
            // delivering buffers even when nothing else is audible. That device is Windows' own;
            // elsewhere the player's loop would never end.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                sp.PlayLooping();

            try
            {
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                // Only active render endpoints are listed; the first in enumeration order is
                // captured.
                MMDeviceCollection mmDevices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                if (mmDevices == null || mmDevices.Count == 0)
                {
                    OLog.Log(LogTarget.File, "WARN: No active audio output device found. Audio capture skipped.", false);
                    // With no device to capture, the looping sound is stopped and disposed here,
                    // since nothing else would stop it.
                    StopDummySound();
                    System.Windows.Forms.MessageBox.Show(
                        "No active audio output device found.\n\n" +
                        "If you are connected via Remote Desktop,\n" +
                        "Download and install (on Remote PC): Virtual Audio Cable (VAC) Lite, https://vac.muzychenko.net/en/download.htm\n" +
                        "select 'Play on local computer' in Remote Audio settings to allow sound capture.",
                        "Audio Capture Unavailable",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                CaptureInstance = new WasapiLoopbackCapture(mmDevices[0]);
                // The WAV file takes the capture's own format, so buffers can be written as they
                // arrive without conversion.
                RecordedAudioWriter = new NAudio.Wave.WaveFileWriter(GlobalVar.Glb_CaptAudio, CaptureInstance.WaveFormat);
                CaptureInstance.DataAvailable += (object s, NAudio.Wave.WaveInEventArgs a) =>
                {
                    try
                    {
                        // This early check skips the lock when stopping; the same check is
                        // repeated inside the lock because the stop path may change the state in
                        // between.
                        if (audioStopping)
                            return;

                        if (RecordedAudioWriter == null)
                            return;

                        if (a.BytesRecorded <= 0)
                            return;

                        lock (audioWriteLock)
                        {
                            if (audioStopping || RecordedAudioWriter == null)
                                return;

                            long nowMs = recordingClock.ElapsedMilliseconds;
                            NAudio.Wave.WaveFormat fmt = CaptureInstance.WaveFormat;
                            int bytesPerSec = fmt.AverageBytesPerSecond;
                            int blockAlign = fmt.BlockAlign;

                            // Duration of this buffer from its size, e.g. 3840 bytes at 384000
                            // bytes/s is 10 ms.
                            double bufferDurationMs = a.BytesRecorded * 1000.0 / bytesPerSec;
                            if (audioStartMs < 0)
                            {
                                // The buffer ended about now, so its data began one buffer-length
                                // earlier; e.g. a first call at 510 ms with a 10 ms buffer gives
                                // an audio start of 500 ms, clamped to 0 if negative.
                                long estimatedDataStartMs = nowMs - (long)Math.Round(bufferDurationMs);
                                if (estimatedDataStartMs < 0)
                                    estimatedDataStartMs = 0;
                                audioStartMs = estimatedDataStartMs;
                                audioBytesWritten = 0;
                                if (GlobalVar.Glb_DebugLog)
                                    OLog.Log(LogTarget.File, "DEBUG: AUDIO TIMELINE - First buffer callback=" + nowMs + " ms, BufferDuration=" + bufferDurationMs.ToString("F2") + " ms, EstimatedAudioStart=" + audioStartMs + " ms, Bytes=" + a.BytesRecorded + ", Format=" + CaptureInstance.WaveFormat, false);
                            }

                            // Works out where this buffer should begin in the file: e.g. a call at
                            // 1010 ms with start 500 ms and a 10 ms buffer gives 500 ms, which is
                            // 192000 bytes at 384000 bytes/s.
                            double elapsedFromAudioStartMs = nowMs - audioStartMs;
                            double audioBufferStartMs = Math.Max(0.0, elapsedFromAudioStartMs - bufferDurationMs);
                            long expectedBytes = (long)(audioBufferStartMs * bytesPerSec / 1000.0);
                            expectedBytes = AlignDown(expectedBytes, blockAlign);
                            // The difference between where the buffer should begin and what is
                            // written is the audio lost to missing callbacks; e.g. 192000 expected
                            // minus 3840 written leaves 188160 bytes.
                            long lostBytes = expectedBytes - audioBytesWritten;
                            long toleranceBytes = (long)(AUDIO_GAP_TOLERANCE_MS * bytesPerSec / 1000.0);
                            toleranceBytes = AlignDown(toleranceBytes, blockAlign);

                            // 150 ms at 384000 bytes/s is 57600 bytes, so the 188160-byte
                            // shortfall above would be filled with about 490 ms of silence before
                            // this buffer.
                            if (lostBytes > toleranceBytes)
                            {
                                lostBytes = AlignDown(lostBytes, blockAlign);
                                WriteAudioSilence(RecordedAudioWriter, lostBytes, blockAlign);
                                audioBytesWritten += lostBytes;
                                if (GlobalVar.Glb_DebugLog)
                                    OLog.Log(LogTarget.File, "DEBUG: AUDIO GAP - inserted " + ((lostBytes * 1000.0 / bytesPerSec)).ToString("F0") + " ms silence. Elapsed=" + elapsedFromAudioStartMs.ToString("F0") + " ms", false);
                            }

                            // The real data is always written after any padding, and the count
                            // includes it so the next gap check starts from here.
                            RecordedAudioWriter.Write(a.Buffer, 0, a.BytesRecorded);
                            audioBytesWritten += a.BytesRecorded;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the buffer dropped rather than thrown, so a failed
                        // write doesn't escape the capture event.
                        OLog.Log(LogTarget.File, "ERROR: Audio write error: " + ex.Message, false);
                    }
                };

                // Only logs a capture error that ended recording; the resources are released in
                // CleanupAudio.
                CaptureInstance.RecordingStopped += (object s, NAudio.Wave.StoppedEventArgs a) =>
                {
                    try
                    {
                        if (a.Exception != null)
                        {
                            OLog.Log(LogTarget.File, "ERROR: Audio RecordingStopped: " + a.Exception.Message, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        OLog.Log(LogTarget.File, "ERROR: RecordingStopped handler: " + ex.Message, false);
                    }
                };

                // From here buffers arrive through DataAvailable until StopRecording is called.
                CaptureInstance.StartRecording();
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: AudioStart error: " + ex.Message, false);
                CleanupAudio();
                System.Windows.Forms.MessageBox.Show(
                    "Audio capture could not be started.\n\nReason: " + ex.Message
                    + "\n\nIf you are using Remote Desktop, enable 'Play on remote computer' in the Remote Audio settings.",
                    "Audio Capture Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rounds down to a whole number of sample frames, e.g. 10 with blockAlign 4 gives 8; a
        /// blockAlign of 0 or less leaves the value as is. A negative value moves toward zero, e.g.
        /// -10 gives -8.
        /// </summary>
        private static long AlignDown(long value, int blockAlign)
        {
            if (blockAlign <= 0)
                return value;
            return value - (value % blockAlign);
        }

        /// <summary>
        /// Writes zero bytes in chunks of at most 8192, each cut to a multiple of blockAlign, e.g.
        /// 8190 for blockAlign 6. When less than one block is left the chunk becomes 0 and the loop
        /// ends, so that remainder is not written.
        /// </summary>
        private static void WriteAudioSilence(NAudio.Wave.WaveFileWriter writer, long bytesToWrite, int blockAlign)
        {
            if (writer == null || bytesToWrite <= 0)
                return;

            // Zero bytes are silence in the PCM and float sample formats that WASAPI capture
            // delivers.
            byte[] silence = new byte[8192];
            while (bytesToWrite > 0)
            {
                int chunk = (int)Math.Min(silence.Length, bytesToWrite);
                if (blockAlign > 1)
                {
                    chunk = chunk - (chunk % blockAlign);
                }
                if (chunk <= 0)
                    return;

                writer.Write(silence, 0, chunk);
                bytesToWrite -= chunk;
            }
        }
        /// <summary>
        /// Pads the file to the clock's length first, then stops and closes capture, so the final
        /// silence lands in the file before the writer is disposed. Errors are logged; the sound
        /// player is stopped either way.
        /// </summary>
        private void AudioStop()
        {
            try
            {
                CompleteAudioTimeline();
                CleanupAudio();
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: AudioStop general error: " + ex.Message, false);
            }

            if (sp != null)
            {
                try
                {
                    sp.Stop();
                }
                catch (Exception ex)
                {
                    OLog.Log(LogTarget.File, "ERROR: Error stopping sound player: " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Adds trailing silence when the last buffers arrived well before the stop, so the WAV
        /// length matches the time from audio start to now. Does nothing if capture never produced
        /// a buffer, i.e. audioStartMs is still -1.
        /// </summary>
        private void CompleteAudioTimeline()
        {
            try
            {
                lock (audioWriteLock)
                {
                    if (RecordedAudioWriter == null)
                        return;
                    if (CaptureInstance == null)
                        return;
                    if (audioStartMs < 0)
                        return;

                    NAudio.Wave.WaveFormat fmt = CaptureInstance.WaveFormat;
                    int bytesPerSec = fmt.AverageBytesPerSecond;
                    int blockAlign = fmt.BlockAlign;
                    long clockElapsed = recordingClock.ElapsedMilliseconds;
                    // Counted from the estimated audio start, not from the clock's zero, matching
                    // the gap check in the capture callback.
                    long elapsed = clockElapsed - audioStartMs;

                    if (elapsed <= 0)
                        return;

                    // e.g. 30000 ms elapsed at 384000 bytes/s expects 11520000 bytes; any
                    // shortfall over 150 ms becomes trailing silence.
                    long expectedBytes = (long)(elapsed * bytesPerSec / 1000.0);
                    expectedBytes = AlignDown(expectedBytes, blockAlign);
                    long lostBytes = expectedBytes - audioBytesWritten;
                    long toleranceBytes = (long)(AUDIO_GAP_TOLERANCE_MS * bytesPerSec / 1000.0);
                    toleranceBytes = AlignDown(toleranceBytes, blockAlign);

                    if (lostBytes > toleranceBytes)
                    {
                        WriteAudioSilence(RecordedAudioWriter, lostBytes, blockAlign);
                        audioBytesWritten += lostBytes;
                        if (GlobalVar.Glb_DebugLog)
                            OLog.Log(LogTarget.File, "WARNING: AUDIO FINAL GAP - inserted " + ((lostBytes * 1000.0 / bytesPerSec)).ToString("F0") + " ms silence", false);
                    }

                    double audioDurationSec = (double)audioBytesWritten / bytesPerSec;
                    if (GlobalVar.Glb_DebugLog)
                        OLog.Log(LogTarget.File, "AUDIO STATS - Bytes=" + audioBytesWritten + ", Duration=" + audioDurationSec.ToString("F3") + "s, ClockDuration=" + (elapsed / 1000.0).ToString("F3") + "s", false);
                }
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: CompleteAudioTimeline: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Stops and disposes the looping sound and clears the field, so AudioStart builds a new
        /// player next time.
        /// </summary>
        private void StopDummySound()
        {
            if (sp != null)
            {
                try
                {
                    sp.Stop();
                }
                catch (Exception ex)
                {
                    OLog.Log(LogTarget.File, "ERROR: Error stopping sound player: " + ex.Message, false);
                }
                try
                {
                    sp.Dispose();
                }
                catch { }
                sp = null;
            }
        }

        /// <summary>
        /// Stops and disposes the capture, closes the WAV file and stops the looping sound, in that
        /// order. Each step has its own try, so one failure doesn't leave later resources open. The
        /// flag blocks re-entry and the capture callback, and the finally clears it so a later
        /// AudioStart can run.
        /// </summary>
        private void CleanupAudio()
        {
            if (audioStopping)
                return;

            audioStopping = true;
            try
            {
                if (CaptureInstance != null)
                {
                    try
                    {
                        // StopRecording is only called while capture is running; calling it in any
                        // other state is skipped.
                        if (CaptureInstance.CaptureState == CaptureState.Capturing)
                        {
                            CaptureInstance.StopRecording();
                        }
                    }
                    catch (Exception ex)
                    {
                        OLog.Log(LogTarget.File, "ERROR: CleanupAudio StopRecording: " + ex.Message, false);
                    }
                    try
                    {
                        CaptureInstance.Dispose();
                    }
                    catch (Exception ex)
                    {
                        OLog.Log(LogTarget.File, "ERROR: CleanupAudio CaptureInstance.Dispose: " + ex.Message, false);
                    }
                    CaptureInstance = null;
                }

                if (RecordedAudioWriter != null)
                {
                    try
                    {
                        // Disposing the writer completes the WAV file so other programs such as
                        // ffmpeg can read it.
                        RecordedAudioWriter.Dispose();
                    }
                    catch (Exception ex)
                    {
                        OLog.Log(LogTarget.File, "ERROR: CleanupAudio RecordedAudioWriter.Dispose: " + ex.Message, false);
                    }
                    RecordedAudioWriter = null;
                }

                StopDummySound();
            }
            finally
            {
                audioStopping = false;
            }
        }
        /// <summary>
        /// Audio is stopped before video, and only the part the checkboxes selected is stopped;
        /// they were locked at start, so they match what is running.
        /// </summary>
        public void btnStop_Click(object sender, EventArgs e)
        {
            if (ckAudio.Checked)
                AudioStop();

            if (ckVideo.Checked)
            {
                if (ckAllScreen.Checked)
                {
                    for (int i = 0; i < lstRecorders.Count; i++)
                        lstRecorders[i].Dispose();
                }
                else
                    recNew.Dispose();
            }

            // The clock stops after the streams are closed; the start times used below were taken
            // while it ran.
            recordingClock.Stop();
            audioVideoOffsetMs = 0;
            
            // The offset is only computed when both streams reported a start; e.g. video 300 ms
            // and audio 120 ms give 180 ms, meaning 180 ms of audio head before the first frame.
            if (videoStartMs >= 0 && audioStartMs >= 0)
            {
                audioVideoOffsetMs = videoStartMs - audioStartMs;
                if (GlobalVar.Glb_DebugLog)
                    OLog.Log(LogTarget.File, "INFO: AV SYNC - Video start: " + videoStartMs + " ms, Audio start: " + audioStartMs + " ms, Offset: " + audioVideoOffsetMs + " ms", false);
            }
            btnRec.Enabled = true;
            ckVideo.Enabled = true;
            ckAudio.Enabled = true;
            ckAllScreen.Enabled = true;
            btnStop.Enabled = false;
            timer1.Enabled = false;            
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Shows elapsed time as hours, minutes and seconds; a recording over 24 hours drops
            // the days part, since the format has no day field.
            lblStatus.Text = DateTime.Now.Subtract(dtStart).ToString("hh\\:mm\\:ss");
        }

        /// <summary>
        /// Merges the default video and audio files using the offset from the last stop. Returns
        /// false, with no ffmpeg run, unless both Video and Audio are checked and both files exist.
        /// </summary>
        public bool MergeAudioAndVideo()
        {
            if (ckVideo.Checked && ckAudio.Checked)
            {
                if (File.Exists(GlobalVar.Glb_CaptVideo) && File.Exists(GlobalVar.Glb_CaptAudio))
                {
                    FFMPEG_MergeVideoAndAudio(GlobalVar.Glb_CaptVideo, GlobalVar.Glb_CaptAudio, GlobalVar.Glb_CaptVideoAndAudioAVI, audioVideoOffsetMs);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same as the parameterless overload, but with caller-given paths; the offset is still the
        /// one measured for the last recording.
        /// </summary>
        public bool MergeAudioAndVideo(string FileVideo, string FileAudio, string FileVideoAndAudio)
        {
            if (ckVideo.Checked && ckAudio.Checked)
            {
                if (File.Exists(FileVideo) && File.Exists(FileAudio))
                {
                    FFMPEG_MergeVideoAndAudio(FileVideo, FileAudio, FileVideoAndAudio, audioVideoOffsetMs);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a two-line batch text, a change to the working directory and one ffmpeg command,
        /// and runs it through UtilWin.ExecuteCommandBat. The video stream is copied unchanged; the
        /// audio is re-encoded as 16-bit PCM and delayed, trimmed or left as is depending on the
        /// corrected offset. Any old output is deleted first, and nothing runs if either input is
        /// missing.
        /// </summary>
        public static void FFMPEG_MergeVideoAndAudio(string InputPathVideo, string InputPathAudio, string OutputPath, long audioVideoOffsetMs)
        {
            if (File.Exists(OutputPath))
                File.Delete(OutputPath);

            if (File.Exists(InputPathVideo) && File.Exists(InputPathAudio))
            {
                // ffmpeg.exe is started from the process's current directory; the trailing
                // backslash keeps the path well formed.
                string currentDir = Directory.GetCurrentDirectory() + @"\";

                // cd /d changes the drive as well as the folder, in case the current directory is
                // on a different drive.
                string strCmdText = @"cd /d ""{0}""" + "\r\n";

                long manualDelayMs = 0;
                long.TryParse(GlobalVar.Prop_Gen_MergeManualDelay, out manualDelayMs);

                // The measured offset (video start minus audio start: the audio's extra head) is
                // taken from the manual delay from settings. Text that does not parse counts as 0.
                long finalOffsetMs = manualDelayMs - audioVideoOffsetMs;

                // Within 20 ms either way, e.g. an offset of -15, the audio is muxed as recorded.
                if (Math.Abs(finalOffsetMs) <= AV_SYNC_THRESHOLD_MS)
                {
                    strCmdText += @"ffmpeg.exe -i ""{1}"" -i ""{2}"" -map 0:v:0 -map 1:a:0 -c:v copy -c:a pcm_s16le -y ""{3}""";
                }
                else if (finalOffsetMs > 0)
                {
                    // A positive value means audio must start later: e.g. manual delay 250 and
                    // measured offset 180 give 70, so adelay pads 70 ms of silence before every
                    // channel, as all=1 applies it to each.
                    strCmdText += @"ffmpeg.exe -i ""{1}"" -i ""{2}"" -map 0:v:0 -map 1:a:0 -c:v copy -af ""adelay=" + finalOffsetMs.ToString() + @":all=1"" -c:a pcm_s16le -y ""{3}""";
                }
                else
                {
                    // A negative value means audio has an extra head: e.g. manual 0 and measured
                    // 180 give -180, so atrim cuts the first 0.180 s and asetpts moves the rest
                    // back to start at zero.
                    long absOffset = Math.Abs(finalOffsetMs);
                    // The invariant culture keeps a dot as the decimal separator, which ffmpeg
                    // expects, whatever the system locale.
                    string strAbsOffsetSec = (absOffset / 1000.0).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                    strCmdText += @"ffmpeg.exe -i ""{1}"" -i ""{2}"" -map 0:v:0 -map 1:a:0 -c:v copy -af ""atrim=start=" + strAbsOffsetSec + @",asetpts=PTS-STARTPTS"" -c:a pcm_s16le -y ""{3}""";
                }

                // Fills {0} to {3}; the filter text added above contains no braces, so
                // string.Format leaves it unchanged.
                strCmdText = string.Format(strCmdText, currentDir, InputPathVideo, InputPathAudio, OutputPath);

                if (GlobalVar.Glb_DebugLog)
                {
                    OLog.Log(LogTarget.File, "AV SYNC automatic offset: " + audioVideoOffsetMs.ToString() + " ms", false);
                    OLog.Log(LogTarget.File, "AV SYNC manual compensation: " + manualDelayMs.ToString() + " ms", false);
                    OLog.Log(LogTarget.File, "AV SYNC final correction: " + finalOffsetMs.ToString() + " ms", false);
                    OLog.Log(LogTarget.File, "FFMPEG CMD: " + strCmdText, false);
                }

                UtilWin.ExecuteCommandBat(strCmdText);
            }
        }
        /// <summary>
        /// Re-encodes an AVI to MP4 with x264 at CRF 19 and copies the audio as is; an old output
        /// is deleted first, and nothing runs if the input is missing.
        /// </summary>
        public static void FFMPEG_AviToMp4(string InputPathAVI, string OutputPathMP4)
        {
            if (File.Exists(OutputPathMP4))
                File.Delete(OutputPathMP4);

            if (File.Exists(InputPathAVI))
            {
                string currentDir = Directory.GetCurrentDirectory() + @"\";

                string strCmdText = @"cd /d ""{0}""" + "\r\n";
                strCmdText += @"ffmpeg.exe -i ""{1}"" -c:v libx264 -crf 19 -c:a copy ""{2}""";
                strCmdText = string.Format(strCmdText, currentDir, InputPathAVI, OutputPathMP4);
                UtilWin.ExecuteCommandBat(strCmdText);
            }
        }
        /// <summary>
        /// Same as FFMPEG_AviToMp4 but writes the given MOV path and uses x264's default quality,
        /// as no CRF is passed.
        /// </summary>
        public static void FFMPEG_AviToMov(string InputPathAVI, string OutputPathMov)
        {
            if (File.Exists(OutputPathMov))
                File.Delete(OutputPathMov);

            if (File.Exists(InputPathAVI))
            {
                string currentDir = Directory.GetCurrentDirectory() + @"\";

                string strCmdText = @"cd /d ""{0}""" + "\r\n";
                strCmdText += @"ffmpeg.exe -i ""{1}"" -c:v libx264 -c:a copy ""{2}""";
                strCmdText = string.Format(strCmdText, currentDir, InputPathAVI, OutputPathMov);
                UtilWin.ExecuteCommandBat(strCmdText);
            }
        }
        #endregion
    }
}
