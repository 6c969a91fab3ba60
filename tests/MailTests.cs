/*
 * Drives the mail capture form through its private handlers and controls against a local IMAP
 * server that has a plain and an SSL port. Each test makes a fresh mailbox user and fills its
 * INBOX through MailKit with messages on chosen delivery days. It then opens the form with a fresh
 * working folder and case, and connects. From there the tests check downloading, date filtering,
 * ticking, saving with hash lines, and capture start and stop with the evidence files and the case
 * store. Every test runs on the UI thread via TestEnv.OnUi and ends in CloseMail, which stops a
 * running capture, closes the form and deletes the case folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ForBrowser.Utils;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Xunit;

namespace ForBrowser.Tests
{
    public class MailTests
    {
        // The dovecot of .ci/dovecot-test.sh: any user name, this password, an empty mailbox each.
        private const int iPortPlain = 10143;
        private const int iPortSsl = 10993;
        private const string sPass = "fbtest-pass";


        /// <summary>
        /// Starts the test IMAP server with the repository's script unless it is already running.
        /// </summary>
        private static void EnsureServer()
        {
            // Both ports listening means the server is already up from an earlier test, so the
            // script is not run again.
            if (TestEnv.Listening(iPortPlain) && TestEnv.Listening(iPortSsl)) return;
            // The script is searched for from the binaries' folder upward through each parent.
            // Reaching the root leaves di null and fails the assertion below.
            DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (di != null && !File.Exists(Path.Combine(di.FullName, ".ci", "dovecot-test.sh"))) di = di.Parent;
            Assert.True(di != null, ".ci/dovecot-test.sh not found");
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(di.FullName, ".ci", "dovecot-test.sh") + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // Output and error text are kept together as the failure message in case the
                // script exits non-zero.
                string sOut = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, sOut);
            }
            Assert.True(TestEnv.Listening(iPortPlain) && TestEnv.Listening(iPortSsl), "dovecot is not listening");
        }

        private static string NewUser()
        {
            EnsureServer();
            // The name is "fb" plus the first 12 hex digits of a new GUID, so every call gets a
            // mailbox no earlier test has touched.
            return "fb" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private static byte[] RawMessage(string sSubjectLine, string sBody)
        {
            // Builds a multipart message with a UTF-8 8-bit text part, a small base64 attachment
            // and a new Message-ID each time. The subject line is passed whole with its CRLF, so
            // an empty string makes a message with no Subject header.
            return Encoding.UTF8.GetBytes(
                "From: Sender <sender@example.test>\r\n" +
                "To: Investigated <investigated@example.test>\r\n" +
                sSubjectLine +
                "Date: Tue, 1 Dec 2026 10:00:00 +0100\r\n" +
                "Message-ID: <" + Guid.NewGuid().ToString("N") + "@example.test>\r\n" +
                "MIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
                "\r\n" +
                "--b1\r\n" +
                "Content-Type: text/plain; charset=utf-8\r\n" +
                "Content-Transfer-Encoding: 8bit\r\n" +
                "\r\n" +
                sBody + "\r\n" +
                "--b1\r\n" +
                "Content-Type: application/octet-stream; name=\"data.bin\"\r\n" +
                "Content-Disposition: attachment; filename=\"data.bin\"\r\n" +
                "Content-Transfer-Encoding: base64\r\n" +
                "\r\n" +
                "AAECAwT/\r\n" +
                "--b1--\r\n");
        }

        /// <summary>
        /// Appends the messages to the user's INBOX with the given delivery dates (noon local time
        /// of each day) and returns their bytes in the order given.
        /// </summary>
        private static List<byte[]> Fill(string sUser, params (string sSubjectLine, DateTime dtDay)[] msgs)
        {
            List<byte[]> lst = new List<byte[]>();
            using (ImapClient client = new ImapClient())
            {
                client.Connect("127.0.0.1", iPortPlain, MailKit.Security.SecureSocketOptions.None);
                client.Authenticate(sUser, sPass);
                foreach (var m in msgs)
                {
                    // Every message gets the same body, whose non-ASCII characters exercise the
                    // 8-bit text part.
                    byte[] bRaw = RawMessage(m.sSubjectLine, "Caffè pagato: 5 € – ok");
                    using (MemoryStream ms = new MemoryStream(bRaw))
                    {
                        // The append's internal date is noon of the given day, well inside that
                        // day, and is separate from the message's own Date header.
                        client.Inbox.Append(new AppendRequest(MimeMessage.Load(ms), MessageFlags.None, new DateTimeOffset(m.dtDay.Date.AddHours(12))));
                    }
                    // The bytes returned are the ones built here; the save test compares the saved
                    // files against them.
                    lst.Add(bRaw);
                }
                client.Disconnect(true);
            }
            return lst;
        }

        /// <summary>
        /// The mail form as FormMain's Mail button opens it, with a fresh working folder and case.
        /// </summary>
        private static FormMail OpenMail(bool bLicActive)
        {
            TestEnv.NewWorkDir();
            // The licence state is set by hand from bLicActive rather than checked with the
            // service.
            UtilLic.pSerial = string.Empty;
            UtilLic.Active = bLicActive;
            GlobalVar.Prop_Gen_AtCaptureEnd = string.Empty;
            GlobalWeb.lstCases = new List<clsCases>();
            // A unique case name per opening keeps each test's case folder separate; CloseMail
            // deletes it afterwards.
            GlobalWeb.sParamCase = "MailTest_" + Guid.NewGuid().ToString("N");
            GlobalWeb.sParamCaseDesc = "Mail test";
            GlobalWeb.sParamInvestigator = "Tester";
            UtilForm.OpenForm("FormMail");
            FormMail frm = (FormMail)UtilForm.IsFormOpen("FormMail");
            // DoEvents lets the form handle its pending messages before the test touches its
            // controls.
            Application.DoEvents();
            return frm;
        }

        private static void CloseMail(FormMail frm)
        {
            // A running capture is stopped first and waited for up to 20 seconds, because the form
            // refuses to close while capturing, as the capture test shows.
            if (frm.btnCaptureStop.Enabled) TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
            TestEnv.WaitFor(() => !frm.btnCaptureStop.Enabled, 20000);
            frm.Close();
            // The case folder lives under ForBrowser in the user's Personal folder and is removed
            // so cases don't pile up across runs.
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", GlobalWeb.sParamCase);
            if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            // Active is reset, so the next test starts with the licence off unless it asks
            // otherwise.
            UtilLic.Active = false;
        }

        private static void Connect(FormMail frm, string sUser, string sPassword, string sPort, bool bSsl)
        {
            // The fields are set through reflection by their private names, and then the Connect
            // handler is called directly, as a click would.
            TestEnv.Field<TextBox>(frm, "txtHost_").Text = "127.0.0.1";
            TestEnv.Field<TextBox>(frm, "txtPort_").Text = sPort;
            TestEnv.Field<CheckBox>(frm, "ckSSL_").Checked = bSsl;
            TestEnv.Field<TextBox>(frm, "txtUser_").Text = sUser;
            TestEnv.Field<TextBox>(frm, "txtPassword_").Text = sPassword;
            TestEnv.Call(frm, "btnConnect_Click", frm, EventArgs.Empty);
        }

        private static string Msg(FormMail frm)
        {
            return TestEnv.Field<Label>(frm, "lblMsg").Text;
        }

        private static void Download(FormMail frm)
        {
            Button btn = TestEnv.Field<Button>(frm, "btnDownloadMail");
            TestEnv.Call(frm, "btnDownloadMail_Click", frm, EventArgs.Empty);
            // Returns only once the button is enabled again and the status reads "Messages
            // downloaded.", within 20 seconds. The status text is the failure message.
            Assert.True(TestEnv.WaitFor(() => btn.Enabled && Msg(frm) == "Messages downloaded.", 20000), Msg(frm));
        }

        private static string[] GridSubjects(FormMail frm)
        {
            DataGridView dgv = TestEnv.Field<DataGridView>(frm, "dataGridView1");
            // Subjects are read in grid order; a message without a Subject header gives null.
            return dgv.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Subject"].Value).ToArray();
        }

        /// <summary>
        /// Puts the certificate the SSL port presents (copied in the validation callback) into
        /// this user's Mono trust store, named by its subject hash as Mono looks it up, and
        /// returns the file, for the caller to remove.
        /// </summary>
        private static string TrustServerCertificate()
        {
            byte[] bCert = null;
            // The validation callback accepts any certificate and copies its raw bytes, which is
            // all this handshake is for. The connection closes right after.
            using (TcpClient tc = new TcpClient("127.0.0.1", iPortSsl))
            using (SslStream ssl = new SslStream(tc.GetStream(), false, (s, c, ch, e) => { bCert = c.GetRawCertData(); return true; }))
            {
                ssl.AuthenticateAsClient("127.0.0.1");
            }
            // The DER bytes become PEM text with LF line ends, the form that openssl reads and the
            // trust store holds.
            string sPem = "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(bCert, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n") + "\n-----END CERTIFICATE-----\n";
            string sTmp = Path.GetTempFileName();
            File.WriteAllText(sTmp, sPem);
            string sHash;
            // openssl prints the certificate's subject hash, and the file is saved as that hash
            // plus ".0", the naming the doc comment says Mono looks up.
            using (Process p = Process.Start(new ProcessStartInfo("openssl", "x509 -hash -noout -in \"" + sTmp + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                sHash = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
            }
            File.Delete(sTmp);
            string sDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(sDir);
            string sFile = Path.Combine(sDir, sHash + ".0");
            File.WriteAllText(sFile, sPem);
            // The caller must delete this file, or the certificate stays trusted for this user
            // after the tests.
            return sFile;
        }

        /// <summary>
        /// A left click in the middle of a grid cell, as the mouse gives it.
        /// </summary>
        private static void ClickCell(DataGridView dgv, string sCol, int iRow)
        {
            // The click point is the centre of the cell's display rectangle. The rectangle is
            // empty when the cell is not displayed.
            System.Drawing.Rectangle r = dgv.GetCellDisplayRectangle(dgv.Columns[sCol].Index, iRow, false);
            MouseEventArgs me = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
            // The protected mouse handlers run in the order a real click raises them (down, up,
            // then click), so the grid treats its checkbox cell as it would for the mouse.
            foreach (string sOn in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                typeof(Control).GetMethod(sOn, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dgv, new object[] { me });
            Application.DoEvents();
        }

        private static bool[] Ticks(FormMail frm)
        {
            // Ticks are read from the form's list behind the grid, not from the grid cells, so
            // they show whether a click reached the data.
            return TestEnv.Field<List<MyMailMessageGrid>>(frm, "lstMsgGrid").Select(m => m.Sel).ToArray();
        }

        [Fact]
        public void ConnectListsTheFoldersAndSelectsInboxOverPlainAndSsl() => TestEnv.OnUi(() =>
        {
            string sUser = NewUser();
            FormMail frm = OpenMail(false);
            try
            {
                ListBox lst = TestEnv.Field<ListBox>(frm, "lstFolder");
                Button btnConnect = TestEnv.Field<Button>(frm, "btnConnect");

                // Four attempts in turn: a wrong password, port 9 where nothing listens, an empty
                // port that fails to parse, and finally the right settings. After each failure the
                // Connect button stays enabled for another try.
                Connect(frm, sUser, "wrong", iPortPlain.ToString(), false);
                Assert.Equal("Error: Authentication failed.", Msg(frm));
                Assert.True(btnConnect.Enabled);

                Connect(frm, sUser, sPass, "9", false);
                Assert.StartsWith("Error: ", Msg(frm));
                Assert.True(btnConnect.Enabled);

                Connect(frm, sUser, sPass, string.Empty, false);
                Assert.Equal("Error: Input string was not in a correct format.", Msg(frm));
                Assert.Empty(lst.Items);

                Connect(frm, sUser, sPass, iPortPlain.ToString(), false);
                Assert.True(Msg(frm).StartsWith("Connected."), Msg(frm));
                // The folder list is compared after sorting, so only the set of folders a new user
                // has is checked.
                Assert.Equal(new[] { "Drafts", "INBOX", "Sent" }, lst.Items.Cast<string>().OrderBy(s => s, StringComparer.Ordinal).ToArray());
                Assert.Equal("INBOX", lst.SelectedItem);
                // After a connect the button and the password box are disabled, and the session
                // log records the password as NOT LOGGED rather than its text.
                Assert.False(btnConnect.Enabled);
                Assert.False(TestEnv.Field<TextBox>(frm, "txtPassword_").Enabled);
                Assert.Contains("Pass: NOT LOGGED", TestEnv.Field<string>(frm, "sLogEmail"));
            }
            finally
            {
                CloseMail(frm);
            }
            // The form must really be closed, or the second opening would find the old one.
            Assert.Null(UtilForm.IsFormOpen("FormMail"));

            // SSL on connect, with the server's self-signed certificate trusted by this user.
            string sTrusted = TrustServerCertificate();
            frm = OpenMail(false);
            try
            {
                Connect(frm, sUser, sPass, iPortSsl.ToString(), true);
                Assert.True(Msg(frm).StartsWith("Connected."), Msg(frm));
                Assert.Equal("INBOX", TestEnv.Field<ListBox>(frm, "lstFolder").SelectedItem);
            }
            finally
            {
                // The trusted certificate is deleted before the form is closed, so it doesn't
                // outlive the test even when an assertion fails.
                File.Delete(sTrusted);
                CloseMail(frm);
            }
        });

        [Fact]
        public void DownloadFillsTheGridTicksSelectAndStopStops() => TestEnv.OnUi(() =>
        {
            string sUser = NewUser();
            DateTime dtToday = DateTime.Today;
            // Messages sit 10, 3, 2, 1 and 0 days back. The oldest falls before the default start
            // five days back, and the one two days back has no Subject. Twenty bulk messages share
            // yesterday, which leaves 23 in range.
            var msgs = new List<(string, DateTime)> { ("Subject: Too old\r\n", dtToday.AddDays(-10)), ("Subject: First\r\n", dtToday.AddDays(-3)), (string.Empty, dtToday.AddDays(-2)) };
            for (int i = 0; i < 20; i++) msgs.Add(("Subject: Bulk " + i + "\r\n", dtToday.AddDays(-1)));
            msgs.Add(("Subject: Last\r\n", dtToday));
            Fill(sUser, msgs.ToArray());

            FormMail frm = OpenMail(false);
            try
            {
                Connect(frm, sUser, sPass, iPortPlain.ToString(), false);
                // The start picker defaults to five days before today.
                Assert.Equal(dtToday.AddDays(-5), TestEnv.Field<DateTimePicker>(frm, "dateTimePicker1").Value.Date);
                ListBox lst = TestEnv.Field<ListBox>(frm, "lstFolder");
                Button btn = TestEnv.Field<Button>(frm, "btnDownloadMail");
                DataGridView dgv = TestEnv.Field<DataGridView>(frm, "dataGridView1");
                ProgressBar pb = TestEnv.Field<ProgressBar>(frm, "progressBar1");

                // No folder selected: nothing happens.
                lst.SelectedIndex = -1;
                TestEnv.Call(frm, "btnDownloadMail_Click", frm, EventArgs.Empty);
                Application.DoEvents();
                Assert.True(btn.Enabled);
                // The grid still has no data source, so nothing was fetched.
                Assert.Null(dgv.DataSource);
                lst.SelectedItem = "INBOX";

                // Stop during the download keeps what was fetched so far.
                TestEnv.Call(frm, "btnDownloadMail_Click", frm, EventArgs.Empty);
                // Stop is pressed once the progress bar shows at least one message. The grid then
                // holds 1 to 10 rows, starting with the oldest message in range.
                Assert.True(TestEnv.WaitFor(() => pb.Value >= 1, 10000));
                TestEnv.Call(frm, "btnDownloadStop_Click", frm, EventArgs.Empty);
                Assert.True(TestEnv.WaitFor(() => btn.Enabled && Msg(frm) == "Messages downloaded.", 20000), Msg(frm));
                Assert.InRange(dgv.Rows.Count, 1, 10);
                Assert.Equal("First", GridSubjects(frm)[0]);

                Download(frm);
                // The full download shows the 23 in-range messages oldest first, with the
                // subjectless one as null; the message ten days old is absent.
                string[] sExpected = new[] { "First", null }.Concat(Enumerable.Range(0, 20).Select(i => "Bulk " + i)).Concat(new[] { "Last" }).ToArray();
                Assert.Equal(sExpected, GridSubjects(frm));
                Assert.Equal("23", TestEnv.Field<Label>(frm, "lblNRow").Text);
                // The Date column holds the Date header with its offset, the same in every message
                // here, not the delivery day given when appending.
                Assert.Equal(new DateTimeOffset(new DateTime(2026, 12, 1, 10, 0, 0), TimeSpan.FromHours(1)), (DateTimeOffset)dgv.Rows[0].Cells["Date"].Value);

                // Select all ticks both the data list and the grid's Sel cells; select none clears
                // the list.
                TestEnv.Call(frm, "btnSelectAll_Click", frm, EventArgs.Empty);
                Assert.All(Ticks(frm), b => Assert.True(b));
                Assert.All(dgv.Rows.Cast<DataGridViewRow>(), r => Assert.True((bool)r.Cells["Sel"].Value));
                TestEnv.Call(frm, "btnSelectNone_Click", frm, EventArgs.Empty);
                Assert.All(Ticks(frm), b => Assert.False(b));

                // After clicking the second row's Sel cell, moving focus to another button ends
                // the cell edit, and only that message is then ticked.
                ClickCell(dgv, "Sel", 1);
                TestEnv.Field<Button>(frm, "btnSaveSelected").Focus();
                Application.DoEvents();
                Assert.Equal(new[] { false, true }.Concat(Enumerable.Repeat(false, 21)), Ticks(frm));
            }
            finally
            {
                CloseMail(frm);
            }
        });

        /// <summary>
        /// The search takes the whole start day and the whole end day, nothing before or after.
        /// </summary>
        [Fact]
        public void DateRangeSearchIncludesTheStartAndTheEndDay() => TestEnv.OnUi(() =>
        {
            string sUser = NewUser();
            // The end day is three days back. Messages lie one day before the start, on the start
            // day, on the end day and one day after. Each sits at noon, so only the two inside
            // days may come back.
            DateTime dtEnd = DateTime.Today.AddDays(-3);
            Fill(sUser, ("Subject: Day before start\r\n", dtEnd.AddDays(-4)), ("Subject: Start day\r\n", dtEnd.AddDays(-3)), ("Subject: End day\r\n", dtEnd), ("Subject: Day after end\r\n", dtEnd.AddDays(1)));

            FormMail frm = OpenMail(false);
            try
            {
                Connect(frm, sUser, sPass, iPortPlain.ToString(), false);
                TestEnv.Field<DateTimePicker>(frm, "dateTimePicker1").Value = dtEnd.AddDays(-3);
                TestEnv.Field<DateTimePicker>(frm, "dateTimePicker2").Value = dtEnd;
                Download(frm);
                Assert.Equal(new[] { "Start day", "End day" }, GridSubjects(frm));
            }
            finally
            {
                CloseMail(frm);
            }
        });

        private static string Md5Hex(byte[] b)
        {
            // Lower-case hex, two digits per byte, matching the hash lines once both are lowered.
            return string.Concat(MD5.Create().ComputeHash(b).Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// Save selected during a capture: SavedMail/<uid>.eml holds the message as the server
        /// sent it, and each file has its hash line, with SHA256 when the settings ask for it.
        /// </summary>
        [Fact]
        public void SaveSelectedWritesTheServersBytesWithTheirHashLines() => TestEnv.OnUi(() =>
        {
            string sUser = NewUser();
            // The first subject is an encoded word that the grid must show decoded. The second
            // message has no subject, and the third stays unticked.
            List<byte[]> lstRaw = Fill(sUser, ("Subject: =?utf-8?q?Fattura_n=C2=B0_7?=\r\n", DateTime.Today.AddDays(-1)), (string.Empty, DateTime.Today), ("Subject: Not ticked\r\n", DateTime.Today));

            // With the licence active, connecting starts a capture, and Save selected writes into
            // its folder.
            FormMail frm = OpenMail(true);
            string sOldSha = GlobalVar.Prop_Gen_Sha256;
            try
            {
                // SHA256 is turned on for this test only; the old setting is restored in finally.
                GlobalVar.Prop_Gen_Sha256 = "True";
                Connect(frm, sUser, sPass, iPortPlain.ToString(), false);
                // The hash log must hold the capture's start line before the download, showing
                // that the capture runs.
                Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start System Date: "), 10000));
                Download(frm);
                Assert.Equal(new[] { "Fattura n° 7", null, "Not ticked" }, GridSubjects(frm));
                DataGridView dgv = TestEnv.Field<DataGridView>(frm, "dataGridView1");
                // Only the first two rows are ticked; the third shows that unticked messages are
                // not saved.
                ClickCell(dgv, "Sel", 0);
                ClickCell(dgv, "Sel", 1);
                TestEnv.Field<Button>(frm, "btnSaveSelected").Focus();
                Application.DoEvents();
                TestEnv.Call(frm, "btnSaveSelected_Click", frm, EventArgs.Empty);
                Assert.Equal("Selected messages saved.", Msg(frm));

                // Backslashes in the stored folder are replaced by slashes so the path can be used
                // here.
                string sDir = Path.Combine(GlobalWeb.sCurrentFolderSave.Replace('\\', '/'), "SavedMail");
                List<MyMailMessageGrid> lstGrid = TestEnv.Field<List<MyMailMessageGrid>>(frm, "lstMsgGrid");
                // Each saved file is named by the message's UID plus .eml, and the folder holds
                // exactly the two ticked messages.
                Assert.Equal(new[] { lstGrid[0].Uid + ".eml", lstGrid[1].Uid + ".eml" }, Directory.GetFiles(sDir).Select(Path.GetFileName).OrderBy(x => x).ToArray());
                // Hash log lines are CRLF-separated. Only those naming SavedMail belong to this
                // save, and the loop takes them in tick order.
                string[] sLines = GlobalWeb.sStrFileHash.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(l => l.Contains("SavedMail")).ToArray();
                Assert.True(2 == sLines.Length, GlobalWeb.sStrFileHash);
                for (int i = 0; i < 2; i++)
                {
                    string sFile = Path.Combine(sDir, lstGrid[i].Uid + ".eml");
                    byte[] bSaved = File.ReadAllBytes(sFile);
                    // The saved bytes must equal the message exactly as built and appended.
                    Assert.Equal(lstRaw[i], bSaved);
                    // "<date>: <path>, MD5=<hex> SHA256=<hex>", read as the report reads it.
                    string sLine = sLines[i];
                    // The text after the first ": " must split at its comma into exactly the path
                    // and the hash part.
                    string[] sParts = sLine.Substring(sLine.IndexOf(": ") + 2).Split(',');
                    Assert.True(2 == sParts.Length, sLine);
                    Assert.Equal(sFile, sParts[0].Replace('\\', '/'));
                    string sSha = string.Concat(SHA256.Create().ComputeHash(bSaved).Select(x => x.ToString("x2")));
                    // The hash part, leading space included, is compared case-insensitively, for
                    // example " MD5=<32 hex> SHA256=<64 hex>".
                    Assert.Equal((" MD5=" + Md5Hex(bSaved) + " SHA256=" + sSha).ToLowerInvariant(), sParts[1].ToLowerInvariant());
                    // The text before the first ": " must parse as a date.
                    Assert.True(DateTime.TryParse(sLine.Substring(0, sLine.IndexOf(": ")), out _), sLine);
                }
            }
            finally
            {
                GlobalVar.Prop_Gen_Sha256 = sOldSha;
                CloseMail(frm);
            }
        });

        /// <summary>
        /// Capture start (with the connection) and stop, behind the licence set active by the test:
        /// the hash log with the MD5 shown, the log, the case JSON with the Mail fields and the
        /// encrypted password, the case store; the next opening prefills the connection.
        /// </summary>
        [Fact]
        public void CaptureStartAndStopWriteTheEvidenceFilesAndTheCase() => TestEnv.OnUi(() =>
        {
            string sUser = NewUser();
            FormMail frm = OpenMail(true);
            // The recorder is open, as FormMain's StartNavigation leaves it; audio can't start here.
            UtilForm.OpenForm("FormRecorder", 100, 50, false);
            // Any form that TestEnv.MessageBoxText reads as a message box is answered with OK; for
            // other forms the callback returns false.
            DialogDriver driver = new DialogDriver(f => { if (TestEnv.MessageBoxText(f) == null) return false; f.DialogResult = DialogResult.OK; return true; });
            try
            {
                Connect(frm, sUser, sPass, iPortPlain.ToString(), false);
                // With the licence active, connecting starts a capture: Stop is enabled and Start
                // disabled.
                Assert.True(frm.btnCaptureStop.Enabled);
                Assert.False(frm.btnCaptureStart.Enabled);
                Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start System Date: "), 10000));
                // The folder and timestamp are kept now, because the file names checked after the
                // stop are built from them.
                string sCapt = GlobalWeb.sCurrentFolderSave.Replace('\\', '/');
                string sDt = GlobalWeb.sCurrentDateTime;

                // Closing is refused while the capture runs.
                frm.Close();
                Assert.NotNull(UtilForm.IsFormOpen("FormMail"));

                TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
                Assert.True(TestEnv.WaitFor(() => frm.btnCaptureStart.Enabled, 20000));

                // The MD5 file is named from the capture time. Its hash must equal the MD5 the
                // capture reports, and it holds the stop line.
                string sMd5File = Path.Combine(sCapt, "MD5_" + sDt + ".txt");
                Assert.Equal(GlobalWeb.MyCapt.Md5, Md5Hex(File.ReadAllBytes(sMd5File)), StringComparer.OrdinalIgnoreCase);
                Assert.Contains("Stop System Date: ", File.ReadAllText(sMd5File));
                string sLog = File.ReadAllText(Path.Combine(sCapt, "Log_ForBrowser_" + sDt + ".txt"));
                Assert.Contains(": Email capture", sLog);
                Assert.Contains(": Authentication -> Ok", sLog);
                Assert.Contains(": Folder getted -> INBOX", sLog);
                Assert.Contains("MD5_" + sDt + ".txt, MD5=", sLog);
                string sAvi = Path.Combine(sCapt, "ForVideo", "ForVideo.avi");
                // The video file is listed under the capture's own backslashed path, so the
                // comparison ignores case.
                Assert.Contains(GlobalWeb.sCurrentFolderForVideo + "\\ForVideo.avi, MD5=" + Md5Hex(File.ReadAllBytes(sAvi)), sLog, StringComparison.OrdinalIgnoreCase);

                // The case JSON sits in the capture folder's parent, named after the case. It
                // keeps the mail settings with the password only in UtilString.Encrypt form.
                string sJson = File.ReadAllText(Path.Combine(Path.GetDirectoryName(sCapt), GlobalWeb.sParamCase + ".json"));
                Assert.Contains("\"MailHost\": \"127.0.0.1\"", sJson);
                Assert.Contains("\"MailPort\": \"" + iPortPlain + "\"", sJson);
                Assert.Contains("\"MailUser\": \"" + sUser + "\"", sJson);
                Assert.Contains("\"MailSSL\": false", sJson);
                Assert.Contains("\"MailPass\": \"" + UtilString.Encrypt(sPass, "YOUR_MAIL_ENCRYPTION_KEY") + "\"", sJson);
                Assert.DoesNotContain(sPass, sJson);
                Assert.True(File.Exists(GlobalVar.Glb_JsonCase));
                // With the capture stopped, Close now succeeds.
                Assert.False(frm.btnCaptureStop.Enabled);
                frm.Close();
                Assert.Null(UtilForm.IsFormOpen("FormMail"));

                // The case store brings the connection back, the password decrypted.
                GlobalWeb.lstCases = new List<clsCases>();
                clsCases.LoadCases();
                UtilForm.OpenForm("FormMail");
                frm = (FormMail)UtilForm.IsFormOpen("FormMail");
                Assert.True(TestEnv.WaitFor(() => TestEnv.Field<TextBox>(frm, "txtUser_").Text == sUser, 5000));
                Assert.Equal(sPass, TestEnv.Field<TextBox>(frm, "txtPassword_").Text);
                Assert.Equal(iPortPlain.ToString(), TestEnv.Field<TextBox>(frm, "txtPort_").Text);
            }
            finally
            {
                // The driver and recorder go first. CloseMail then finds the capture stopped and
                // only closes the form.
                driver.Dispose();
                UtilForm.CloseForm("FormRecorder");
                CloseMail(frm);
            }
        });
    }
}
