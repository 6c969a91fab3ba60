/*
 * Tests FormMain's case buttons on the UI thread, each in a fresh work folder from
 * TestEnv.NewWorkDir. The first stores a case through clsCases, reads it back, then lets a
 * DialogDriver answer the two combo-box dialogs that case start opens. The second records the
 * folders the case-open button asks an opener to show, with PATH saved and restored around the
 * fake opener. Both tests set GlobalWeb statics, which later tests see too.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    public class CaseTests
    {
        [Fact]
        public void CaseStartListsStoredCasesAndTypedTextMakesANewCase() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            clsCases stored = new clsCases { CaseName = "Fraud_1", CaseNameDescr = "Fraud 1" };
            stored.LstCaptures.Add(new clsCapture { Investigator = "Mario Rossi" });
            GlobalWeb.lstCases = new System.Collections.Generic.List<clsCases> { stored };
            clsCases.SaveCases();
            // The saved store must not hold the case name as plain text, so the load below can
            // only get it back through the store's own format.
            Assert.DoesNotContain("Fraud", File.ReadAllText(GlobalVar.Glb_JsonCase));
            // The list is emptied before loading, so the items the dialog offers can only have
            // come from the file on disk.
            GlobalWeb.lstCases = new System.Collections.Generic.List<clsCases>();
            clsCases.LoadCases();

            string[] sCaseItems = null, sInvItems = null;
            using (FormMain frm = new FormMain())
            using (new DialogDriver(f =>
            {
                if (!(f is FormDialogComboBox)) return false;
                ComboBox cbo = TestEnv.Field<ComboBox>(f, "cboValue");
                string[] sItems = cbo.Items.Cast<string>().ToArray();
                // The typed text is not among the stored cases, so it becomes a new case; its ':'
                // and '/' are there to check how the name is cleaned.
                if (sCaseItems == null) { sCaseItems = sItems; cbo.Text = "New case: a/b"; }
                else { sInvItems = sItems; cbo.SelectedIndex = 0; }
                TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                return true;
            }))
            {
                // The private flag is cleared through reflection before the click, so the
                // case-start handler runs with bArgumentManage false.
                frm.GetType().GetField("bArgumentManage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(frm, false);
                TestEnv.Call(frm, "btnCaseStart_Click", frm, EventArgs.Empty);

                // Only the description "Fraud 1" is listed, not the name "Fraud_1", and the
                // investigator list comes from the stored case's capture.
                Assert.Equal(new[] { "Fraud 1" }, sCaseItems);
                Assert.Equal(new[] { "Mario Rossi" }, sInvItems);
                // A worked example: "New case: a/b" becomes "New case_ a_b", since ':' and '/'
                // each turn into '_'. The label below still shows the text as typed.
                Assert.Equal("New case_ a_b", GlobalWeb.sParamCase);
                Assert.Equal("Mario Rossi", GlobalWeb.sParamInvestigator);
                string sLabel = TestEnv.Field<Label>(frm, "lblDescription").Text;
                Assert.Contains("New case: a/b", sLabel);
                Assert.Contains("Mario Rossi", sLabel);
            }
        });

        [Fact]
        public void OpenCaseFolderOpensTheCaseFolderOrTheRoot() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            string sPath = Environment.GetEnvironmentVariable("PATH");
            // The returned path is a file that gains one line for each folder opened, which the
            // asserts below read.
            string sOpened = TestEnv.FakeOpener(sDir);
            string sRoot = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ForBrowser";
            try
            {
                using (FormMain frm = new FormMain())
                {
                    // A random case name, so its folder does not exist yet and the first click has
                    // to fall back to the root folder.
                    GlobalWeb.sParamCase = "Case_" + Guid.NewGuid().ToString("N");
                    TestEnv.Call(frm, "btnCaseOpen_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => File.Exists(sOpened), 5000));
                    // With the folder now present, the second click has to open the case folder
                    // itself.
                    Directory.CreateDirectory(sRoot + "/" + GlobalWeb.sParamCase);
                    TestEnv.Call(frm, "btnCaseOpen_Click", frm, EventArgs.Empty);
                    Assert.True(TestEnv.WaitFor(() => File.Exists(sOpened) && File.ReadAllLines(sOpened).Length == 2, 5000));
                    // The lines come in click order: first the root, then the case folder. The
                    // folder is removed afterwards so no test case stays under the user's
                    // documents.
                    Assert.Equal(new[] { sRoot, sRoot + "/" + GlobalWeb.sParamCase }, File.ReadAllLines(sOpened));
                    Directory.Delete(sRoot + "/" + GlobalWeb.sParamCase);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", sPath);
            }
        });
    }
}
