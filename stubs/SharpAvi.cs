// Stand-in for SharpAvi and its sample Recorder (SharpAvi.Sample), which cannot be had here.
// Compile surface only: no VCM codecs exist on Linux, and the Recorder records nothing yet
// (a later step makes it write an MJPEG AVI of the screen).
using System;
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
        public string Name { get; set; }
    }

    public static class Mpeg4VcmVideoEncoder
    {
        // Windows VCM codecs (x264vfw and the like) do not exist here.
        public static CodecInfo[] GetAvailableCodecs()
        {
            return new CodecInfo[0];
        }
    }
}

namespace SharpAvi.Sample
{
    public class Recorder : IDisposable
    {
        public event Action FirstVideoFrameCaptured;

        // Whole primary screen.
        public Recorder(string fileName, FourCC codec, int quality, int audioSourceIndex, SupportedWaveFormat audioWaveFormat, bool encodeAudio, int audioBitRate)
        {
        }

        // One monitor. monitorInfo is the project's PhysicalMonitorInfo (global namespace, main
        // assembly); this assembly cannot name that type, so it is taken as object and its X, Y,
        // Width, Height, ScreenIndex and DpiScale properties are to be read by name.
        public Recorder(string fileName, FourCC codec, int quality, int audioSourceIndex, SupportedWaveFormat audioWaveFormat, bool encodeAudio, int audioBitRate, object monitorInfo)
        {
        }

        // An explicit rectangle of screen screenIndex.
        public Recorder(string fileName, FourCC codec, int quality, int audioSourceIndex, SupportedWaveFormat audioWaveFormat, bool encodeAudio, int audioBitRate, int width, int height, int x, int y, int screenIndex, double scale)
        {
        }

        public void Dispose()
        {
        }
    }
}
