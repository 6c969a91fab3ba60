// Stand-in for privoxy.exe of the Windows Privoxy 4.1.0 bundle (privoxy_4.1.0\privoxy.exe),
// which cannot be had here: a launcher that runs Debian's privoxy in the foreground on the
// config.txt beside it (the one FormTor writes), or on the config file given as argument.
// Debian's privoxy logs to stderr when it is not a daemon, so the launcher writes its log lines
// into privoxy.log beside the config, where the bundle's logdir/logfile lines put the log.
// privoxy is ended with this process (setpriv --pdeathsig), so stopping it stops privoxy.
using System;
using System.Diagnostics;
using System.IO;

namespace PrivoxyStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Started by a Windows path (FormTor's), which is this machine's path once its
            // separators are turned.
            string sDir = AppDomain.CurrentDomain.BaseDirectory.Replace('\\', Path.DirectorySeparatorChar);
            string sConfig = args.Length > 0 ? args[0].Replace('\\', Path.DirectorySeparatorChar) : Path.Combine(sDir, "config.txt");
            string sPrivoxy = File.Exists("/usr/sbin/privoxy") ? "/usr/sbin/privoxy" : "privoxy";

            using (StreamWriter swLog = new StreamWriter(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(sConfig)), "privoxy.log"), true) { AutoFlush = true })
            {
                ProcessStartInfo psi = new ProcessStartInfo("setpriv", "--pdeathsig KILL " + sPrivoxy + " --no-daemon \"" + sConfig + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(sConfig)),
                };
                Process p = Process.Start(psi);
                DataReceivedEventHandler log = (s, e) =>
                {
                    if (e.Data != null)
                        lock (swLog) swLog.WriteLine(e.Data);
                };
                p.OutputDataReceived += log;
                p.ErrorDataReceived += log;
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
