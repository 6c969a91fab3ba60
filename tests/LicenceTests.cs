/*
 * Tests the licence check end to end against a local HTTP listener that refuses every licence
 * web-service call. The tests point GlobalVar.Glb_WebSiteService at that listener and run
 * UtilLic's Init, UpdateLicInfo and ReadLicStatus in that order. They then check that the licence
 * stays inactive, that the application is flagged to close, and that the serial file is written
 * encrypted. A second test shows that an unreachable host gives an empty reply from
 * UtilNet.CallWSDL. A third starts the built program under mono beside a window manager and reads
 * its log and console output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ForBrowser.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// A licence service on this machine that refuses every call, recording what it got.
        /// </summary>
        private static HttpListener StartRefusingService(List<string> lstCalls, out string sService)
        {
            // The port is picked at random in 20000–39999, so each run gets a fresh prefix. The
            // service URL built from it ends in WebService.asmx, so the recorded paths can be
            // matched later.
            int iPort = new Random().Next(20000, 40000);
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            http.Start();
            sService = "http://127.0.0.1:" + iPort + "/WebService.asmx";
            // Requests are served on a pool thread so the test can await UtilLic meanwhile. The
            // loop ends when GetContext throws, which happens once the using block disposes the
            // listener.
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { return; }
                    // Each request is kept as method, path and form body, for example "POST
                    // /WebService.asmx/Lic_UpdInfo sParam=...". The list is locked because the
                    // test reads it from another thread.
                    string sBody = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    lock (lstCalls) lstCalls.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + sBody);
                    // Every call gets this same fixed XML string reply whatever method it names,
                    // so registration and update both see a refusal.
                    byte[] b = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">-KO-</string>");
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });
            return http;
        }

        [Fact]
        public async Task RefusedLicenceIsNotActiveAndClosesTheApplication()
        {
            TestEnv.NewWorkDir();
            // No form here: the awaits may go on on any thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var lstCalls = new List<string>();
            // The service address is global, so it is saved here and restored in the finally
            // block, leaving later tests unaffected.
            string sOldService = GlobalVar.Glb_WebSiteService;
            using (HttpListener http = StartRefusingService(lstCalls, out string sService))
            {
                GlobalVar.Glb_WebSiteService = sService;
                try
                {
                    // CloseApplication is cleared first, so the later assertion proves that this
                    // refusal set it rather than an earlier test.
                    UtilLic.CloseApplication = false;
                    await UtilLic.Init();
                    // The serial file may appear after Init returns, so the test polls up to 30
                    // seconds for it before asking for the update.
                    Assert.True(TestEnv.WaitFor(() => File.Exists(UtilLic.sFileSerial), 30000));
                    await UtilLic.UpdateLicInfo();
                    string sStatus = await UtilLic.ReadLicStatus();

                    Assert.False(UtilLic.Active);
                    Assert.StartsWith("License is not Active", sStatus);
                    Assert.True(UtilLic.CloseApplication);
                    Assert.Equal("Error(1)", UtilLic.CloseApplicationTitle);
                    // The licence file holds the machine's serial, encrypted, and reads back.
                    Assert.DoesNotContain(UtilLic.pSerial, File.ReadAllText(UtilLic.sFile));
                    Assert.Equal(UtilLic.pSerial, UtilLic.pSerialFile);
                    lock (lstCalls)
                    {
                        // Both the first registration and the info update must have reached the
                        // service, each posting an sParam form field.
                        Assert.Contains(lstCalls, c => c.StartsWith("POST /WebService.asmx/Lic_DoFirstRegistration sParam="));
                        Assert.Contains(lstCalls, c => c.StartsWith("POST /WebService.asmx/Lic_UpdInfo sParam="));
                    }
                }
                finally
                {
                    GlobalVar.Glb_WebSiteService = sOldService;
                }
            }
        }

        [Fact]
        public void UnreachableServiceGivesEmptyReply()
        {
            TestEnv.NewWorkDir();
            // Nothing is expected to listen on port 9 of the loopback address, so the connection
            // fails and the call returns an empty string instead of throwing.
            string sRet = UtilNet.CallWSDL("http://127.0.0.1:9/WebService.asmx", "Lic_GetInfo", new Dictionary<string, string> { { "sParam", "x" } }, false);
            Assert.Equal(string.Empty, sRet);
        }

        /// <summary>
        /// The whole start as a user runs it: the licence host can't be reached, so the status
        /// label shows the licence text and the program's refusal box waits for OK.
        /// </summary>
        [Fact]
        public void StartShowsTheLicenceRefusal()
        {
            // The program writes one log file per day under Logs in the binaries' folder. Today's
            // file is deleted first, so every line read later comes from this run.
            string sBin = AppDomain.CurrentDomain.BaseDirectory;
            string sLog = Path.Combine(sBin, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + "_Log_ForBrowser.txt");
            if (File.Exists(sLog)) File.Delete(sLog);
            // A window manager is started so the program's dialogs have somewhere to appear. The
            // one-second sleep gives it time to come up.
            Process wm = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false });
            Thread.Sleep(1000);
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(sBin, "ForBrowser.exe") + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetTempPath(), RedirectStandardOutput = true, RedirectStandardError = true };
            // MONO_IOMAP=all makes Mono tolerate case and backslash differences in the paths the
            // program uses.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            System.Text.StringBuilder sbOut = new System.Text.StringBuilder();
            using (Process app = Process.Start(psi))
            {
                app.OutputDataReceived += (o, e) => { lock (sbOut) sbOut.AppendLine(e.Data); };
                app.ErrorDataReceived += (o, e) => { lock (sbOut) sbOut.AppendLine(e.Data); };
                app.BeginOutputReadLine();
                app.BeginErrorReadLine();
                try
                {
                    // Log text and console output are joined, so a message is found wherever the
                    // program wrote it. The same text serves as the failure message.
                    Func<string> newLog = () => (File.Exists(sLog) ? File.ReadAllText(sLog) : string.Empty) + sbOut;
                    // Up to 60 seconds are allowed for the licence update to fail against the
                    // unreachable host.
                    Assert.True(TestEnv.WaitFor(() => newLog().Contains("Lic_UpdInfo: Fail, wrong Response"), 60000), newLog());
                    Assert.Contains("INFO: ForBrowser start", newLog());
                    // The refusal box holds the process until OK: it is still running.
                    Thread.Sleep(1000);
                    Assert.False(app.HasExited, newLog());
                    // Path.Combine returns UtilLic.sFile unchanged if it is absolute; otherwise it
                    // resolves it against the binaries' folder.
                    Assert.True(File.Exists(Path.Combine(sBin, UtilLic.sFile)));
                }
                finally
                {
                    // Both processes are killed here, because the waiting refusal box would
                    // otherwise keep the program running after the test.
                    if (!app.HasExited) app.Kill();
                    wm.Kill();
                }
            }
        }
    }
}
