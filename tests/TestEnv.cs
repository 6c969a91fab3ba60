using System;
using System.Collections.Generic;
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
    /// thread, to the answer function, which closes it.
    /// </summary>
    sealed class DialogDriver : IDisposable
    {
        private readonly System.Threading.Timer tPoll;
        private readonly HashSet<Form> seen = new HashSet<Form>();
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
                    lock (seen)
                    {
                        if (seen.Contains(f)) continue;
                        f.BeginInvoke(new Action(() =>
                        {
                            lock (seen)
                            {
                                if (seen.Contains(f)) return;
                                if (answer(f))
                                {
                                    seen.Add(f);
                                    lstSeen.Add(TestEnv.MessageBoxText(f) ?? f.Name);
                                }
                            }
                        }));
                    }
                }
            }, null, 200, 200);
        }

        public void Dispose()
        {
            tPoll.Dispose();
        }
    }
}
