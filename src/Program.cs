using System;
using System.IO;
using System.Windows.Forms;

namespace ForBrowser
{
    static class Program
    {
        /// <summary>
        /// Config, licence, case store and tools are relative to the program's folder, so it is the
        /// working directory whatever the caller's was.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
