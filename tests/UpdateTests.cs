/*
 * Tests the main form's update check against a feed served by a local HttpListener and against a
 * feed nobody answers. Each test swaps GlobalVar.Glb_WebSiteAutoUpdate for the run and restores it
 * in finally. RunCheckUpdate invokes the form's private CheckUpdate through reflection and waits
 * on the task it returns, while a DialogDriver answers message boxes and records their text in
 * lstSeen for the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ForBrowser.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Builds a FormMain, runs its update check to completion and leaves the driver's recorded
        /// box texts for the caller; the form is disposed on return.
        /// </summary>
        private static void RunCheckUpdate(DialogDriver driver)
        {
            using (FormMain frm = new FormMain())
            {
                // The program calls it once the main window is shown, so the form has its window.
                Assert.NotEqual(IntPtr.Zero, frm.Handle);
                // CheckUpdate must return a Task; the cast throws otherwise.
                Task t = (Task)TestEnv.Call(frm, "CheckUpdate");
                // On timeout the message lists every open form's type, visibility, handle state
                // and box text, plus what the driver saw, to show which window held the check up.
                Assert.True(TestEnv.WaitFor(() => t.IsCompleted, 30000), string.Join("|", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Visible + ":" + f.IsHandleCreated + ":" + TestEnv.MessageBoxText(f))) + " seen " + string.Join("|", driver.lstSeen));
                // A box can still be pending when the task ends; this wait's result is ignored, so
                // an empty lstSeen surfaces in the caller's assertions.
                TestEnv.WaitFor(() => driver.lstSeen.Count > 0, 5000);
                // The program has one main form: the next test's form must not find this one, gone,
                // still handling the updater's event.
                AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent -= (AutoUpdaterDotNET.CheckForUpdateEventHandler)Delegate.CreateDelegate(typeof(AutoUpdaterDotNET.CheckForUpdateEventHandler), frm, "AutoUpdaterOnCheckForUpdateEvent");
            }
        }

        [Fact]
        public void UpdateCheckReportsANewerVersion() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            string sOldFeed = GlobalVar.Glb_WebSiteAutoUpdate;
            // Random.Next excludes its upper bound, so the port lies in 20000–39999.
            int iPort = new Random().Next(20000, 40000);
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            http.Start();
            // Every request, whatever its path, gets the same item; GetContext throws once the
            // listener stops, which ends this loop.
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { return; }
                    // The item's version is set high so the check reports a newer one.
                    byte[] b = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><item><version>99.1.0.0</version><url>http://127.0.0.1:" + iPort + "/setup.zip</url><mandatory>false</mandatory></item>");
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                // Forms with no message-box text are left alone (handler returns false); boxes are
                // answered No.
                using (DialogDriver driver = new DialogDriver(f => { if (TestEnv.MessageBoxText(f) == null) return false; f.DialogResult = DialogResult.No; return true; }))
                {
                    GlobalVar.Glb_WebSiteAutoUpdate = "http://127.0.0.1:" + iPort + "/AutoUpdater.xml";
                    RunCheckUpdate(driver);
                    // The box shown must name the feed's version.
                    Assert.Contains(driver.lstSeen, s => s.Contains("99.1.0.0"));
                }
            }
            finally
            {
                GlobalVar.Glb_WebSiteAutoUpdate = sOldFeed;
                // Stopping makes the pending GetContext throw, ending the serving task.
                http.Stop();
            }
        });

        [Fact]
        public void UpdateCheckReportsAnUnreachableFeedOnTheUiThread() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            string sOldFeed = GlobalVar.Glb_WebSiteAutoUpdate;
            // Captured so the driver's handler, running where the box is shown, can compare
            // threads.
            Thread thUi = Thread.CurrentThread;
            bool bOnUi = false;
            try
            {
                // The box is answered on its own thread; a box shown off the UI thread races the
                // licence box there.
                using (DialogDriver driver = new DialogDriver(f => { if (TestEnv.MessageBoxText(f) == null) return false; bOnUi = Thread.CurrentThread == thUi; f.DialogResult = DialogResult.OK; return true; }))
                {
                    // Points the feed at a loopback port the test expects to refuse the
                    // connection.
                    GlobalVar.Glb_WebSiteAutoUpdate = "http://127.0.0.1:9/AutoUpdater.xml";
                    RunCheckUpdate(driver);
                    // The expected text is read from the program's own resources for the current
                    // UI culture, so the assertion follows whatever translation the program shows.
                    Assert.Contains(new System.Resources.ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormMain).Assembly).GetString("NewVersion.Error.Msg"), driver.lstSeen);
                    Assert.True(bOnUi);
                }
            }
            finally
            {
                GlobalVar.Glb_WebSiteAutoUpdate = sOldFeed;
            }
        });
    }
}
