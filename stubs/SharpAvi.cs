// Stand-in for SharpAvi and its sample Recorder (SharpAvi.Sample), which cannot be had here.
// The Recorder grabs the screen area it is given (CopyFromScreen) at 10 frames a second, encodes
// each frame as JPEG and hands the frames to ffmpeg, which writes them unchanged into a
// Motion-JPEG AVI. VCM codecs are Windows-only; any codec asked for is recorded as Motion-JPEG.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;

namespace SharpAvi
{
    public struct FourCC
    {
        private readonly string value;

        public FourCC(string value)
        {
            this.value = value;
        }

        public FourCC(uint value)
        {
            this.value = new string(new[] { (char)(value & 0xFF), (char)((value >> 8) & 0xFF), (char)((value >> 16) & 0xFF), (char)(value >> 24) });
        }

        public override string ToString()
        {
            return value ?? string.Empty;
        }
    }

    public static class CodecIds
    {
        public static readonly FourCC MotionJpeg = new FourCC("MJPG");
        public static readonly FourCC X264 = new FourCC("X264");
    }
}

namespace SharpAvi.Codecs
{
    public class CodecInfo
    {
        public CodecInfo()
        {
        }

        public CodecInfo(FourCC codec, string name)
        {
            Codec = codec;
            Name = name;
        }

        public FourCC Codec { get; set; }
        public string Name { get; set; }
    }

    public static class Mpeg4VcmVideoEncoder
    {
        private const uint ICTYPE_VIDEO = 0x63646976; // "vidc"
        private const uint ICMODE_QUERY = 4;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ICINFO
        {
            public int dwSize;
            public uint fccType;
            public uint fccHandler;
            public int dwFlags;
            public int dwVersion;
            public int dwVersionICM;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szDescription;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szDriver;
        }

        [DllImport("msvfw32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ICInfo(uint fccType, uint fccHandler, ref ICINFO lpicinfo);

        [DllImport("msvfw32.dll")]
        private static extern IntPtr ICOpen(uint fccType, uint fccHandler, uint wMode);

        [DllImport("msvfw32.dll", CharSet = CharSet.Unicode)]
        private static extern int ICGetInfo(IntPtr hic, ref ICINFO lpicinfo, int cb);

        [DllImport("msvfw32.dll")]
        private static extern int ICClose(IntPtr hic);

        // The VCM compressors installed (x264vfw and the like); there are none off Windows.
        public static CodecInfo[] GetAvailableCodecs()
        {
            List<CodecInfo> lstCodecs = new List<CodecInfo>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return lstCodecs.ToArray();

            ICINFO info = new ICINFO { dwSize = Marshal.SizeOf(typeof(ICINFO)) };
            for (uint i = 0; ICInfo(ICTYPE_VIDEO, i, ref info); i++)
            {
                IntPtr hic = ICOpen(info.fccType, info.fccHandler, ICMODE_QUERY);
                if (hic == IntPtr.Zero)
                    continue;
                ICINFO details = new ICINFO { dwSize = info.dwSize };
                if (ICGetInfo(hic, ref details, details.dwSize) != 0)
                    lstCodecs.Add(new CodecInfo(new FourCC(info.fccHandler), details.szDescription));
                ICClose(hic);
            }
            return lstCodecs.ToArray();
        }
    }
}

namespace SharpAvi.Sample
{
    public class Recorder : IDisposable
    {
        private const int iFramesPerSecond = 10;
        // System.Drawing reads the screen through one X connection, which two recorders must not
        // use at the same time.
        private static readonly object oScreenLock = new object();

        private readonly object oLock = new object();
        private readonly ManualResetEvent evStop = new ManualResetEvent(false);
        private Rectangle rArea;
        private int iQuality;
        private Process pWriter;
        private Thread thScreen;
        private Action actFirstFrame;
        private bool bFirstFrame;
        private bool bFirstRaised;
        private bool bDisposed;

        // Raised once, when the first frame is written, or at once for a subscriber that comes
        // after it.
        public event Action FirstVideoFrameCaptured
        {
            add
            {
                bool bRaise;
                lock (oLock)
                {
                    actFirstFrame += value;
                    bRaise = bFirstFrame && !bFirstRaised;
                    if (bRaise)
                        bFirstRaised = true;
                }
                if (bRaise)
                    value();
            }
            remove
            {
                lock (oLock)
                    actFirstFrame -= value;
            }
        }

