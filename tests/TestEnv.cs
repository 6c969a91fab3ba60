using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForBrowser.Tests
{
    /// <summary>
    /// Test helpers: a fresh working folder (the program keeps its files relative to it), private
    /// member access, and a driver that answers the program's modal dialogs.
    /// </summary>
    static class TestEnv
    {
        public static string NewWorkDir()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "fbtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            Directory.SetCurrentDirectory(sDir);
            ALConf.fileName = GlobalVar.Glb_AssemblyName + "Config.txt";
            GlobalVar.ReadConfig();
            return sDir;
        }

        private static readonly BlockingCollection<Action> queUi = new BlockingCollection<Action>();
        private static readonly Lazy<Thread> thUi = new Lazy<Thread>(() =>
        {
            Thread t = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action a in queUi.GetConsumingEnumerable()) a();
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            return t;
        });

        /// <summary>
        /// Runs a test body on the one UI thread all tests share, as the program has one: the
        /// forms, their timers and their awaits all live there.
        /// </summary>
        public static void OnUi(Action body)
        {
            Thread t = thUi.Value;
            Exception exBody = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queUi.Add(() =>
                {
                    try { body(); }
                    catch (Exception ex) { exBody = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (exBody != null) ExceptionDispatchInfo.Capture(exBody).Throw();
        }

        /// <summary>
        /// Whether a server accepts connections on the port of 127.0.0.1.
        /// </summary>
        public static bool Listening(int iPort)
        {
            try
            {
                using (System.Net.Sockets.TcpClient tc = new System.Net.Sockets.TcpClient())
                {
                    tc.Connect("127.0.0.1", iPort);
                    return true;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// A stand-in for the desktop's opener, first on PATH, that records what it was asked to
        /// open. Returns the record file; the caller restores PATH.
        /// </summary>
        public static string FakeOpener(string sDir)
        {
            string sOpened = Path.Combine(sDir, "opened.txt");
            File.WriteAllText(Path.Combine(sDir, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"" + sOpened + "\"\n");
            Run("chmod", "+x \"" + Path.Combine(sDir, "xdg-open") + "\"");
            Environment.SetEnvironmentVariable("PATH", sDir + ":" + Environment.GetEnvironmentVariable("PATH"));
            return sOpened;
        }

        /// <summary>
        /// Runs a tool (ffprobe, chmod...) and returns what it printed.
        /// </summary>
        public static string Run(string sFile, string sArgs)
        {
            ProcessStartInfo psi = new ProcessStartInfo(sFile, sArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                string sOut = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return sOut;
            }
        }

        public static object Call(object o, string sMethod, params object[] args)
        {
            return o.GetType().GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        public static T Field<T>(object o, string sName)
        {
            return (T)o.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>
        /// Text of an open MessageBox (Mono keeps it in a private field), or null for other forms.
        /// </summary>
        public static string MessageBoxText(Form f)
        {
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return fi == null ? null : (string)fi.GetValue(f);
        }

        /// <summary>
        /// Answers a snapshot's height dialog with the highest height it offers.
        /// </summary>
        public static DialogDriver HighestSnapshotHeight()
        {
            return new DialogDriver(f =>
            {
                if (!(f is FormDialogComboBox)) return false;
                ComboBox cbo = Field<ComboBox>(f, "cboValue");
                cbo.SelectedIndex = cbo.Items.Count - 1;
                Call(f, "btnOk_Click", f, EventArgs.Empty);
                return true;
            });
        }

        static readonly Color[] arrBlockColours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow };

        /// <summary>
        /// Four 800 px blocks of distinct colours down the page's right edge, several views tall.
        /// </summary>
        public static readonly string sColourBlocks = string.Concat(arrBlockColours.Select((c, i) =>
            "<div style='position:absolute;right:0;width:100px;top:" + i * 800 + "px;height:800px;background:" + ColorTranslator.ToHtml(c) + "'></div>"));

        /// <summary>
        /// True when a full-page image shows each of sColourBlocks' colours at its offset.
        /// </summary>
        public static bool ShowsColourBlocks(string sFile)
        {
            using (Bitmap bmp = new Bitmap(sFile.Replace('\\', '/')))
                return Enumerable.Range(0, arrBlockColours.Length).All(i =>
                {
                    Color p = bmp.GetPixel(bmp.Width - 50, i * 800 + 400);
                    return Math.Abs(p.R - arrBlockColours[i].R) + Math.Abs(p.G - arrBlockColours[i].G) + Math.Abs(p.B - arrBlockColours[i].B) < 60;
                });
        }

        /// <summary>
        /// Pumps the UI until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> cond, int iMs)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(iMs);
            while (!cond() && DateTime.Now < dtEnd)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return cond();
        }
    }

    /// <summary>
    /// Watches the open forms from a background thread and hands each new dialog, on its own UI
    /// thread, to the answer function, which closes it. A dialog is answered once it has been
    /// shown for two polls, so its modal loop is running.
    /// </summary>
    sealed class DialogDriver : IDisposable
    {
        private readonly System.Threading.Timer tPoll;
        private readonly Dictionary<Form, int> dicPolls = new Dictionary<Form, int>();
        public readonly List<string> lstSeen = new List<string>();

        public DialogDriver(Func<Form, bool> answer)
        {
            tPoll = new System.Threading.Timer(_ =>
            {
                Form[] forms;
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { return; }
                foreach (Form f in forms)
                {
                    if (!f.IsHandleCreated || !f.Visible) continue;
                    lock (dicPolls)
                    {
                        dicPolls.TryGetValue(f, out int iPolls);
                        dicPolls[f] = ++iPolls;
                        if (iPolls != 2) continue;
                    }
                    f.BeginInvoke(new Action(() =>
                    {
                        if (answer(f)) lock (dicPolls) lstSeen.Add(TestEnv.MessageBoxText(f) ?? f.Name);
                        else lock (dicPolls) dicPolls[f] = 0;
                    }));
                }
            }, null, 200, 200);
        }

        public void Dispose()
        {
            tPoll.Dispose();
        }
    }
}
