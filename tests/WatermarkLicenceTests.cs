/*
 * Tests network time retrieval, the watermark window and the licence window. NtpResponder answers
 * UDP requests on a loopback port with the fixed dtNtp; GetNetworkTime is checked against it
 * directly, then the watermark reads it through settings saved with FormSettings, and capture
 * start and stop copy it into the hash log. The licence test points the service at an unreachable
 * address and checks every request is refused and the licence file untouched.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    public class WatermarkLicenceTests
    {
        /// <summary>
        /// Kept in UTC with 250 ms so the fraction part of the NTP timestamp is exercised.
        /// </summary>
        private static readonly DateTime dtNtp = new DateTime(2031, 3, 4, 5, 6, 7, 250, DateTimeKind.Utc);

        /// <summary>
        /// An NTP server on this machine answering every request with dtNtp as transmit time.
        /// </summary>
        private sealed class NtpResponder : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free loopback port, read back in the constructor.
            /// </summary>
            private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public int iPort;
            /// <summary>
            /// Written on the responder's thread and read by the test once GetNetworkTime has
            /// returned.
            /// </summary>
            public byte[] bLastRequest;

            public NtpResponder()
            {
                iPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                Task.Run(() =>
                {
                    while (true)
                    {
                        IPEndPoint ep = null;
                        byte[] bReq;
                        // Receive throws once Dispose closes the socket, which ends the loop.
                        try { bReq = udp.Receive(ref ep); } catch { return; }
                        bLastRequest = bReq;
                        // NTP timestamps count from 1900-01-01 UTC as whole seconds plus a 32-bit
                        // fraction; for 0.25 s the fraction is 0.25 × 2^32 = 1073741824 =
                        // 0x40000000.
                        double dSec = (dtNtp - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                        uint iSec = (uint)Math.Floor(dSec);
                        uint iFrac = (uint)((dSec - iSec) * 4294967296d);
                        byte[] bAns = new byte[48];
                        bAns[0] = 0x1C; // version 3, server mode
                        // The transmit timestamp sits in bytes 40–47, big-endian, seconds then
                        // fraction; all other fields stay zero.
                        bAns[40] = (byte)(iSec >> 24); bAns[41] = (byte)(iSec >> 16); bAns[42] = (byte)(iSec >> 8); bAns[43] = (byte)iSec;
                        bAns[44] = (byte)(iFrac >> 24); bAns[45] = (byte)(iFrac >> 16); bAns[46] = (byte)(iFrac >> 8); bAns[47] = (byte)iFrac;
                        udp.Send(bAns, bAns.Length, ep);
                    }
                });
            }

            public void Dispose()
            {
                udp.Close();
            }
        }

        /// <summary>
        /// Binds a port and releases it, so nothing listens there afterwards; used as a server that
        /// never answers.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void NtpAnswerGivesTheTransmitTimeInLocalTime()
        {
            using (NtpResponder ntp = new NtpResponder())
            {
                DateTime dt = UtilWeb.GetNetworkTime("127.0.0.1", ntp.iPort);
                // Exact equality in local time means the conversion and the milliseconds must both
                // survive.
                Assert.Equal(dtNtp.ToLocalTime(), dt);
                Assert.Equal(48, ntp.bLastRequest.Length);
                // The client must send a full 48-byte packet with this leading byte.
                Assert.Equal(0x1B, ntp.bLastRequest[0]);
            }
            // An empty host yields default(DateTime) rather than an exception.
            Assert.Equal(default(DateTime), UtilWeb.GetNetworkTime(string.Empty));
        }

        /// <summary>
        /// Fills FormSettings' private controls by field name and calls its save handler as the
        /// button would; the form is shown and messages pumped first so the controls are loaded.
        /// </summary>
        private static void SaveWatermarkSettings(int iPort, string sColor)
        {
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                TestEnv.Field<TextBox>(frm, "txtWtm_NtpServer_").Text = "127.0.0.1";
                TestEnv.Field<TextBox>(frm, "txtWtm_NtpPort_").Text = iPort.ToString();
                TestEnv.Field<TextBox>(frm, "txtWtm_Format_").Text = "yyyy-MM-dd HH:mm:ss";
                TestEnv.Field<TextBox>(frm, "txtWtm_Color_").Text = sColor;
                ComboBox cboFont = TestEnv.Field<ComboBox>(frm, "cboWtm_Font_");
                // Picks the last font listed; the test later compares against
                // GlobalVar.Prop_Wtm_Font rather than this item.
                cboFont.SelectedIndex = cboFont.Items.Count - 1;
                TestEnv.Field<ComboBox>(frm, "cboWtm_FontSize_").SelectedItem = 30;
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);
                frm.Close();
            }
        }

        /// <summary>
        /// The watermark as the program opens it (hidden at start, shown by a navigation, hidden
        /// when the browser closes), with the NTP server from the settings; capture start and stop
        /// write its web date into the hash log.
        /// </summary>
        [Fact]
        public void WatermarkShowsTheNtpTimeAndCaptureWritesIt() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            string sCase = "WtmTest_" + Guid.NewGuid().ToString("N");
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", sCase);
            // A window manager, which keeps a topmost window above the others.
            Process wm = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false });
            Thread.Sleep(1000);
            using (NtpResponder ntp = new NtpResponder())
            {
                // Start-up with a server that does not answer.
                SaveWatermarkSettings(FreeUdpPort(), "#00FF00");
                // The screen capture below reads at 100,100, where this places the watermark.
                UtilForm.OpenForm("FormWatermark", 100, 100, false);
                FormWatermark frm = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
                try
                {
                    Assert.False(frm.Visible);
                    Assert.Equal(ColorTranslator.FromHtml("#00FF00"), frm.label1.ForeColor);
                    Assert.Equal(GlobalVar.Prop_Wtm_Font, frm.label1.Font.Name);
                    Assert.Equal(30f, frm.label1.Font.Size);

                    frm.Visible = true;
                    // With no answer the label shows default(DateTime) in the saved format.
                    Assert.True(TestEnv.WaitFor(() => frm.label1.Text == "0001-01-01 00:00:00", 5000), frm.label1.Text);
                    Assert.Equal(default(DateTime), frm.dtWebDate);
                    // Hidden so the next show, after the settings change, is what the test waits
                    // on.
                    frm.Visible = false;

                    // The settings now point at the responder; Save restyles the open watermark.
                    SaveWatermarkSettings(ntp.iPort, "#0000FF");
                    Assert.Equal(ColorTranslator.FromHtml("#0000FF"), frm.label1.ForeColor);
                    frm.Visible = true;
                    DateTime dtLocal = dtNtp.ToLocalTime();
                    // Only the minute is compared, since the label may move on from the fetched
                    // second; dtWebDate must lie within 10 s.
                    Assert.True(TestEnv.WaitFor(() => frm.label1.Text.StartsWith(dtLocal.ToString("yyyy-MM-dd HH:mm")), 5000), frm.label1.Text);
                    Assert.InRange(frm.dtWebDate, dtLocal, dtLocal.AddSeconds(10));

                    // Shown again, it stays over a maximized window opened after it (where OpenForm put
                    // it: Location may read 0,0 once openbox has framed it).
                    using (Form frmCover = new Form { WindowState = FormWindowState.Maximized, BackColor = Color.White })
                    using (Bitmap bmp = new Bitmap(frm.Width, frm.Height))
                    {
                        frmCover.Show();
                        // Used purely as a 1.5 s wait: the condition is never true.
                        TestEnv.WaitFor(() => false, 1500);
                        using (Graphics g = Graphics.FromImage(bmp)) g.CopyFromScreen(new Point(100, 100), Point.Empty, frm.Size);
                        // Passes if any pixel in the watermark's area has the label colour,
                        // meaning its text drew above the white maximized cover.
                        Assert.Contains(Enumerable.Range(0, bmp.Width * bmp.Height), i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb() == frm.label1.ForeColor.ToArgb());
                    }

                    // Capture start and stop.
                    GlobalWeb.sParamCase = sCase;
                    GlobalWeb.sParamCaseDesc = "Watermark test";
                    GlobalWeb.sParamInvestigator = "Tester";
                    // Sets both serial values to the same string.
                    UtilLic.pSerial = UtilLic.pSerialFile = "TESTSERIAL";
                    // Reset begins a capture; the start line reaches sStrFileHash asynchronously,
                    // hence the wait.
                    GlobalWeb.Reset();
                    Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start Web Date: "), 5000), GlobalWeb.sStrFileHash);
                    string sStart = GlobalWeb.sStrFileHash.Split(new[] { "\r\n" }, StringSplitOptions.None).Single(l => l.StartsWith("Start Web Date: "));
                    // 16 is the length of "Start Web Date: "; the lower bound allows a second
                    // below dtLocal in case the written time drops its fraction.
                    Assert.InRange(DateTime.Parse(sStart.Substring(16)), dtLocal.AddSeconds(-1), dtLocal.AddSeconds(10));
                    // The logged text must agree with the capture's recorded start within a
                    // second.
                    Assert.Equal(GlobalWeb.MyCapt.dtWebCaptureStart, DateTime.Parse(sStart.Substring(16)), TimeSpan.FromSeconds(1));

                    using (FormBrowserBase fb = new FormBrowserBase())
                    {
                        // StopCapture on a throwaway browser form writes the stop line into the
                        // file at sCurrentFileHash.
                        fb.StopCapture();
                    }
                    string sHashLog = File.ReadAllText(GlobalWeb.sCurrentFileHash);
                    string sStop = sHashLog.Split(new[] { "\r\n" }, StringSplitOptions.None).Single(l => l.StartsWith("Stop Web Date: "));
                    // 15 is the length of "Stop Web Date: "; the window is wider because time has
                    // passed since the start.
                    Assert.InRange(DateTime.Parse(sStop.Substring(15)), dtLocal.AddSeconds(-1), dtLocal.AddSeconds(20));
                    Assert.Equal(GlobalWeb.MyCapt.dtWebCaptureEnd, DateTime.Parse(sStop.Substring(15)), TimeSpan.FromSeconds(1));
                }
                finally
                {
                    // The form is gone before StopCapture's end, which would close its splash.
                    UtilForm.IsFormOpen("FormSplash")?.Close();
                    frm.Close();
                    // Removes the case folder the capture created under the user's documents.
                    if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
                    wm.Kill();
                }
            }
        });

        /// <summary>
        /// The licence window as the License button opens it, with the licence service out of
        /// reach: every request ends refused and the window says so.
        /// </summary>
        [Fact]
        public void LicenceWindowShowsStatusAndEveryRequestIsRefused() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            string sOldService = GlobalVar.Glb_WebSiteService;
            // A loopback port the test expects to refuse, so every service call fails.
            GlobalVar.Glb_WebSiteService = "http://127.0.0.1:9/WebService.asmx";
            try
            {
                // Init must finish and the serial file must exist before the window is opened.
                Task tInit = UtilLic.Init();
                Assert.True(TestEnv.WaitFor(() => tInit.IsCompleted, 10000));
                Assert.True(TestEnv.WaitFor(() => File.Exists(UtilLic.sFileSerial), 10000));
                // Snapshot compared at the end: refused requests must leave the licence file
                // unchanged.
                string sLicFile = File.ReadAllText(UtilLic.sFile);

                using (FormMain frmMain = new FormMain())
                {
                    // The main form is disposed at once; the licence window it opened stays and is
                    // found by name below.
                    TestEnv.Call(frmMain, "btnLicense_Click", frmMain, EventArgs.Empty);
                }
                FormLicense frm = (FormLicense)UtilForm.IsFormOpen("FormLicense");
                try
                {
                    Label lblStatus = TestEnv.Field<Label>(frm, "lblStatus");
                    Label lblMessage = TestEnv.Field<Label>(frm, "lblMessage");
                    Assert.True(TestEnv.WaitFor(() => lblStatus.Text.StartsWith("License is not Active"), 5000), lblStatus.Text);
                    Assert.Equal(UtilLic.pSerial, TestEnv.Field<TextBox>(frm, "txtSerial").Text);

                    TestEnv.Field<TextBox>(frm, "txtUser").Text = "investigator@test";
                    // An empty password is rejected with an immediate message, so it is asserted
                    // without waiting.
                    TestEnv.Field<TextBox>(frm, "txtPassword").Text = string.Empty;
                    TestEnv.Call(frm, "btnLogin_Click", frm, EventArgs.Empty);
                    Assert.Equal("Enter user and password.", lblMessage.Text);

                    TestEnv.Field<TextBox>(frm, "txtPassword").Text = "secret";
                    TestEnv.Call(frm, "btnLogin_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => lblMessage.Text.StartsWith("Login refused"), 10000), lblMessage.Text);

                    TestEnv.Call(frm, "btnRequestActivation_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => lblMessage.Text.StartsWith("Activation refused"), 10000), lblMessage.Text);

                    // A whitespace-only key counts as empty.
                    TestEnv.Field<TextBox>(frm, "txtKey").Text = "  ";
                    TestEnv.Call(frm, "btnActivateKey_Click", frm, EventArgs.Empty);
                    Assert.Equal("Enter the activation key.", lblMessage.Text);

                    TestEnv.Field<TextBox>(frm, "txtKey").Text = "AAAA-BBBB-CCCC";
                    TestEnv.Call(frm, "btnActivateKey_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => lblMessage.Text.StartsWith("Key refused"), 10000), lblMessage.Text);
                    // The button must be enabled again after the refusal.
                    Assert.True(TestEnv.WaitFor(() => TestEnv.Field<Button>(frm, "btnActivateKey").Enabled, 5000));

                    Assert.False(UtilLic.Active);
                    Assert.StartsWith("License is not Active", lblStatus.Text);
                    Assert.Equal(sLicFile, File.ReadAllText(UtilLic.sFile));
                }
                finally
                {
                    frm.Close();
                }
            }
            finally
            {
                GlobalVar.Glb_WebSiteService = sOldService;
            }
        });
    }
}