        // Whole primary screen.
        public Recorder(string fileName, FourCC codec, int quality, int audioSourceIndex, SupportedWaveFormat audioWaveFormat, bool encodeAudio, int audioBitRate)
        {
            Start(fileName, quality, Screen.PrimaryScreen.Bounds);
        }

        // One monitor. monitorInfo is the project's PhysicalMonitorInfo (global namespace, main
        // assembly); this assembly cannot name that type, so it is taken as object and its X, Y,
        // Width and Height properties are read by name.
        public Recorder(string fileName, FourCC codec, int quality, int audioSourceIndex, SupportedWaveFormat audioWaveFormat, bool encodeAudio, int audioBitRate, object monitorInfo)
        {
            Func<string, int> prop = sName => Convert.ToInt32(monitorInfo.GetType().GetProperty(sName).GetValue(monitorInfo, null));
            Start(fileName, quality, new Rectangle(prop("X"), prop("Y"), prop("Width"), prop("Height")));
        }

        // An explicit rectangle of screen screenIndex, width and height already in physical pixels.
        public Recorder(string fileName, FourCC codec, int quality, int audioSourceIndex, SupportedWaveFormat audioWaveFormat, bool encodeAudio, int audioBitRate, int width, int height, int x, int y, int screenIndex, double scale)
        {
            Start(fileName, quality, new Rectangle(x, y, width, height));
        }

        private void Start(string fileName, int quality, Rectangle area)
        {
            rArea = area;
            iQuality = quality;
            bool bWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo psi = new ProcessStartInfo(bWindows ? "ffmpeg.exe" : "ffmpeg", "-v error -f image2pipe -framerate " + iFramesPerSecond + " -c:v mjpeg -i - -c:v copy -y \"" + fileName + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
            pWriter = Process.Start(psi);
            pWriter.ErrorDataReceived += (s, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    Trace.WriteLine("Recorder: " + e.Data);
            };
            pWriter.BeginErrorReadLine();
            thScreen = new Thread(RecordScreen) { IsBackground = true, Name = "Recorder " + fileName };
            thScreen.Start();
        }

        private void RecordScreen()
        {
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters encParams = new EncoderParameters(1);
            encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)iQuality);
            Stopwatch sw = Stopwatch.StartNew();
            long iWritten = 0;
            byte[] bFrame = null;
            Stream sOut = pWriter.StandardInput.BaseStream;
            try
            {
                using (Bitmap bmp = new Bitmap(rArea.Width, rArea.Height))
                using (Graphics g = Graphics.FromImage(bmp))
                using (MemoryStream ms = new MemoryStream())
                {
                    while (!evStop.WaitOne((int)Math.Max(0, iWritten * 1000 / iFramesPerSecond - sw.ElapsedMilliseconds)))
                    {
                        lock (oScreenLock)
                            g.CopyFromScreen(rArea.X, rArea.Y, 0, 0, rArea.Size);
                        ms.SetLength(0);
                        bmp.Save(ms, jpeg, encParams);
                        bFrame = ms.ToArray();
                        // A grab slower than a frame repeats its picture for the frames it
                        // covered, so the video keeps the wall-clock length.
                        iWritten = WriteFrames(sOut, bFrame, iWritten, Math.Max(iWritten + 1, (long)(sw.Elapsed.TotalSeconds * iFramesPerSecond) + 1));
                        RaiseFirstFrame();
                    }
                    // The last picture lasts until the stop.
                    if (bFrame != null)
                        WriteFrames(sOut, bFrame, iWritten, (long)Math.Ceiling(sw.Elapsed.TotalSeconds * iFramesPerSecond));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Recorder: " + ex.Message);
            }
        }

        private static long WriteFrames(Stream sOut, byte[] bFrame, long iWritten, long iDue)
        {
            for (; iWritten < iDue; iWritten++)
                sOut.Write(bFrame, 0, bFrame.Length);
            sOut.Flush();
            return iWritten;
        }

        private void RaiseFirstFrame()
        {
            Action act;
            lock (oLock)
            {
                if (bFirstFrame)
                    return;
                bFirstFrame = true;
                act = actFirstFrame;
                if (act != null)
                    bFirstRaised = true;
            }
            if (act != null)
                act();
        }

        // Returns once the AVI is complete and closed.
        public void Dispose()
        {
            if (bDisposed)
                return;
            bDisposed = true;
            evStop.Set();
            thScreen.Join();
            try
            {
                pWriter.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            pWriter.WaitForExit();
            pWriter.Dispose();
            evStop.Dispose();
        }
    }
}
