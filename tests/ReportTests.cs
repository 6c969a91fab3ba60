/*
 * Drives the report generator end to end. Each test resets the shared capture state in GlobalWeb
 * and builds one or more captures under the personal-folder ForBrowser root. It then opens
 * FormGenerateReport through FormMain's button handler and calls private handlers by name through
 * TestEnv. Capture reproduces what the capture forms and FormBrowserBase.StopCapture leave on
 * disk, and DocxText flattens the produced docx so assertions can match consecutive report lines
 * joined by newlines. GlobalWeb, GlobalVar and the case root are process-wide, so each test
 * restores the globals it changes and deletes its GUID-named case folder in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    /// <summary>
    /// Every test runs its body through TestEnv.OnUi, because it creates and drives WinForms forms.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Case folders, the docx and the warnings file land under this root. Each test names its
        /// case with a fresh GUID, so the cleanup in finally can only delete that test's own
        /// folder.
        /// </summary>
        private static readonly string sRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser");

        /// <summary>
        /// The program reads img\logo_*.png from its own folder, which is the working folder.
        /// </summary>
        private static string NewWorkDirWithImages()
        {
            // The logos are copied from the test binaries' img folder. The report can then embed
            // its logo, which is the single pic element left when screenshots are off.
            string sDir = TestEnv.NewWorkDir();
            Directory.CreateDirectory(Path.Combine(sDir, "img"));
            foreach (string sFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "img")))
                File.Copy(sFile, Path.Combine(sDir, "img", Path.GetFileName(sFile)));
            return sDir;
        }

        /// <summary>
        /// One capture as the capture forms make it: Reset, the files and hash lines written
        /// during it, then the browser's StopCapture (hash log, file log, case store).
        /// </summary>
        private static clsCapture Capture(string sCase, string sDesc, string sInvestigator, Action fill)
        {
            // These case parameters must be set before Reset. Every Capture call with the same
            // sCase joins one case in GlobalWeb.lstCases, as the first test relies on when it
            // looks the case up with Single.
            GlobalWeb.sParamCase = sCase;
            GlobalWeb.sParamCaseDesc = sDesc;
            GlobalWeb.sParamInvestigator = sInvestigator;
            UtilLic.pSerial = UtilLic.pSerialFile = "TESTSERIAL";
            GlobalWeb.Reset();
            // Waits up to 5 s for the start line, so the lines fill appends always come after the
            // hash log header.
            Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("Start System Date: "), 5000));
            fill();
            // Read before StopCapture. The returned object is expected to carry the folder,
            // date-time stamp, start and end times and MD5 that the report tests check afterwards.
            clsCapture capt = GlobalWeb.MyCapt;
            // The TLS key log chromium keeps during a browser capture.
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalWeb.sCurrentFileSSLKeys));
            // AppendAllText creates the key file empty if it is missing and leaves an existing
            // one's content untouched.
            File.AppendAllText(GlobalWeb.sCurrentFileSSLKeys, string.Empty);
            using (FormBrowserBase fb = new FormBrowserBase())
            {
                fb.StopCapture();
                // StopCapture goes on after its awaits; its splash closes when it ends.
                Assert.True(TestEnv.WaitFor(() => UtilForm.IsFormOpen("FormSplash") == null, 30000));
            }
            // The file log existing is what shows that StopCapture ran through to its end.
            Assert.True(File.Exists(GlobalWeb.sCurrentFileLog));
            return capt;
        }

        private static FormGenerateReport OpenReportForm()
        {
            // The report form is opened the way the main form's button opens it. FormMain is
            // disposed at once, so the report form has to be found among the open forms
            // afterwards.
            using (FormMain frmMain = new FormMain())
            {
                TestEnv.Call(frmMain, "btnGenerateReport_Click", frmMain, EventArgs.Empty);
            }
            FormGenerateReport frm = (FormGenerateReport)UtilForm.IsFormOpen("FormGenerateReport");
            Assert.NotNull(frm);
            // The tests read the capture list only after bFirstLoad has turned false, waiting up
            // to 5 s for it.
            Assert.True(TestEnv.WaitFor(() => !TestEnv.Field<bool>(frm, "bFirstLoad"), 5000));
            return frm;
        }

        /// <summary>
        /// The document body as text: one line per non-empty text element.
        /// </summary>
        private static string DocxText(string sDocx, out string sXml)
        {
            // A docx is a zip archive. Only word/document.xml is read, because it holds both the
            // body text and the drawing extents the tests inspect, and it is also handed back raw
            // through sXml.
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(sDocx))
            using (StreamReader sr = new StreamReader(zf.GetInputStream(zf.GetEntry("word/document.xml"))))
            {
                sXml = sr.ReadToEnd();
            }
            // The text of each w:t run is HTML-decoded (&amp; becomes &) and empty runs are
            // dropped. Runs for a file name and its hash therefore become separate lines joined by
            // \n, which is why the assertions put \n between a label and its value.
            return string.Join("\n", Regex.Matches(sXml, "<w:t[^>]*>([^<]*)</w:t>").Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).Where(s => s.Length > 0));
        }

        private static string Hex(byte[] bHash)
        {
            // For example, {0xAB, 0x01} becomes "AB-01" from BitConverter and then "ab01", the
            // lower-case form the report's hash rows are matched against.
            return BitConverter.ToString(bHash).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Two empty captures of one case plus an unrelated case. The select dialog offers both
        /// descriptions, and choosing one fills the capture list. The All and None buttons then
        /// drive the item checks and the counter label together.
        /// </summary>
        [Fact]
        public void SelectCaseListsItsCapturesWithAllNoneAndOptions() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            string sCase = "RptSel_" + Guid.NewGuid().ToString("N");
            // A second case is seeded first, so the dialog's combo box has two entries and this
            // one comes first in the list.
            GlobalWeb.lstCases = new List<clsCases> { new clsCases { CaseName = "RptOther_" + Guid.NewGuid().ToString("N"), CaseNameDescr = "Other case" } };
            // With no case chosen, the form opens with an empty capture list, as asserted after it
            // opens.
            GlobalWeb.sReportCase = null;
            FormGenerateReport frm = null;
            try
            {
                // The fill action is empty, so these captures hold only what Reset and StopCapture
                // write.
                clsCapture capt1 = Capture(sCase, "Select case", "Anna Bianchi", () => { });
                clsCapture capt2 = Capture(sCase, "Select case", "Anna Bianchi", () => { });
                // A capture whose folder is gone is not listed.
                GlobalWeb.lstCases.Single(c => c.CaseName == sCase).LstCaptures.Add(new clsCapture { CaptureFolder = capt2.CaptureFolder + "_gone" });

                frm = OpenReportForm();
                CheckedListBox lst = TestEnv.Field<CheckedListBox>(frm, "CkLstCaptures");
                Label lblNum = TestEnv.Field<Label>(frm, "lblNum");
                Assert.Empty(lst.Items);

                string[] sItems = null;
                // The driver handles only the FormDialogComboBox that btnSelectCase_Click opens.
                // It records the offered descriptions, selects this case's description and presses
                // OK.
                using (new DialogDriver(f =>
                {
                    if (!(f is FormDialogComboBox)) return false;
                    ComboBox cbo = TestEnv.Field<ComboBox>(f, "cboValue");
                    sItems = cbo.Items.Cast<string>().ToArray();
                    cbo.SelectedItem = "Select case";
                    TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                    return true;
                }))
                {
                    TestEnv.Call(frm, "btnSelectCase_Click", frm, EventArgs.Empty);
                }
                // The seeded case comes first and the case that Capture added comes second.
                Assert.Equal(new[] { "Other case", "Select case" }, sItems);
                Assert.Equal(sCase, GlobalWeb.sReportCase);
                Assert.EndsWith(": Select case", TestEnv.Field<Label>(frm, "lblDescription").Text);
                // Only the two real captures are listed, in capture order, without the "_gone"
                // entry. Both start checked, so the counter reads 2.
                Assert.Equal(new[] { capt1.CaptureFolder, capt2.CaptureFolder }, lst.Items.Cast<string>().ToArray());
                Assert.Equal(2, lst.CheckedItems.Count);
                Assert.Equal("2", lblNum.Text);

                // A manual uncheck moves the counter from 2 to 1 without any button press.
                lst.SetItemChecked(0, false);
                Assert.Equal("1", lblNum.Text);
                TestEnv.Call(frm, "btnNone_Click", frm, EventArgs.Empty);
                Assert.Empty(lst.CheckedItems);
                Assert.Equal("0", lblNum.Text);
                TestEnv.Call(frm, "btnAllCases_Click", frm, EventArgs.Empty);
                Assert.Equal(2, lst.CheckedItems.Count);
                Assert.Equal("2", lblNum.Text);

                // All three report options start checked. btnCksNone and btnCksAll switch all
                // three together.
                string[] sOptions = { "ckScreenshot", "ckMedia", "ckSHA256" };
                Assert.All(sOptions, s => Assert.True(TestEnv.Field<CheckBox>(frm, s).Checked));
                TestEnv.Call(frm, "btnCksNone_Click", frm, EventArgs.Empty);
                Assert.All(sOptions, s => Assert.False(TestEnv.Field<CheckBox>(frm, s).Checked));
                TestEnv.Call(frm, "btnCksAll_Click", frm, EventArgs.Empty);
                Assert.All(sOptions, s => Assert.True(TestEnv.Field<CheckBox>(frm, s).Checked));
            }
            finally
            {
                frm?.Close();
                if (Directory.Exists(Path.Combine(sRoot, sCase))) Directory.Delete(Path.Combine(sRoot, sCase), true);
            }
        });

        /// <summary>
        /// A browser, a mail and an FTP capture of one case, then Create report: the docx holds the
        /// case, the investigators, the dates, the hash rows with relative names, the screenshots
        /// at their size, the media, mail and FTP sections; the file missing from the first
        /// capture goes to the warnings file even though later captures are whole.
        /// </summary>
        [Fact]
        public void CreateReportWritesTheDocxOfAllCapturesAndTheWarnings() => TestEnv.OnUi(() =>
        {
            string sDir = NewWorkDirWithImages();
            string sCase = "RptDoc_" + Guid.NewGuid().ToString("N");
            // The global SHA256 setting and PATH are both put back in finally, since this test
            // changes the first and runs the fake opener with the second.
            string sOldSha = GlobalVar.Prop_Gen_Sha256;
            string sPath = Environment.GetEnvironmentVariable("PATH");
            GlobalWeb.lstCases = new List<clsCases>();
            // SHA256 is switched on globally so hash lines carry SHA256. The report's own SHA256
            // option then decides whether it is printed, as the second report run shows.
            GlobalVar.Prop_Gen_Sha256 = "True";
            byte[] bMedia = System.Text.Encoding.ASCII.GetBytes("media body");
            FormGenerateReport frm = null;
            try
            {
                // Browser capture: a URL section, two media files hashed through AddHashes, then a
                // screenshot section holding two images.
                clsCapture cWeb = Capture(sCase, "Report case", "Anna Bianchi", () =>
                {
                    GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitUrl, "http://127.0.0.1/");
                    File.WriteAllBytes(GlobalWeb.sCurrentFolderMedia + "\\" + "page.js", bMedia);
                    GlobalWeb.sStrFileHash += UtilString.AddHashes(GlobalWeb.sCurrentFolderMedia + "\\" + "page.js");
                    // gone.css gets its hash line now and is deleted after the capture. Its row
                    // therefore names a file that no longer exists.
                    File.WriteAllBytes(GlobalWeb.sCurrentFolderMedia + "\\" + "gone.css", bMedia);
                    GlobalWeb.sStrFileHash += UtilString.AddHashes(GlobalWeb.sCurrentFolderMedia + "\\" + "gone.css");
                    GlobalWeb.sStrFileHash += GlobalWeb.sSplitScreenshot;
                    string sShot = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Screen_" + DateTime.Now.Ticks.ToString() + ".jpg";
                    // One image narrower than the page and one wider. The 1230x900 image should
                    // come out in the docx at half size, 615x450.
                    Size[] sizes = { new Size(320, 200), new Size(1230, 900) };
                    for (int i = 0; i < sizes.Length; i++)
                    {
                        string sFile = Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sShot.Replace(".jpg", "_s_" + i.ToString() + ".jpg"));
                        using (Bitmap bmp = new Bitmap(sizes[i].Width, sizes[i].Height))
                        {
                            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                            bmp.Save(sFile.Replace('\\', '/'));
                        }
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(sFile);
                    }
                });
                // Deleted only after StopCapture has logged its hash, so it is the first capture
                // that lacks a file while the later ones are whole.
                File.Delete(cWeb.CaptureFolder + "\\media\\gone.css");

                // Mail capture: host and user are set on MyCapt, and an .eml is written under
                // SavedMail. Its hash line is built by hand in the "time: path, hashes" form from
                // the string's hashes.
                clsCapture cMail = Capture(sCase, "Report case", "Mario Rossi", () =>
                {
                    GlobalWeb.MyCapt.MailHost = "127.0.0.1";
                    GlobalWeb.MyCapt.MailUser = "box@test";
                    string sMailDir = Path.Combine(GlobalWeb.sCurrentFolderSave, "SavedMail");
                    Directory.CreateDirectory(sMailDir);
                    string sFileOut = Path.Combine(sMailDir, "42.eml");
                    string sEml = "Subject: test\r\n\r\nbody\r\n";
                    string sFileHashes = UtilString.CalculateHashesOnString(sEml);
                    File.WriteAllText(sFileOut, sEml);
                    GlobalWeb.sStrFileHash += DateTime.Now.ToString() + ": " + sFileOut + ", " + sFileHashes + "\r\n";
                });

                // FTP capture: a file under FtpRoot/pub is hashed like any other file and should
                // appear in the Ftp section under a relative name.
                clsCapture cFtp = Capture(sCase, "Report case", "Mario Rossi", () =>
                {
                    GlobalWeb.MyCapt.FtpHost = "127.0.0.1";
                    GlobalWeb.MyCapt.FtpUser = "ftpuser";
                    string sFtpFile = Path.Combine(GlobalWeb.sCurrentFolderSave, "FtpRoot", "pub", "readme.txt");
                    Directory.CreateDirectory(Path.GetDirectoryName(sFtpFile));
                    File.WriteAllBytes(sFtpFile, bMedia);
                    GlobalWeb.sStrFileHash += UtilString.AddHashes(sFtpFile);
                });

                // Every path the report asks to open is expected to land in sOpened, one per line.
                string sOpened = TestEnv.FakeOpener(sDir);
                GlobalWeb.sReportCase = sCase;
                GlobalWeb.sReportCaseDesc = "Report case";
                frm = OpenReportForm();
                // All three captures of the case are listed and checked when the form opens.
                Assert.Equal(3, TestEnv.Field<CheckedListBox>(frm, "CkLstCaptures").CheckedItems.Count);
                TestEnv.Call(frm, "btnCreateReport_Click", frm, EventArgs.Empty);
                // The create button is enabled again once the run is over.
                Assert.True(TestEnv.Field<Button>(frm, "btnCreateReport").Enabled);

                string sCaseDir = Path.Combine(sRoot, sCase);
                // Exactly one docx and one warnings file are expected, and the warnings file name
                // is the docx base name plus _ReportWarnings.txt.
                string sDocx = Directory.GetFiles(sCaseDir, sCase + "_*.docx").Single();
                string sWarn = Directory.GetFiles(sCaseDir, sCase + "_*_ReportWarnings.txt").Single();
                Assert.Equal(Path.GetFileNameWithoutExtension(sDocx) + "_ReportWarnings.txt", Path.GetFileName(sWarn));
                // Both files get opened after creation. Their order is not fixed, so both sides
                // are sorted before comparing.
                Assert.True(TestEnv.WaitFor(() => File.Exists(sOpened) && File.ReadAllLines(sOpened).Length == 2, 5000));
                Assert.Equal(new[] { sDocx, sWarn }.OrderBy(s => s), File.ReadAllLines(sOpened).OrderBy(s => s));

                string sWarnText = File.ReadAllText(sWarn);
                Assert.Contains("Report warning(s) case: " + sCase, sWarnText);
                // The warning carries the first capture's stamp and names the missing media file,
                // even though the later captures are complete.
                Assert.Contains("WARNING: " + cWeb.CaptureDateTime + ", MD5Media file ", sWarnText);
                Assert.Contains("gone.css -> missing", sWarnText);

                string sXml;
                string sText = DocxText(sDocx, out sXml);
                char c = Path.DirectorySeparatorChar;
                Assert.Contains("Report case", sText);
                foreach (clsCapture capt in new[] { cWeb, cMail, cFtp })
                {
                    // The start and end times, MD5 and the two main file names must appear for
                    // each of the three captures.
                    Assert.Contains(capt.dtCaptureStart.ToString(), sText);
                    Assert.Contains(capt.dtCaptureEnd.ToString(), sText);
                    Assert.Contains(capt.Md5, sText);
                    Assert.Contains("File: MD5_" + capt.CaptureDateTime + ".txt", sText);
                    Assert.Contains("File: Log_Request_" + capt.CaptureDateTime + ".txt", sText);
                }
                Assert.Contains("Anna Bianchi", sText);
                Assert.Contains("Mario Rossi", sText);
                // No row shows an absolute path under the root: file names are written relative to
                // the capture folder.
                Assert.DoesNotContain("File: " + sRoot, sText);

                string sMd5 = Hex(System.Security.Cryptography.MD5.Create().ComputeHash(bMedia));
                string sSha = Hex(System.Security.Cryptography.SHA256.Create().ComputeHash(bMedia));
                // A hash row spans three lines: File, MD5 Hash and SHA256 Hash. The path uses the
                // platform separator, although the log wrote backslashes.
                Assert.Contains("File: media" + c + "page.js\nMD5 Hash: " + sMd5 + "\nSHA256 Hash: " + sSha, sText);
                Assert.Contains("File: media" + c + "gone.css", sText);
                Assert.Contains("WARNING: file missing", sText);
                // The label and the value are separate text runs, hence the newline after "Email
                // host: ".
                Assert.Contains("Email host: \n127.0.0.1", sText);
                Assert.Contains("File: SavedMail" + c + "42.eml\nMD5 Hash: ", sText);
                Assert.Contains("Ftp host: \n127.0.0.1", sText);
                Assert.Contains("File: FtpRoot" + c + "pub" + c + "readme.txt\nMD5 Hash: " + sMd5, sText);
                Assert.Matches("File: ScreenShot" + Regex.Escape(c.ToString()) + "[^\n]*_s_0\\.jpg\nMD5 Hash: ", sText);

                // The logo plus both screenshots: the small one at its own size, the large one
                // scaled to the page width (10857 EMU a pixel).
                Assert.Equal(3, Regex.Matches(sXml, "<pic:pic\\b").Count);
                Assert.Contains("<wp:extent cx=\"" + (320 * 10857) + "\" cy=\"" + (200 * 10857) + "\"", sXml);
                // The 1230x900 image is halved to keep its ratio: 615*10857 = 6677055 and
                // 450*10857 = 4885650 EMU.
                Assert.Contains("<wp:extent cx=\"" + (615 * 10857) + "\" cy=\"" + (450 * 10857) + "\"", sXml);

                // With the options off, the report leaves out screenshots, media and SHA256.
                File.Delete(sDocx);
                File.Delete(sWarn);
                // Only the option boxes are switched off for the second run; the case and its
                // checked captures stay as they were.
                TestEnv.Call(frm, "btnCksNone_Click", frm, EventArgs.Empty);
                TestEnv.Call(frm, "btnCreateReport_Click", frm, EventArgs.Empty);
                sText = DocxText(Directory.GetFiles(sCaseDir, sCase + "_*.docx").Single(), out sXml);
                // Only the logo image is left.
                Assert.Single(Regex.Matches(sXml, "<pic:pic\\b"));
                Assert.DoesNotContain("SHA256 Hash", sText);
                Assert.DoesNotContain("File: media", sText);
                Assert.DoesNotContain("File: ScreenShot", sText);
                // Mail rows do not depend on the media option, so they stay in the report.
                Assert.Contains("File: SavedMail" + c + "42.eml", sText);
                // With media left out, the missing gone.css is never reached, so no warnings file
                // is produced.
                Assert.Empty(Directory.GetFiles(sCaseDir, "*_ReportWarnings.txt"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", sPath);
                GlobalVar.Prop_Gen_Sha256 = sOldSha;
                frm?.Close();
                if (Directory.Exists(Path.Combine(sRoot, sCase))) Directory.Delete(Path.Combine(sRoot, sCase), true);
            }
        });

        /// <summary>
        /// Before the case folder exists, the button opens the root. Once it exists, the button
        /// opens the case folder, written as root + "/" + case.
        /// </summary>
        [Fact]
        public void OpenCaseFolderOpensTheReportCaseFolderOrTheRoot() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            string sPath = Environment.GetEnvironmentVariable("PATH");
            string sCase = "RptOpen_" + Guid.NewGuid().ToString("N");
            GlobalWeb.lstCases = new List<clsCases> { new clsCases { CaseName = sCase, CaseNameDescr = "Open case" } };
            GlobalWeb.sReportCase = sCase;
            FormGenerateReport frm = null;
            try
            {
                string sOpened = TestEnv.FakeOpener(sDir);
                frm = OpenReportForm();
                TestEnv.Call(frm, "btnOpenCaseFolder_Click", frm, EventArgs.Empty);
                Assert.True(TestEnv.WaitFor(() => File.Exists(sOpened), 5000));
                // The case folder is created between the two clicks so that the second click takes
                // the other branch.
                Directory.CreateDirectory(Path.Combine(sRoot, sCase));
                TestEnv.Call(frm, "btnOpenCaseFolder_Click", frm, EventArgs.Empty);
                Assert.True(TestEnv.WaitFor(() => File.ReadAllLines(sOpened).Length == 2, 5000));
                Assert.Equal(new[] { sRoot, sRoot + "/" + sCase }, File.ReadAllLines(sOpened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", sPath);
                frm?.Close();
                if (Directory.Exists(Path.Combine(sRoot, sCase))) Directory.Delete(Path.Combine(sRoot, sCase), true);
            }
        });

        /// <summary>
        /// The rows the report reads: in Log_ForBrowser_ only hash rows naming the case; in MD5_
        /// the main files between "Stop Capture" and "Stop System Date: ", media rows only before
        /// "Stop Capture" (a comma in the name kept), mail and FTP rows anywhere, nslookup blocks up
        /// to the dashed line, screenshot rows; paths logged with backslashes come out relative;
        /// SHA256 only when asked.
        /// </summary>
        [Fact]
        public void ReportParsesTheHashRowsOfTheLogAndMd5Files() => TestEnv.OnUi(() =>
        {
            string sDir = NewWorkDirWithImages();
            string sCase = "RptRule_" + Guid.NewGuid().ToString("N");
            // Fixed capture stamp. The report looks for MD5_<stamp>.txt and
            // Log_ForBrowser_<stamp>.txt and matches rows by it.
            string sDt = "2031-01-02_03-04-005";
            // sCapt is the backslash form stored in the logs and in CaptureFolder, while sReal is
            // the path used to create files. The byte sizes asserted below show that the report
            // reaches the real files through sCapt.
            string sCapt = sDir + "\\" + sCase + "\\" + sDt;
            string sReal = Path.Combine(sDir, sCase, sDt);
            Directory.CreateDirectory(Path.Combine(sReal, "media"));
            // Five bytes and a comma in the name. The row must keep "a,b.jpg" whole rather than
            // split at the comma, and report "Dimensione: 5 bytes".
            File.WriteAllText(Path.Combine(sReal, "media", "a,b.jpg"), "12345");
            // Three bytes, the size checked on the Log_Request main-file row.
            File.WriteAllText(Path.Combine(sReal, "Log_Request_" + sDt + ".txt"), "123");
            string sDash = "-------------------------------------------------------------------";
            // Only hash rows naming this capture are read from this log, so the "Email capture"
            // line is skipped. The MD5 file's row gives AA11, and the ForAudio row names a file
            // that does not exist, so it gets a missing warning.
            File.WriteAllText(Path.Combine(sReal, "Log_ForBrowser_" + sDt + ".txt"),
                "1/2/2031 10:00:00: Email capture\r\n" +
                "1/2/2031 10:00:01: " + sCapt + "\\MD5_" + sDt + ".txt, MD5=AA11 SHA256=BB22\r\n" +
                "1/2/2031 10:00:02: " + sCapt + "\\ForVideo\\ForAudio.wav, MD5=CC33\r\n");
            // Before "Stop Capture" come an nslookup block closed by the dashed line, then media,
            // screenshot, mail and FTP rows. After it come the Log_Request main row and a late
            // media row. "Stop System Date: " ends the main files.
            File.WriteAllText(Path.Combine(sReal, "MD5_" + sDt + ".txt"),
                "Case: rules, investigator: x\r\n" +
                "1/2/2031 10:00:00: nslookup 127.0.0.1\r\nName: localhost\r\n" + sDash + "\r\nUrl: http://127.0.0.1/\r\n" + sDash + "\r\n" +
                "1/2/2031 10:00:03: " + sCapt + "\\media\\a,b.jpg, MD5=DD44 SHA256=EE55\r\n" +
                "1/2/2031 10:00:04: " + sCapt + "\\ScreenShot\\x_Screen_1_s_0.jpg, MD5=FF66\r\n" +
                "1/2/2031 10:00:05: " + sCapt + "\\SavedMail\\7.eml, MD5=AB12\r\n" +
                "1/2/2031 10:00:06: " + sCapt + "\\FtpRoot\\d\\f.txt, MD5=CD34\r\n" +
                sDash + "\r\nStop Capture\r\n" + sDash + "\r\n" +
                "1/2/2031 10:00:07: " + sCapt + "\\Log_Request_" + sDt + ".txt, MD5=EF56 SHA256=FA78\r\n" +
                "1/2/2031 10:00:08: " + sCapt + "\\media\\late.js, MD5=1111\r\n" +
                "Stop System Date: 1/2/2031 10:00:09\r\n");
            clsCases cas = new clsCases { CaseName = sCase, CaseNameDescr = "Rules" };
            // One capture is added by hand, with folder, stamp and investigator set directly
            // because no Capture run happens here.
            cas.LstCaptures.Add(new clsCapture { CaptureFolder = sCapt, CaptureDateTime = sDt, Investigator = "Anna Bianchi" });
            GlobalWeb.lstCases = new List<clsCases> { cas };
            GlobalWeb.sReportCase = sCase;
            GlobalWeb.sReportCaseDesc = "Rules";

            // OOpenOffice is driven directly: DocCreate, then one AddCaptureDetail, then DocWrite.
            // Among the flags passed is the one that leaves SHA256 out, as the assertions show.
            OOpenOffice rpt = new OOpenOffice();
            rpt.DocCreate();
            rpt.AddCaptureDetail(1, sCapt, true, true, true, false, true, true, true);
            rpt.DocWrite(Path.Combine(sDir, "rules.docx"));
            string sXml;
            string sText = DocxText(Path.Combine(sDir, "rules.docx"), out sXml);
            char c = Path.DirectorySeparatorChar;

            // The nslookup lines up to the dashed line go under "Navigazione:". The "Url:" line is
            // not kept, since the main files label follows straight after.
            Assert.Contains("Navigazione:\n1/2/2031 10:00:00: nslookup 127.0.0.1\nName: localhost\nFile(s) Principali: ", sText);
            Assert.DoesNotContain("Email capture", sText);
            Assert.Contains("File: MD5_" + sDt + ".txt\nMD5 Hash: AA11\nDimensione: ", sText);
            Assert.Contains("File: ForVideo" + c + "ForAudio.wav\nMD5 Hash: CC33\nWARNING: file missing", sText);
            Assert.Contains("File: Log_Request_" + sDt + ".txt\nMD5 Hash: EF56\nDimensione: 3 bytes", sText);
            Assert.Contains("File: media" + c + "late.js\nMD5 Hash: 1111\nWARNING: file missing", sText);
            Assert.Contains("Email\nFile: SavedMail" + c + "7.eml\nMD5 Hash: AB12", sText);
            Assert.Contains("Ftp\nFile: FtpRoot" + c + "d" + c + "f.txt\nMD5 Hash: CD34", sText);
            Assert.Contains("File: ScreenShot" + c + "x_Screen_1_s_0.jpg\nMD5 Hash: FF66\nWARNING: file missing", sText);
            Assert.Contains("Files(s):\nFile: media" + c + "a,b.jpg\nMD5 Hash: DD44\nDimensione: 5 bytes", sText);
            // late.js is listed exactly once, even though its row sits after "Stop Capture".
            Assert.Single(Regex.Matches(sText, "late\\.js"));
            Assert.DoesNotContain("SHA256 Hash", sText);
            Assert.DoesNotContain("File: " + sDir, sText);
            // The missing screenshot also goes into ReportWarnings, under the ImgHash label with
            // the capture stamp.
            Assert.Contains(sDt + ", ImgHash file ", rpt.ReportWarnings);
        });
    }
}
