/*
 * UI tests that drive the FTP form against a local pyftpdlib server, which each test starts and
 * stops for itself. FtpServer builds a temporary home tree and a self-signed certificate, picks a
 * free port and starts python. It kills the process and deletes the folder on Dispose. Each test
 * opens the form through OpenFtp, which resets the shared static state in UtilLic, GlobalVar and
 * GlobalWeb. It fills private fields and presses buttons through TestEnv reflection, waiting on
 * the status label because the work finishes in the background. CloseFtp stops any running
 * capture, closes the form and removes the case folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    public class FtpTests
    {
        /// <summary>
        /// Used both as the server's only account, passed on the python command line, and as what
        /// Connect types into the form; the case JSON test also checks that this password never
        /// appears in clear.
        /// </summary>
        private const string sUser = "fbftp";
        private const string sPass = "fbftp-pass";

        /// <summary>
        /// A throwaway FTP server (Debian's python3-pyftpdlib, with python3-openssl for explicit
        /// TLS) on 127.0.0.1, serving a home folder with two files and a folder tree.
        /// </summary>
        private sealed class FtpServer : IDisposable
        {
            /// <summary>
            /// Every setting comes from argv: 1 port, 2 home folder, 3 user, 4 password, 5 PEM file
            /// holding key and certificate, 6 log file. Permission 'elr' allows changing folder,
            /// listing and downloading only. TLS_FTPHandler also accepts plain logins, so one
            /// server serves both the plain and the FTPS cases.
            /// </summary>
            private const string sScript =
                "import sys, logging\n" +
                "from pyftpdlib.authorizers import DummyAuthorizer\n" +
                "from pyftpdlib.handlers import TLS_FTPHandler\n" +
                "from pyftpdlib.servers import FTPServer\n" +
                "logging.basicConfig(filename=sys.argv[6], level=logging.INFO)\n" +
                "a = DummyAuthorizer()\n" +
                "a.add_user(sys.argv[3], sys.argv[4], sys.argv[2], perm='elr')\n" +
                "TLS_FTPHandler.certfile = sys.argv[5]\n" +
                "TLS_FTPHandler.authorizer = a\n" +
                "FTPServer(('127.0.0.1', int(sys.argv[1])), TLS_FTPHandler).serve_forever()\n";

            /// <summary>
            /// A fresh GUID folder per server keeps runs apart; Dispose deletes it with everything
            /// the server wrote there, including its log.
            /// </summary>
            public readonly string sDir = Path.Combine(Path.GetTempPath(), "fbftp_" + Guid.NewGuid().ToString("N"));
            public readonly string sHome;
            public readonly string sCert;
            public readonly int iPort;
            private readonly Process p;

            public FtpServer()
            {
                sHome = Path.Combine(sDir, "home");
                // CreateDirectory makes the missing parents too, so this one call creates home,
                // pub and pub/sub.
                Directory.CreateDirectory(Path.Combine(sHome, "pub", "sub"));
                File.WriteAllText(Path.Combine(sHome, "readme.txt"), "Read me\r\n");
                // The byte cast wraps, so the content is 0..255 repeated (i = 256 gives 0); the
                // grid test checks the listed size of 3000.
                File.WriteAllBytes(Path.Combine(sHome, "data.bin"), Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
                File.WriteAllText(Path.Combine(sHome, "pub", "a.txt"), "File a");
                File.WriteAllBytes(Path.Combine(sHome, "pub", "sub", "b.bin"), new byte[] { 0, 1, 2, 255 });
                sCert = Path.Combine(sDir, "cert.pem");
                TestEnv.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=DNS:127.0.0.1,IP:127.0.0.1 -keyout \"" + sCert + "\" -out \"" + sCert + ".crt\"");
                // The certificate is appended after the key so that the single file passed as
                // certfile holds both.
                File.AppendAllText(sCert, File.ReadAllText(sCert + ".crt"));
                File.WriteAllText(Path.Combine(sDir, "server.py"), sScript);

                // Port 0 lets the system pick a free port; the listener is stopped at once so
                // python can bind it.
                TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
                tl.Start();
                iPort = ((IPEndPoint)tl.LocalEndpoint).Port;
                tl.Stop();
                // Each argument is quoted for paths with spaces, and their order must match the
                // argv indexes the script reads.
                string sArgs = string.Join(" ", new[] { Path.Combine(sDir, "server.py"), iPort.ToString(), sHome, sUser, sPass, sCert, Path.Combine(sDir, "server.log") }.Select(s => "\"" + s + "\""));
                p = Process.Start(new ProcessStartInfo("/usr/bin/python3", sArgs) { UseShellExecute = false });
                // WaitFor also ends when python exits, so HasExited is tested again to tell a
                // crash from a listening server. Dispose runs before Assert.Fail because a
                // throwing constructor leaves the using block nothing to dispose.
                if (!TestEnv.WaitFor(() => TestEnv.Listening(iPort) || p.HasExited, 10000) || p.HasExited)
                {
                    Dispose();
                    Assert.Fail("pyftpdlib did not start (Debian's python3-pyftpdlib and python3-openssl)");
                }
            }


            /// <summary>
            /// Puts the server's certificate into this user's Mono trust store, named by its
            /// subject hash as Mono looks it up; returns the file, for the caller to remove.
            /// </summary>
            public string Trust()
            {
                // openssl prints the subject hash followed by a newline, which Trim removes before
                // the hash becomes a file name.
                string sHash = TestEnv.Run("openssl", "x509 -hash -noout -in \"" + sCert + ".crt\"").Trim();
                string sTrust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
                Directory.CreateDirectory(sTrust);
                string sFile = Path.Combine(sTrust, sHash + ".0");
                // Overwrite is allowed so that a file left by an earlier run does not make Copy
                // throw.
                File.Copy(sCert + ".crt", sFile, true);
                return sFile;
            }

            public void Dispose()
            {
                // WaitForExit follows Kill so the process has ended before its folder, log
                // included, is deleted.
                if (!p.HasExited) p.Kill();
                p.WaitForExit();
                p.Dispose();
                Directory.Delete(sDir, true);
            }
        }

        /// <summary>
        /// The FTP form as FormMain's FTP button opens it, with a fresh working folder and case.
        /// </summary>
        private static FormFtp OpenFtp(bool bLicActive)
        {
            // Every global the form reads is reset here, because the tests share static state.
            // Tests that check a capture pass true for the licence.
            TestEnv.NewWorkDir();
            UtilLic.pSerial = string.Empty;
            UtilLic.Active = bLicActive;
            // An empty value keeps the capture stop from asking anything; the capture-folder test
            // sets its own value after this call.
            GlobalVar.Prop_Gen_AtCaptureEnd = string.Empty;
            GlobalWeb.lstCases = new List<clsCases>();
            // A unique case name per opening gives each test its own case folder, which CloseFtp
            // deletes by this same name.
            GlobalWeb.sParamCase = "FtpTest_" + Guid.NewGuid().ToString("N");
            GlobalWeb.sParamCaseDesc = "Ftp test";
            GlobalWeb.sParamInvestigator = "Tester";
            UtilForm.OpenForm("FormFtp");
            FormFtp frm = (FormFtp)UtilForm.IsFormOpen("FormFtp");
            Assert.NotNull(frm);
            // DoEvents lets the form's load-time handlers run before the caller reads its fields.
            Application.DoEvents();
            return frm;
        }

        private static void CloseFtp(FormFtp frm)
        {
            // A running capture is stopped first, since the form refuses to close while one runs;
            // the wait gives the stop up to 20 seconds to finish.
            if (frm.btnCaptureStop.Enabled) TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
            TestEnv.WaitFor(() => !frm.btnCaptureStop.Enabled, 20000);
            frm.Close();
            // The case folder sits under the user's documents in ForBrowser, named after the case;
            // removing it keeps runs from piling up.
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", GlobalWeb.sParamCase);
            if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            UtilLic.Active = false;
        }

        private static string Msg(FormFtp frm)
        {
            return TestEnv.Field<Label>(frm, "lblMsg").Text;
        }

        /// <summary>
        /// Fills the connection fields, presses Connect and waits until it has answered.
        /// </summary>
        private static void Connect(FormFtp frm, string sPassword, int iPort, bool bFtps)
        {
            TestEnv.Field<TextBox>(frm, "txtHost_").Text = "127.0.0.1";
            TestEnv.Field<TextBox>(frm, "txtPort_").Text = iPort.ToString();
            // The server offers explicit TLS, so this checkbox is what switches the form to FTPS
            // here.
            TestEnv.Field<CheckBox>(frm, "ckSFTP_").Checked = bFtps;
            TestEnv.Field<TextBox>(frm, "txtUser_").Text = sUser;
            TestEnv.Field<TextBox>(frm, "txtPassword_").Text = sPassword;
            TestEnv.Call(frm, "btnConnect_Click", frm, EventArgs.Empty);
            // The click has to return with "Reading..." already shown, which proves the listing
            // runs in the background; the wait then gives it 30 seconds to report.
            Assert.Equal("Reading...", Msg(frm));
            Assert.True(TestEnv.WaitFor(() => Msg(frm) != "Reading...", 30000));
        }

        private static string[] GridNames(FormFtp frm)
        {
            DataGridView dgv = TestEnv.Field<DataGridView>(frm, "dataGridView1");
            // Each row becomes "Type Name" sorted ordinally, so the result does not depend on the
            // server's listing order; "Directory pub" sorts before the "File" rows.
            return dgv.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Type"].Value + " " + r.Cells["Name"].Value).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        private static int Row(FormFtp frm, string sName)
        {
            // Gives -1 for an unknown name. Callers use the index as a grid row, so the list and
            // the grid rows are taken to be in the same order.
            return TestEnv.Field<List<MyFtpInfo>>(frm, "lstFtpInfo").FindIndex(x => x.Name == sName);
        }

        /// <summary>
        /// A left click in the middle of a grid cell, as the mouse gives it.
        /// </summary>
        private static void ClickCell(DataGridView dgv, string sCol, int iRow)
        {
            // false asks for the whole cell rectangle, not only its visible part; the click goes
            // to its centre, so the row has to be on screen.
            System.Drawing.Rectangle r = dgv.GetCellDisplayRectangle(dgv.Columns[sCol].Index, iRow, false);
            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            // The protected handlers are invoked in the order a real click raises them, so the
            // grid's own mouse logic toggles the checkbox cell.
            foreach (string sOn in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                typeof(Control).GetMethod(sOn, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dgv, new object[] { me });
            Application.DoEvents();
        }

        private static string Hex(HashAlgorithm h, byte[] b)
        {
            // Two lowercase hex digits per byte, e.g. 10 becomes "0a", to match what the
            // application writes.
            return string.Concat(h.ComputeHash(b).Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// Connect lists the server's folder in the grid; a wrong password, a closed port and an
        /// untrusted certificate give a message and leave Connect enabled; FTPS works once the
        /// server's certificate is trusted.
        /// </summary>
        [Fact]
        public void ConnectListsTheServerFolderOverPlainAndFtps() => TestEnv.OnUi(() =>
        {
            using (FtpServer srv = new FtpServer())
            {
                FormFtp frm = OpenFtp(false);
                string sTrusted = null;
                try
                {
                    Button btnConnect = TestEnv.Field<Button>(frm, "btnConnect");
                    // A wrong password makes pyftpdlib answer 530 to the login, and the form puts
                    // that reply code into its error message.
                    Connect(frm, "wrong", srv.iPort, false);
                    Assert.StartsWith("Error: ", Msg(frm));
                    Assert.Contains("530", Msg(frm));
                    Assert.True(btnConnect.Enabled);

                    // A port that was bound and then released has nothing listening, so the
                    // connect is refused.
                    int iClosed;
                    TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
                    tl.Start();
                    iClosed = ((IPEndPoint)tl.LocalEndpoint).Port;
                    tl.Stop();
                    Connect(frm, sPass, iClosed, false);
                    Assert.StartsWith("Error: ", Msg(frm));
                    Assert.True(btnConnect.Enabled);

                    // FTPS before the certificate is trusted: the TLS handshake fails, and the
                    // grid must stay unbound.
                    Connect(frm, sPass, srv.iPort, true);
                    Assert.StartsWith("Error: ", Msg(frm));
                    Assert.True(btnConnect.Enabled);
                    Assert.Null(TestEnv.Field<DataGridView>(frm, "dataGridView1").DataSource);

                    Connect(frm, sPass, srv.iPort, false);
                    Assert.Equal("Reading completed.", Msg(frm));
                    Assert.Equal(new[] { "Directory pub", "File data.bin", "File readme.txt" }, GridNames(frm));
                    // Size is compared as a double, which is how the value is held in the list.
                    Assert.Equal(3000d, TestEnv.Field<List<MyFtpInfo>>(frm, "lstFtpInfo")[Row(frm, "data.bin")].Size);
                    Assert.Equal("3", TestEnv.Field<Label>(frm, "lblNRow").Text);
                    Assert.True(TestEnv.Field<Panel>(frm, "pnlFtp").Visible);
                    Assert.False(btnConnect.Enabled);
                    Assert.False(TestEnv.Field<TextBox>(frm, "txtPassword_").Enabled);
                    // The FTP log has to hold the password line as "NOT LOGGED" rather than the
                    // typed value.
                    Assert.Contains("Pass: NOT LOGGED", TestEnv.Field<string>(frm, "sLogFtp"));
                    // The form is closed before trusting the certificate, so the FTPS attempt
                    // starts on a new form and a clean case.
                    CloseFtp(frm);

                    // The trust file is remembered so the finally block removes it even when an
                    // assertion fails.
                    sTrusted = srv.Trust();
                    frm = OpenFtp(false);
                    Connect(frm, sPass, srv.iPort, true);
                    Assert.Equal("Reading completed.", Msg(frm));
                    Assert.Equal(new[] { "Directory pub", "File data.bin", "File readme.txt" }, GridNames(frm));
                }
                finally
                {
                    if (sTrusted != null) File.Delete(sTrusted);
                    // frm is the second form by now if the test got that far; otherwise it is the
                    // first.
                    CloseFtp(frm);
                }
            }
        });

        /// <summary>
        /// All, None and a single tick in the grid; Download saves the ticked file and the ticked
        /// folder with everything below it into FtpRoot, with one hash line per file.
        /// </summary>
        [Fact]
        public void DownloadSelectedWritesTheTreeIntoFtpRootWithHashLines() => TestEnv.OnUi(() =>
        {
            using (FtpServer srv = new FtpServer())
            {
                FormFtp frm = OpenFtp(true);
                // The SHA-256 setting is global, so it is saved here and restored in finally.
                string sOldSha = GlobalVar.Prop_Gen_Sha256;
                try
                {
                    // "True" adds a SHA256 value to each hash line, which the end-of-line check
                    // below expects.
                    GlobalVar.Prop_Gen_Sha256 = "True";
                    Connect(frm, sPass, srv.iPort, false);
                    // The capture has started once the hash log holds its start line; downloads
                    // made earlier would be missing from it.
                    Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start System Date: "), 10000));
                    DataGridView dgv = TestEnv.Field<DataGridView>(frm, "dataGridView1");
                    List<MyFtpInfo> lst = TestEnv.Field<List<MyFtpInfo>>(frm, "lstFtpInfo");

                    // Select All is checked through the grid cells and Select None through the
                    // list's Sel, so both the grid and its bound list have to follow.
                    TestEnv.Call(frm, "btnSelectAll_Click", frm, EventArgs.Empty);
                    Assert.All(dgv.Rows.Cast<DataGridViewRow>(), r => Assert.True((bool)r.Cells["Sel"].Value));
                    TestEnv.Call(frm, "btnSelectNone_Click", frm, EventArgs.Empty);
                    Assert.All(lst, x => Assert.False(x.Sel));
                    ClickCell(dgv, "Sel", Row(frm, "pub"));
                    ClickCell(dgv, "Sel", Row(frm, "readme.txt"));
                    // Focus moves to the button and messages are pumped so that the grid ends its
                    // cell edit before the list's Sel values are read.
                    TestEnv.Field<Button>(frm, "btnDownloadSelected").Focus();
                    Application.DoEvents();
                    Assert.Equal(new[] { "pub", "readme.txt" }, lst.Where(x => x.Sel).Select(x => x.Name).OrderBy(s => s).ToArray());

                    TestEnv.Call(frm, "btnDownloadSelected_Click", frm, EventArgs.Empty);
                    Assert.StartsWith("Downloading...", Msg(frm));
                    // The current message is passed as the failure text, so a timeout shows the
                    // form's error.
                    Assert.True(TestEnv.WaitFor(() => Msg(frm) == "Download completed.", 20000), Msg(frm));
                    ProgressBar pb = TestEnv.Field<ProgressBar>(frm, "progressBar1");
                    Assert.Equal(pb.Maximum, pb.Value);

                    // Backslashes become slashes so the relative paths below compare with forward
                    // slashes; FtpRoot sits inside the capture folder.
                    string sRoot = Path.Combine(GlobalWeb.sCurrentFolderSave.Replace('\\', '/'), "FtpRoot");
                    string[] sExpected = { "pub/a.txt", "pub/sub/b.bin", "readme.txt" };
                    // Substring removes the root and its separator. data.bin is absent because it
                    // was not ticked, while the ticked folder brings its whole tree, sub/b.bin
                    // included.
                    Assert.Equal(sExpected, Directory.GetFiles(sRoot, "*", SearchOption.AllDirectories).Select(s => s.Substring(sRoot.Length + 1)).OrderBy(s => s, StringComparer.Ordinal).ToArray());
                    // Only hash-log lines that mention FtpRoot count, and there must be exactly
                    // one for each of the three downloaded files.
                    string[] sLines = GlobalWeb.sStrFileHash.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(l => l.Contains("FtpRoot")).ToArray();
                    Assert.True(3 == sLines.Length, GlobalWeb.sStrFileHash);
                    foreach (string sRel in sExpected)
                    {
                        byte[] b = File.ReadAllBytes(Path.Combine(srv.sHome, sRel));
                        Assert.Equal(b, File.ReadAllBytes(Path.Combine(sRoot, sRel)));
                        // Single requires one line per file; the comma after the name keeps
                        // "pub/a.txt" from matching a longer name.
                        string sLine = sLines.Single(l => l.Replace('\\', '/').Contains("/FtpRoot/" + sRel + ","));
                        // Each line has to end with ", MD5=<hex> SHA256=<hex>" of the server's
                        // bytes, compared without regard to case.
                        Assert.EndsWith((", MD5=" + Hex(MD5.Create(), b) + " SHA256=" + Hex(SHA256.Create(), b)).ToLowerInvariant(), sLine.ToLowerInvariant());
                    }
                }
                finally
                {
                    GlobalVar.Prop_Gen_Sha256 = sOldSha;
                    CloseFtp(frm);
                }
            }
        });

        /// <summary>
        /// "At capture end" set to ask, answered Yes: the capture stop finishes its work (case
        /// JSON, case store) and the desktop's opener is asked for the capture folder.
        /// </summary>
        [Fact]
        public void CaptureStopOpensTheCaptureFolderWhenAsked() => TestEnv.OnUi(() =>
        {
            using (FtpServer srv = new FtpServer())
            {
                FormFtp frm = OpenFtp(true);
                // PATH is saved before TestEnv.FakeOpener runs and restored in finally; the file
                // it returns records every path the opener was asked to open.
                string sWork = Directory.GetCurrentDirectory();
                string sPath = Environment.GetEnvironmentVariable("PATH");
                string sOpened = TestEnv.FakeOpener(sWork);
                // As the summary says, "2" makes the capture stop ask whether to open the folder.
                GlobalVar.Prop_Gen_AtCaptureEnd = "2";
                try
                {
                    Connect(frm, sPass, srv.iPort, false);
                    Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start System Date: "), 10000));
                    string sCapt = GlobalWeb.sCurrentFolderSave.Replace('\\', '/');
                    // Only dialogs recognised as message boxes are answered, each with Yes; the
                    // driver records their texts in lstSeen.
                    using (DialogDriver dd = new DialogDriver(f => { if (TestEnv.MessageBoxText(f) == null) return false; f.DialogResult = DialogResult.Yes; return true; }))
                    {
                        TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
                        // The stop is finished when Start is enabled again and the case store file
                        // exists.
                        Assert.True(TestEnv.WaitFor(() => frm.btnCaptureStart.Enabled && File.Exists(GlobalVar.Glb_JsonCase), 20000));
                        Assert.Equal(new[] { "The capture is complete. Do you want to open the capture folder?" }, dd.lstSeen);
                    }
                    // The case JSON is written next to the capture folder, in its parent, and
                    // named after the case.
                    Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(sCapt), GlobalWeb.sParamCase + ".json")));
                    Assert.True(TestEnv.WaitFor(() => File.Exists(sOpened), 5000));
                    // The opener must have received exactly one path, the capture folder.
                    Assert.Equal(new[] { sCapt }, File.ReadAllLines(sOpened));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", sPath);
                    CloseFtp(frm);
                }
            }
        });

        /// <summary>
        /// Capture start (with the connection) and stop, behind the licence set active by the test:
        /// the hash log with the MD5 shown, the log, the case JSON with the Ftp fields and the
        /// encrypted password, the case store; the report made afterwards holds the FtpRoot rows;
        /// the next opening prefills the connection.
        /// </summary>
        [Fact]
        public void CaptureStartAndStopWriteTheEvidenceAndTheReportShowsTheFtpRows() => TestEnv.OnUi(() =>
        {
            using (FtpServer srv = new FtpServer())
            {
                FormFtp frm = OpenFtp(true);
                string sWork = Directory.GetCurrentDirectory();
                string sPath = Environment.GetEnvironmentVariable("PATH");
                FormGenerateReport frmRpt = null;
                try
                {
                    Connect(frm, sPass, srv.iPort, false);
                    Assert.True(frm.btnCaptureStop.Enabled);
                    Assert.False(frm.btnCaptureStart.Enabled);
                    Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start System Date: "), 10000));
                    string sCapt = GlobalWeb.sCurrentFolderSave.Replace('\\', '/');
                    string sDt = GlobalWeb.sCurrentDateTime;
                    // The tick is set on the list directly instead of clicking, enough to make
                    // Download fetch the pub tree.
                    TestEnv.Field<List<MyFtpInfo>>(frm, "lstFtpInfo")[Row(frm, "pub")].Sel = true;
                    TestEnv.Call(frm, "btnDownloadSelected_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => Msg(frm) == "Download completed.", 20000), Msg(frm));

                    // Closing is refused while the capture runs.
                    frm.Close();
                    Assert.NotNull(UtilForm.IsFormOpen("FormFtp"));

                    TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => frm.btnCaptureStart.Enabled, 20000));

                    // The hash log is named after the capture's date and time. Its own MD5 has to
                    // equal the one kept in GlobalWeb.MyCapt and shown on screen.
                    string sMd5File = Path.Combine(sCapt, "MD5_" + sDt + ".txt");
                    Assert.Equal(GlobalWeb.MyCapt.Md5, Hex(MD5.Create(), File.ReadAllBytes(sMd5File)), StringComparer.OrdinalIgnoreCase);
                    Assert.Contains("Stop System Date: ", File.ReadAllText(sMd5File));
                    string sLog = File.ReadAllText(Path.Combine(sCapt, "Log_ForBrowser_" + sDt + ".txt"));
                    Assert.Contains(": Ftp capture", sLog);
                    Assert.Contains(": Authentication -> Ok", sLog);
                    Assert.Contains(": File downloaded -> /pub/sub/b.bin", sLog);
                    // The log ends with the MD5 of the hash log file.
                    Assert.Contains("MD5_" + sDt + ".txt, MD5=", sLog);

                    string sJson = File.ReadAllText(Path.Combine(Path.GetDirectoryName(sCapt), GlobalWeb.sParamCase + ".json"));
                    Assert.Contains("\"FtpHost\": \"127.0.0.1\"", sJson);
                    Assert.Contains("\"FtpPort\": \"" + srv.iPort + "\"", sJson);
                    Assert.Contains("\"FtpUser\": \"" + sUser + "\"", sJson);
                    Assert.Contains("\"FtpSFTP\": false", sJson);
                    // The stored password must equal UtilString.Encrypt of the plain one, and the
                    // plain one must not appear anywhere in the JSON.
                    Assert.Contains("\"FtpPass\": \"" + UtilString.Encrypt(sPass, "YOUR_FTP_ENCRYPTION_KEY") + "\"", sJson);
                    Assert.DoesNotContain(sPass, sJson);
                    Assert.True(File.Exists(GlobalVar.Glb_JsonCase));
                    // Once the capture has stopped, Close succeeds and the form leaves the
                    // open-forms list.
                    frm.Close();
                    Assert.Null(UtilForm.IsFormOpen("FormFtp"));

                    // The report of the case, made through its form, lists the FtpRoot files.
                    Directory.CreateDirectory(Path.Combine(sWork, "img"));
                    // The build's img files are copied into the working folder's img before the
                    // report is made.
                    foreach (string sFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "img")))
                        File.Copy(sFile, Path.Combine(sWork, "img", Path.GetFileName(sFile)));
                    TestEnv.FakeOpener(sWork);
                    GlobalWeb.sReportCase = GlobalWeb.sParamCase;
                    GlobalWeb.sReportCaseDesc = GlobalWeb.sParamCaseDesc;
                    // FormMain is only used for its report button; the report form it opens
                    // outlives it and is found through UtilForm.
                    using (FormMain frmMain = new FormMain())
                    {
                        TestEnv.Call(frmMain, "btnGenerateReport_Click", frmMain, EventArgs.Empty);
                    }
                    frmRpt = (FormGenerateReport)UtilForm.IsFormOpen("FormGenerateReport");
                    // The button is pressed only after the report form has finished its first
                    // load.
                    Assert.True(TestEnv.WaitFor(() => !TestEnv.Field<bool>(frmRpt, "bFirstLoad"), 5000));
                    TestEnv.Call(frmRpt, "btnCreateReport_Click", frmRpt, EventArgs.Empty);
                    // Exactly one docx named after the case must exist in the case folder.
                    string sDocx = Directory.GetFiles(Path.GetDirectoryName(sCapt), GlobalWeb.sParamCase + "_*.docx").Single();
                    string sXml;
                    using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(sDocx))
                    using (StreamReader sr = new StreamReader(zf.GetInputStream(zf.GetEntry("word/document.xml"))))
                    {
                        sXml = sr.ReadToEnd();
                    }
                    string sText = string.Join("\n", Regex.Matches(sXml, "<w:t[^>]*>([^<]*)</w:t>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).Where(s => s.Length > 0));
                    Assert.Contains("Ftp host: \n127.0.0.1\nFtp user: \n" + sUser, sText);
                    Assert.Contains("Ftp\nFile: FtpRoot/", sText);
                    // Only the pub tree was downloaded in this test, so only its two files are
                    // expected as report rows.
                    foreach (string sRel in new[] { "pub/a.txt", "pub/sub/b.bin" })
                    {
                        byte[] b = File.ReadAllBytes(Path.Combine(srv.sHome, sRel));
                        Assert.Contains("File: FtpRoot/" + sRel + "\nMD5 Hash: " + Hex(MD5.Create(), b), sText);
                    }
                    frmRpt.Close();
                    // Setting frmRpt to null keeps finally from closing the report form a second
                    // time.
                    frmRpt = null;

                    // The case store brings the connection back, the password decrypted.
                    GlobalWeb.lstCases = new List<clsCases>();
                    clsCases.LoadCases();
                    UtilForm.OpenForm("FormFtp");
                    frm = (FormFtp)UtilForm.IsFormOpen("FormFtp");
                    Assert.True(TestEnv.WaitFor(() => TestEnv.Field<TextBox>(frm, "txtUser_").Text == sUser, 5000));
                    // The password comes back decrypted from the stored encrypted value.
                    Assert.Equal(sPass, TestEnv.Field<TextBox>(frm, "txtPassword_").Text);
                    Assert.Equal(srv.iPort.ToString(), TestEnv.Field<TextBox>(frm, "txtPort_").Text);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", sPath);
                    frmRpt?.Close();
                    // frm is the reopened form here, so CloseFtp also deletes the case folder
                    // created by this test.
                    CloseFtp(frm);
                }
            }
        });
    }
}
