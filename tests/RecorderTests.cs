using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    public class RecorderTests
    {
        /// <summary>
        /// "codec_name,codec_type" of each stream, as ffprobe reports them.
        /// </summary>
        private static string[] Probe(string sFile)
        {
            return TestEnv.Run("ffprobe", "-v error -show_entries stream=codec_name,codec_type -of csv=p=0 \"" + sFile + "\"")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
        }

        /// <summary>
        /// Seconds to the end of the last packet of the first stream of a kind ("v" or "a").
        /// </summary>
        private static double Length(string sFile, string sKind)
        {
            string sLast = TestEnv.Run("ffprobe", "-v error -select_streams " + sKind + ":0 -show_entries packet=pts_time,duration_time -of csv=p=0 \"" + sFile + "\"")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Last().Trim();
            return sLast.Split(',').Sum(s => double.Parse(s, CultureInfo.InvariantCulture));
        }

        private static string Md5Hex(string sFile)
        {
            return string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(sFile)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// A 3 s Motion-JPEG AVI and a 3 s WAV, as the recorder leaves them in ForVideo.
        /// </summary>
        private static void MakeVideoAndAudio(string sDir, out string sVideo, out string sAudio)
        {
            Directory.CreateDirectory(Path.Combine(sDir, "ForVideo"));
            TestEnv.Run("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=size=320x240:rate=10 -t 3 -c:v mjpeg -y \"" + Path.Combine(sDir, "ForVideo", "ForVideo.avi") + "\"");
            TestEnv.Run("ffmpeg", "-nostdin -v error -f lavfi -i sine=frequency=440:sample_rate=44100 -t 3 -c:a pcm_s16le -y \"" + Path.Combine(sDir, "ForVideo", "ForAudio.wav") + "\"");
            sVideo = sDir + "\\ForVideo\\ForVideo.avi";
            sAudio = sDir + "\\ForVideo\\ForAudio.wav";
        }

        private static FormRecorder OpenRecorder()
        {
            UtilForm.OpenForm("FormRecorder", 100, 50, false);
            return (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
        }

        /// <summary>
        /// A browser capture with the recorder open (as StartNavigation opens it): audio can't
        /// start here and says so in its box; at stop the screen video lands in ForVideo as AVI and
        /// MOV, each with its hash line in Log_ForBrowser_.
        /// </summary>
        [Fact]
        public void BrowserCaptureWithTheRecorderOpenFilesTheVideoWithItsHashLines() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            Directory.CreateDirectory(Path.Combine(sDir, "img"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "img", "dummy.wav"), Path.Combine(sDir, "img", "dummy.wav"));
            string sCase = "RecTest_" + Guid.NewGuid().ToString("N");
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", sCase);
            GlobalWeb.sParamCase = sCase;
            GlobalWeb.sParamCaseDesc = "Recorder test";
            GlobalWeb.sParamInvestigator = "Tester";
            GlobalVar.Prop_Gen_AviToMov = "True";
            GlobalVar.Prop_Gen_DelAvi = "False";
            string sSerial = UtilLic.pSerial;
            bool bActive = UtilLic.Active;
            UtilLic.pSerial = string.Empty;
            UtilLic.Active = true;
            FormRecorder fr = OpenRecorder();
            try
            {
                using (DialogDriver driver = new DialogDriver(f => { if (TestEnv.MessageBoxText(f) == null) return false; f.DialogResult = DialogResult.OK; return true; }))
                using (FormBrowserBase fb = new FormBrowserBase())
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    TestEnv.Call(fb, "btnCaptureStart_Click", fb, EventArgs.Empty);
                    // The recorder starts once the capture's folders and hash text are ready.
                    Assert.True(TestEnv.WaitFor(() => TestEnv.Field<Button>(fr, "btnStop").Enabled, 10000));
                    Assert.Contains(driver.lstSeen, s => s.StartsWith("Audio capture could not be started."));

                    fb.StopCapture();
                    string sJson = GlobalWeb.sCurrentFolderCase + "\\" + sCase + ".json";
                    Assert.True(TestEnv.WaitFor(() => File.Exists(sJson) && UtilForm.IsFormOpen("FormSplash") == null, 60000));
                    double dElapsed = sw.Elapsed.TotalSeconds;

                    string sAvi = Path.Combine(sCaseDir, GlobalWeb.sCurrentDateTime, "ForVideo", "ForVideo.avi");
                    string sMov = Path.ChangeExtension(sAvi, ".mov");
                    Assert.False(File.Exists(GlobalVar.Glb_CaptVideo));
                    Assert.False(File.Exists(Path.Combine(sCaseDir, GlobalWeb.sCurrentDateTime, "ForVideo", "ForAudio.wav")));
                    Assert.Equal(new[] { "mjpeg,video" }, Probe(sAvi));
                    // StopCapture holds the MD5 on screen for 2 s before it stops the recorder.
                    Assert.InRange(Length(sAvi, "v"), 2.0, dElapsed);
                    Assert.Equal(new[] { "h264,video" }, Probe(sMov));

                    string sLog = File.ReadAllText(GlobalWeb.sCurrentFileLog);
                    Assert.Contains(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.mov, MD5=" + Md5Hex(sMov), sLog);
                    Assert.Contains(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi, MD5=" + Md5Hex(sAvi), sLog);
                    Assert.False(TestEnv.Field<Button>(fr, "btnStop").Enabled);
                }
            }
            finally
            {
                UtilLic.pSerial = sSerial;
                UtilLic.Active = bActive;
                UtilForm.CloseForm("FormRecorder");
                if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            }
        });

        /// <summary>
        /// The merge as StopCapture asks the open recorder for it, with the settings' manual
        /// delay: the audio enters 500 ms late, so its stream is 500 ms longer than the WAV.
        /// </summary>
        [Fact]
        public void MergeWithTheManualDelayGivesVideoAndDelayedAudio() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            MakeVideoAndAudio(sDir, out string sVideo, out string sAudio);
            GlobalVar.Prop_Gen_MergeManualDelay = "500";
            FormRecorder fr = OpenRecorder();
            try
            {
                Assert.True(fr.MergeAudioAndVideo(sVideo, sAudio, GlobalVar.Glb_CaptVideoAndAudioAVI));
            }
            finally
            {
                UtilForm.CloseForm("FormRecorder");
            }
            string sMerged = Path.Combine(sDir, GlobalVar.Glb_CaptVideoAndAudioAVI);
            Assert.Equal(new[] { "mjpeg,video", "pcm_s16le,audio" }, Probe(sMerged));
            Assert.InRange(Length(sMerged, "v"), 2.95, 3.05);
            Assert.InRange(Length(sMerged, "a"), 3.45, 3.55);
        });

        /// <summary>
        /// The correction is the manual delay less the measured offset (video start minus audio
        /// start): audio that started before the video loses that head (atrim), and a result
        /// within 20 ms copies it as it is.
        /// </summary>
        [Fact]
        public void MergeCorrectionIsTheManualDelayLessTheMeasuredOffset() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            MakeVideoAndAudio(sDir, out string sVideo, out string sAudio);
            string sOut = sDir + "\\ForVideo\\ForVideoAndAudio.avi";

            GlobalVar.Prop_Gen_MergeManualDelay = "0";
            FormRecorder.FFMPEG_MergeVideoAndAudio(sVideo, sAudio, sOut, 300);
            Assert.InRange(Length(Path.Combine(sDir, "ForVideo", "ForVideoAndAudio.avi"), "a"), 2.65, 2.75);

            GlobalVar.Prop_Gen_MergeManualDelay = "290";
            FormRecorder.FFMPEG_MergeVideoAndAudio(sVideo, sAudio, sOut, 300);
            Assert.InRange(Length(Path.Combine(sDir, "ForVideo", "ForVideoAndAudio.avi"), "a"), 2.95, 3.05);
        });

        /// <summary>
        /// The settings list MotionJpeg and the VCM codecs found (none here); a codec setting
        /// carried over from Windows still records, as Motion-JPEG.
        /// </summary>
        [Fact]
        public void CodecListShowsMotionJpegAndTheVcmCodecsAndAnyOtherCodecRecordsMotionJpeg() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                string[] sItems = TestEnv.Field<ComboBox>(frm, "cboGen_VideoCodec_").Items.Cast<object>().Select(o => o.ToString()).ToArray();
                string[] sExpected = new[] { "MotionJpeg" }.Concat(SharpAvi.Codecs.Mpeg4VcmVideoEncoder.GetAvailableCodecs().Select(c => c.Name)).ToArray();
                Assert.Equal(sExpected, sItems);
                frm.Close();
            }

            GlobalVar.Prop_Gen_VideoCodec = "x264vfw - H.264/MPEG-4 AVC codec";
            double dElapsed;
            FormRecorder fr = OpenRecorder();
            try
            {
                TestEnv.Field<CheckBox>(fr, "ckAudio").Checked = false;
                Stopwatch sw = Stopwatch.StartNew();
                fr.btnRec_Click(fr, EventArgs.Empty);
                Assert.True(TestEnv.Field<Button>(fr, "btnStop").Enabled);
                // The screens' choice stays as recorded until the stop.
                Assert.False(TestEnv.Field<CheckBox>(fr, "ckAllScreen").Enabled);
                TestEnv.WaitFor(() => false, 1000);
                fr.btnStop_Click(fr, EventArgs.Empty);
                dElapsed = sw.Elapsed.TotalSeconds;
            }
            finally
            {
                UtilForm.CloseForm("FormRecorder");
            }
            string sVideo = Path.Combine(sDir, GlobalVar.Glb_CaptVideo);
            Assert.Equal(new[] { "mjpeg,video" }, Probe(sVideo));
            Assert.InRange(Length(sVideo, "v"), 0.9, dElapsed + 0.1);

            // Closed while recording, the recorder closes its video file.
            fr = OpenRecorder();
            TestEnv.Field<CheckBox>(fr, "ckAudio").Checked = false;
            fr.btnRec_Click(fr, EventArgs.Empty);
            TestEnv.WaitFor(() => false, 1000);
            UtilForm.CloseForm("FormRecorder");
            Assert.InRange(Length(sVideo, "v"), 0.9, 3.0);
        });
    }
}
