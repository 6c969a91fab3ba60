/*
 * Lets the user pick a case, check which of its capture folders go into a report, set the media,
 * SHA256 and screenshot options, and build a .docx report through OOpenOffice. The chosen case is
 * kept in GlobalWeb.sReportCase and GlobalWeb.sReportCaseDesc, which this form both reads and
 * writes. LoadCases fills the checked list from GlobalWeb.lstCases, keeping only capture folders
 * that still exist under the user's Personal folder in ForBrowser\<case>. A label counts the
 * checked captures and is refreshed after bulk changes and during ItemCheck, before CheckedItems
 * reflects the pending change. Creating a report saves it in the case folder and opens it, then
 * writes and opens a warnings text file when the report collected any.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Threading;
using ForBrowser.Utils;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Reflection;

namespace ForBrowser
{
    public partial class FormGenerateReport : FormBase
    {
        /// <summary>
        /// Source of the localized dialog texts "CaseSelect.Title" and "CaseSelect.Msg", read from
        /// ForBrowserStrings in the assembly that holds FormMain.
        /// </summary>
        private readonly ResourceManager LocRM = new ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormMain).Assembly);
        /// <summary>
        /// Makes the Shown handler run setup and case loading only the first time the form is
        /// displayed.
        /// </summary>
        private bool bFirstLoad = true;

        public FormGenerateReport()
        {
            // The culture is set before InitializeComponent so that ApplyResources picks the
            // localized control texts; an empty language setting keeps the thread's current
            // culture.
            if (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_Lang)) Thread.CurrentThread.CurrentUICulture = new CultureInfo(GlobalVar.Prop_Gen_Lang);
            InitializeComponent();
        }

        private void FormGenerateReport_Shown(object sender, EventArgs e)
        {
            if (bFirstLoad)
            {
                SetForm(this);
                LoadCases();
                bFirstLoad = false;
            }
        }

        /// <summary>
        /// When no case is set, nothing changes. If the app or case folder is missing, the list is
        /// still cleared but lblNum keeps its old value.
        /// </summary>
        private void LoadCases()
        {
            if (!String.IsNullOrEmpty(GlobalWeb.sReportCase))
            {
                // The label prefix is chosen from the culture name, not from resources: "Caso: "
                // for it-IT and "Case: " for any other culture.
                if (Thread.CurrentThread.CurrentUICulture.Name.Equals("it-IT")) lblDescription.Text = "Caso: " + GlobalWeb.sReportCaseDesc;
                else lblDescription.Text = "Case: " + GlobalWeb.sReportCaseDesc;
                CkLstCaptures.Items.Clear();
                // Case folders live at <Personal folder>\ForBrowser\<case name>.
                string sUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string sAppFolder = Path.Combine(sUserFolder, "ForBrowser");
                if (Directory.Exists(sAppFolder))
                {
                    string sCaseFolder = Path.Combine(sAppFolder, GlobalWeb.sReportCase);
                    if (Directory.Exists(sCaseFolder))
                    {
                        // Only the first case whose CaseName matches is used. Each of its captures
                        // is added already checked, but only when its folder exists, so the list
                        // can be shorter than LstCaptures.
                        List<clsCases> capTmp = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.sReportCase).ToList<clsCases>();
                        for (int x = 0; x < capTmp[0].LstCaptures.Count;x++)
                        {
                            if(Directory.Exists(capTmp[0].LstCaptures[x].CaptureFolder))
                            CkLstCaptures.Items.Add(capTmp[0].LstCaptures[x].CaptureFolder, true);
                        }
                        // Null means no check change is pending, so the label shows
                        // CheckedItems.Count as it is.
                        UpdateLblNum(null);
                    }
                }
            }
        }

        private void btnCreateReport_Click(object sender, EventArgs e)
        {
            #region  Comment
            // The button is disabled while the report is built and enabled again at the end, which
            // also happens when no case is set.
            btnCreateReport.Enabled = false;
            if (!String.IsNullOrEmpty(GlobalWeb.sReportCase))
            {
                OOpenOffice clsReport = new OOpenOffice();
                clsReport.DocCreate();
                // Builds a numbered index with one line per checked capture, e.g. two captures A
                // and B give "[1] A\r\n[2] B\r\n". The same x + 1 numbering is passed to
                // AddCaptureDetail so the index and the detail sections match.
                string sTmp="";
                for(int x = 0; x < CkLstCaptures.CheckedItems.Count;x++)
                {
                    sTmp += "[" + (x + 1).ToString() + "] " + CkLstCaptures.CheckedItems[x].ToString() + "\r\n";
                }
                clsReport.AddCaptures(sTmp);
                for (int x = 0; x < CkLstCaptures.CheckedItems.Count; x++)
                {
                    // Media, SHA256 and screenshot sections follow the three option boxes, while
                    // the other flags are always passed as true.
                    clsReport.AddCaptureDetail(x + 1, CkLstCaptures.CheckedItems[x].ToString(), true, true, ckMedia.Checked, ckSHA256.Checked, ckScreenshot.Checked, true, true);
                }
                // Legislation and the header/footer are added after every capture detail and
                // before the document is written.
                clsReport.AddLegislation();
                clsReport.AddHeaderAndFooter();

                string sUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string sAppFolder = Path.Combine(sUserFolder, "ForBrowser");
                // The document is saved and opened only if the app folder exists; otherwise it is
                // built but never written.
                if (Directory.Exists(sAppFolder))
                {
                    string sCaseFolder = Path.Combine(sAppFolder, GlobalWeb.sReportCase);
                    // The name is the case name plus the current time formatted with
                    // GlobalWeb.sFormatDateTimeStr, so a new file is made for each run unless two
                    // runs share the same formatted time.
                    string sFileName = GlobalWeb.sReportCase + "_" +DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr);
                    string sFilePath = Path.Combine(sCaseFolder, sFileName + ".docx");
                    clsReport.DocWrite(sFilePath);

                    //Apre il report
                    UtilWin.ShellOpen(sFilePath);

                    // The warnings file uses the report's base name with "_ReportWarnings.txt"
                    // appended and is written only when OOpenOffice collected warnings.
                    if (!String.IsNullOrEmpty(clsReport.ReportWarnings))
                    {
                        //salva il file warning
                        string sWarnFileContents = "----------------------------------------------------------------\r\nReport warning(s) case: " + GlobalWeb.sReportCase + " \r\n----------------------------------------------------------------\r\n" + clsReport.ReportWarnings;
                        string sWarnFilePath = Path.Combine(sCaseFolder, sFileName + "_ReportWarnings.txt");
                        System.IO.File.WriteAllText(sWarnFilePath, sWarnFileContents);
                        //apre il file warning
                        UtilWin.ShellOpen(sWarnFilePath);
                    }
                }
            }

            btnCreateReport.Enabled = true;
            #endregion
        }

        /// <summary>
        /// Shows distinct case descriptions in a combo dialog and maps the chosen one back to the
        /// first case with that description, which becomes the report case before the list is
        /// reloaded. An empty return changes nothing.
        /// </summary>
        private void btnSelectCase_Click(object sender, EventArgs e)
        {
            //carica la lista di nomi casi
            List<string> listCaseName = GlobalWeb.lstCases.Select(cas => cas.CaseNameDescr).Distinct().ToList<string>();
            string sTitle = LocRM.GetString("CaseSelect.Title");
            string sMessage = LocRM.GetString("CaseSelect.Msg");
            FormDialogComboBox dlgCb = new FormDialogComboBox(sTitle, sMessage, listCaseName.ToArray<string>());
            dlgCb.ShowDialog();
            dlgCb.Dispose();
            if (!String.IsNullOrEmpty(dlgCb.sRet))
            {
                List<string> sTmp = GlobalWeb.lstCases.Where(x => x.CaseNameDescr == dlgCb.sRet).Select(x => x.CaseName).ToList<string>();
                GlobalWeb.sReportCaseDesc = dlgCb.sRet;
                GlobalWeb.sReportCase = sTmp[0];
                if (Thread.CurrentThread.CurrentUICulture.Name.Equals("it-IT")) lblDescription.Text = "Caso: " + GlobalWeb.sReportCaseDesc;
                else lblDescription.Text = "Case: " + GlobalWeb.sReportCaseDesc;
                LoadCases();
            }
        }

        private void btnAllCases_Click(object sender, EventArgs e)
        {
            FlagAllLstCk(true);
        }

        private void btnNone_Click(object sender, EventArgs e)
        {
            FlagAllLstCk(false);
        }

        /// <summary>
        /// SetItemChecked raises ItemCheck for each item, so the label is updated with a pending
        /// change each time; the final call with null sets it from the completed CheckedItems
        /// count.
        /// </summary>
        private void FlagAllLstCk(bool bFlag)
        {
            for (int x = 0; x < CkLstCaptures.Items.Count;x++) CkLstCaptures.SetItemChecked(x, bFlag);
            UpdateLblNum(null);
        }

        /// <summary>
        /// During ItemCheck the change is not yet in CheckedItems, so the count is corrected by
        /// one. For example, with 3 items checked and one being unchecked, the label shows 2.
        /// </summary>
        private void UpdateLblNum(ItemCheckEventArgs e)
        {
            int num = CkLstCaptures.CheckedItems.Count;
            // The CurrentValue is the value of the item before the 
            // ItemCheck event occurred and the NewValue is the value after the action completes.
            if (e != null)
            {
                if (e.CurrentValue != CheckState.Checked && e.NewValue == CheckState.Checked) num++;
                if (e.CurrentValue == CheckState.Checked && e.NewValue != CheckState.Checked) num--;
            }
            lblNum.Text = num.ToString();
        }

        private void btnCksAll_Click(object sender, EventArgs e)
        {
            FlagAllOptions(true);
        }

        private void btnCksNone_Click(object sender, EventArgs e)
        {
            FlagAllOptions(false);
        }
        /// <summary>
        /// Sets every control in panel2 whose type is exactly CheckBox, which covers the media,
        /// SHA256 and screenshot options.
        /// </summary>
        private void FlagAllOptions(bool bFlag)
        {
            foreach (Control control in panel2.Controls)
            {
                if (control.GetType() == typeof(CheckBox)) ((CheckBox)control).Checked=bFlag;
            }
        }

        private void CkLstCaptures_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            UpdateLblNum(e);
        }

        /// <summary>
        /// Opens the case folder when a case is set and that folder exists, and otherwise the app
        /// folder. The app folder is created first so that this fallback exists.
        /// </summary>
        private void btnOpenCaseFolder_Click(object sender, EventArgs e)
        {
            string sUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string sAppFolder = Path.Combine(sUserFolder, "ForBrowser");
            //se la cartella dell'applicazione non esiste la crea
            if (!Directory.Exists(sAppFolder))
            {
                Directory.CreateDirectory(sAppFolder);
            }
            if (!String.IsNullOrEmpty(GlobalWeb.sReportCase)) sAppFolder += "\\" + GlobalWeb.sReportCase;
            if (Directory.Exists(sAppFolder)) UtilWin.ShellOpen(sAppFolder);
            else UtilWin.ShellOpen(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ForBrowser");
        }
    }
}
