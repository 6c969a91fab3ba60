/*
 * Builds a Word (.docx) technical-analysis report for one case with NPOI, then saves it. DocCreate
 * must run first. It creates the document, writes the logo, title, case, description and license
 * block and the fixed capture-structure text, and ends by creating the single body paragraph that
 * AddText, AddPageBreak and AddImage keep appending runs to. AddCaptures and AddCaptureDetail fill
 * that paragraph from the case list and from each capture's Log_ForBrowser and MD5 text files, and
 * collect missing-file notices in ReportWarnings. AddHeaderAndFooter, AddLegislation and
 * AddImageInNewParagraph add further parts, and DocWrite saves the result to a file.
 */
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.Model;
using NPOI.XWPF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ForBrowser;
using static ForBrowser.GlobalVar;
using static ForBrowser.GlobalWeb;
using Paragraph = NPOI.XWPF.UserModel.XWPFParagraph;

/// <summary>
/// Holds one document in progress. Every method except DocCreate works on _doc, so an instance
/// serves a single report: DocCreate, then any of the Add methods, then DocWrite.
/// </summary>
class OOpenOffice
{

    /// <summary>
    /// Absolute prefix of the capture folders: the user's Personal (Documents) folder plus
    /// ForBrowser. AddCaptures and AddCaptureDetail remove it from displayed paths with a
    /// case-sensitive Replace, so a path written with different casing keeps its prefix in the
    /// report.
    /// </summary>
    string sRootFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser");
    /// <summary>
    /// Set only by DocCreate. Every other method dereferences it or the body paragraph, so calling
    /// them before DocCreate throws a NullReferenceException.
    /// </summary>
    XWPFDocument _doc;
    /// <summary>
    /// The one paragraph, created last in DocCreate, that receives all capture text, page breaks
    /// and inline images. Paragraphs created later by AddLegislation or AddImageInNewParagraph are
    /// appended after it in the body, so they appear after all body text no matter when they are
    /// added.
    /// </summary>
    XWPFParagraph _bodyParagraph;
    /// <summary>
    /// Last run created on the body paragraph. AddText and AddPageBreak overwrite it on each call,
    /// so it is only a working reference and carries no state between calls.
    /// </summary>
    XWPFRun _rBodyPar;
    /// <summary>
    /// Index into every two-entry label and text array in this class; with 1 the second entry of
    /// each pair is used for headings, labels, header and footer. Any value other than 0 or 1
    /// throws IndexOutOfRangeException at the first lookup.
    /// </summary>
    int iLang = 1;
    /// <summary>
    /// Static label pairs shared by all instances: the first entry of each pair is English, the
    /// second Italian.
    /// </summary>
    static string[] lblTechnicalAnalysis = new string[] { "Technical analysis", "Analisi tecnica" };
    static string[] lblCase = new string[] { "Case: ", "Caso: " };
    static string[] lblCaptures = new string[] { "Capture(s): ", "Catture: " };
    static string[] lblDescription = new string[] { "Description: ", "Descrizione: " };
    static string[] lblLicense = new string[] { "License: ", "Licenza: " };
    static string[] lblPage = new string[] { "Page ", "Pagina " };
    static string[] lblOf = new string[] { " of ", " di " };
    static string[] lblDetail = new string[] { "Detail: ", "Dettaglio: " };
    static string[] lblInvestigator = new string[] { "Investigator: ", "Investigatore: " };
    static string[] lblDate = new string[] { "Date", "Data" };
    static string[] lblStart = new string[] { "start", "inizio" };
    static string[] lblEnd = new string[] { "end", "fine" };
    static string[] lblNavigation = new string[] { "Navigation:", "Navigazione:" };
    static string[] lblSize = new string[] { "Size: ", "Dimensione: " };
    static string[] lblMainFiles = new string[] { "Main File(s): ", "File(s) Principali: " };
    /// <summary>
    /// Collects the warnings of every capture written into this document.
    /// </summary>
    public string ReportWarnings { get; set; }
    /// <summary>
    /// Starts a new report. Paragraphs are created in document order: logo, title, version line,
    /// case/description/license block, the capture-structure section, and finally the empty body
    /// paragraph. ReportWarnings is not cleared here.
    /// </summary>
    public void DocCreate()
    {
        _doc = new XWPFDocument();
        NPOI.POIXMLProperties xmlProps = _doc.GetProperties();
        NPOI.CoreProperties coreProps = xmlProps.CoreProperties;
        // Document metadata: the author field shows the program name followed by the running
        // product version.
        coreProps.Creator = ("ForBrowser v. " + System.Windows.Forms.Application.ProductVersion);

        //Margin
        CT_SectPr sectPr = _doc.Document.body.AddNewSectPr();
        // All four page margins and the footer distance take the same value. Word measures these
        // in twentieths of a point, so 720 is half an inch.
        CT_PageMar pageMar = new CT_PageMar();
        pageMar.left = (720UL);
        pageMar.right = pageMar.left;
        pageMar.top = pageMar.left;
        pageMar.bottom = pageMar.left;
        pageMar.footer = pageMar.left;
        sectPr.pgMar = pageMar;

        //Logo
        Paragraph p0 = _doc.CreateParagraph();
        p0.Alignment = ParagraphAlignment.CENTER;
        XWPFRun _r0 = p0.CreateRun();
        // The logo path is relative, so it is resolved against the process's current directory. If
        // the file is not there, FileStream throws and the document is not built any further.
        using (FileStream fs = new FileStream("img\\logo_100.png", FileMode.Open, FileAccess.Read))
        {
            _r0.AddPicture(fs, (int)NPOI.XWPF.UserModel.PictureType.PNG, "image", 1085700, 1085700);
        }
        //Title
        Paragraph p1 = _doc.CreateParagraph();
        p1.Alignment = ParagraphAlignment.CENTER;
        XWPFRun r1 = p1.CreateRun();
        r1.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r1.FontSize = 20;
        r1.IsBold = (false);
        // Title line: the selected label in upper case (current culture) at 20 pt, trimmed of
        // surrounding spaces.
        r1.SetText(lblTechnicalAnalysis[iLang].ToUpper().Trim());

        Paragraph p2 = _doc.CreateParagraph();
        p2.Alignment = ParagraphAlignment.CENTER;
        XWPFRun r2 = p2.CreateRun();
        r2.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r2.FontSize = 15;
        r2.IsBold = (false);
        // Version line: the shared assembly description followed by the running product version,
        // at 15 pt.
        r2.SetText(Glb_AssemblyDescription + " " + System.Windows.Forms.Application.ProductVersion);

        // The case block is one paragraph built from alternating bold label runs and plain value
        // runs. Each AddCarriageReturn ends one label/value line inside the paragraph.
        Paragraph p3 = _doc.CreateParagraph();
        p3.Alignment = ParagraphAlignment.LEFT;
        XWPFRun r3 = p3.CreateRun();
        r3.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r3.FontSize = 12;
        r3.IsBold = (true);
        r3.AppendText(lblCase[iLang]);
        r3 = p3.CreateRun();
        r3.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r3.FontSize = 12;
        r3.IsBold = (false);
        // sReportCaseDesc comes from the statically imported globals and is printed as the case
        // value.
        r3.AppendText(sReportCaseDesc);
        r3.AddCarriageReturn();
        r3 = p3.CreateRun();
        r3.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r3.FontSize = 12;
        r3.IsBold = (true);
        r3.AppendText(lblDescription[iLang]);
        r3 = p3.CreateRun();
        r3.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r3.FontSize = 12;
        r3.IsBold = (false);
        // The description value is fixed placeholder text. It is not taken from iLang or from the
        // case, so it is the same whichever language is selected.
        r3.AppendText("Inserisci la Descrizione del caso");
        r3.AddCarriageReturn();
        r3 = p3.CreateRun();
        r3.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r3.FontSize = 12;
        r3.IsBold = (true);
        r3.AppendText(lblLicense[iLang]);
        r3 = p3.CreateRun();
        r3.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r3.FontSize = 12;
        r3.IsBold = (false);
        // Line breaks in the license status become spaces, so the status stays on the same line as
        // its label.
        r3.AppendText(UtilLic.sStatus.Replace("\r\n", " "));
        r3.AddCarriageReturn();

        // Placed here so that the capture-structure section sits between the case block and the
        // body paragraph created next.
        AddCaptureStructure();

        // Created last so that every later AddText call writes into this paragraph, after the
        // introductory sections.
        _bodyParagraph = _doc.CreateParagraph();
        _bodyParagraph.Alignment = ParagraphAlignment.LEFT;
    }
    /// <summary>
    /// Serializes _doc as it stands, so it can follow any set of Add calls. FileMode.Create
    /// overwrites an existing file of the same name.
    /// </summary>
    public void DocWrite(string sFile)
    {
        using (FileStream fs = new FileStream(sFile, FileMode.Create))
        {
            _doc.Write(fs);
        }
    }
    /// <summary>
    /// Adds a default header with the small logo and the report title, and a default footer that
    /// reads page N of M.
    /// </summary>
    public void AddHeaderAndFooter()
    {
        XWPFHeaderFooterPolicy headerFooterPolicy = _doc.CreateHeaderFooterPolicy();

        //create header start
        XWPFHeader header = headerFooterPolicy.CreateHeader(XWPFHeaderFooterPolicy.DEFAULT);

        // Header content: one centred paragraph holding a small logo followed by the report title
        // text, for example ' Technical analysis, Case: X' when iLang is 0.
        Paragraph headerParagraph = header.CreateParagraph();
        headerParagraph.Alignment = (ParagraphAlignment.CENTER);
        headerParagraph.VerticalAlignment = TextAlignment.CENTER;

        XWPFRun headerRun = headerParagraph.CreateRun();
        // Relative path again, resolved against the current directory.
        using (FileStream fs = new FileStream("img\\logo_30.png", FileMode.Open, FileAccess.Read))
        {
            headerRun.AddPicture(fs, (int)NPOI.XWPF.UserModel.PictureType.PNG, "image", 325710, 325710);
        }

        headerRun.SetText(" " + lblTechnicalAnalysis[iLang] + ", " + lblCase[iLang]+ sReportCaseDesc);
        //create header end

        //create footer start
        XWPFHeaderFooterPolicy footerPolicy = _doc.CreateHeaderFooterPolicy();
        // If the policy returns a footer for 1, that footer is reused; a default footer is created
        // only when none is returned.
        XWPFFooter footerDefault = footerPolicy.GetFooter(1);

        if (footerDefault == null)
            footerDefault = footerPolicy.CreateFooter(XWPFHeaderFooterPolicy.DEFAULT);
        // The footer text is built run by run. Each field is a begin marker, a run with the
        // instruction, a separate marker and an end marker, and Word fills in PAGE and NUMPAGES
        // when it lays out the document. With iLang 1 the footer reads for example 'Pagina 3 di
        // 10'.
        Paragraph footerParagraph = footerDefault.CreateParagraph();
        footerParagraph.Alignment = ParagraphAlignment.CENTER;
        footerParagraph.CreateRun().SetText(lblPage[iLang]);
        // Begin of the PAGE field, the current page number.
        footerParagraph.CreateRun().GetCTR().AddNewFldChar().fldCharType = (ST_FldCharType.begin);
        footerParagraph.CreateRun().SetText("PAGE   \\* MERGEFORMAT");
        footerParagraph.CreateRun().GetCTR().AddNewFldChar().fldCharType = (ST_FldCharType.separate);
        footerParagraph.CreateRun().GetCTR().AddNewFldChar().fldCharType = (ST_FldCharType.end);
        footerParagraph.CreateRun().SetText(lblOf[iLang]);
        // Begin of the NUMPAGES field, the total page count.
        footerParagraph.CreateRun().GetCTR().AddNewFldChar().fldCharType = (ST_FldCharType.begin);
        footerParagraph.CreateRun().SetText("NUMPAGES   \\* MERGEFORMAT");
        footerParagraph.CreateRun().GetCTR().AddNewFldChar().fldCharType = (ST_FldCharType.separate);
        footerParagraph.CreateRun().GetCTR().AddNewFldChar().fldCharType = (ST_FldCharType.end);
    }
    /// <summary>
    /// Writes a bold heading followed by the capture list in a plain run. The root folder is
    /// removed from every occurrence in the list, so '&lt;root&gt;\CaseA\X' is shown as '\CaseA\X'.
    /// </summary>
    public void AddCaptures(string sCaptures)
    {
        AddText(lblCaptures[iLang] + "\r\n", true);
        // Replace is ordinal and case-sensitive, so only exact matches of the root prefix are
        // removed.
        sCaptures = sCaptures.Replace(sRootFolder, string.Empty);
        AddText(sCaptures + "\r\n", false);
    }
    /// <summary>
    /// Writes the detail of one capture of the report case into the body paragraph. The capture is
    /// found by its folder path, and each bool turns on one section: navigation log, main files,
    /// media files, SHA256 lines, screenshots, email or ftp. Text is first gathered into strings
    /// from the capture's Log_ForBrowser and MD5 files and then written in a fixed order. If no
    /// capture matches, nothing is written.
    /// </summary>
    public void AddCaptureDetail(int iRptIndex, string sPath, bool bNavigationDetail, bool bMainFiles, bool bMediaFiles, bool bSHA256, bool bScreenshot, bool bEMail, bool bFtp)
    {
        // Looks up the report case by exact name. The case must exist, because indexing element 0
        // of an empty result throws ArgumentOutOfRangeException; if names repeat, only the first
        // match is used.
        List<ForBrowser.Utils.clsCases> lstFilteredCase = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.sReportCase).ToList();
        for (int f = 0; f < lstFilteredCase[0].LstCaptures.Count; f++)
        {
            // A capture matches when its folder still exists and equals sPath ignoring case. The
            // first match is written and the method returns at the end of that block, so later
            // captures with the same folder are never written.
            if (Directory.Exists(lstFilteredCase[0].LstCaptures[f].CaptureFolder) && lstFilteredCase[0].LstCaptures[f].CaptureFolder.ToLower().Equals(sPath.ToLower()))
            {
                // The capture's date-time string names its files, Log_ForBrowser_<value>.txt and
                // MD5_<value>.txt in the capture folder. It also tags every warning added to
                // ReportWarnings.
                string sFile = lstFilteredCase[0].LstCaptures[f].CaptureDateTime;
                // Two blank lines separate this capture from the text already in the body
                // paragraph.
                AddText("\r\n\r\n", false);
                AddText(lblDetail[iLang], true);
                // iRptIndex is the caller's numbering and is shown in brackets before the folder
                // path, without the root prefix.
                AddText("[" + iRptIndex.ToString() + "] " + sPath.Replace(sRootFolder, string.Empty) + "\r\n", false);

                AddText(lblInvestigator[iLang], true);
                AddText(lstFilteredCase[0].LstCaptures[f].Investigator + "\r\n", false);

                AddText(lblDate[iLang] + " " + lblStart[iLang] + ": ", true);
                // Dates are printed with DateTime.ToString, so their format follows the current
                // culture.
                AddText(lstFilteredCase[0].LstCaptures[f].dtCaptureStart.ToString() + "\r\n", false);

                AddText(lblDate[iLang] + " " + lblEnd[iLang] + ": ", true);
                AddText(lstFilteredCase[0].LstCaptures[f].dtCaptureEnd.ToString() + "\r\n", false);

                AddText(lblDate[iLang] + " " + lblStart[iLang] + " Web: ", true);
                AddText(lstFilteredCase[0].LstCaptures[f].dtWebCaptureStart.ToString() + "\r\n", false);

                AddText(lblDate[iLang] + " " + lblEnd[iLang] + " Web: ", true);
                AddText(lstFilteredCase[0].LstCaptures[f].dtWebCaptureEnd.ToString() + "\r\n", false);

                AddText(Glb_AssemblyDescription + ": ", true);
                AddText(lstFilteredCase[0].LstCaptures[f].ForBrowserVersion + "\r\n", false);
                // Email and ftp account lines are written only when the host field is set. A null
                // user then prints as an empty value.
                if (lstFilteredCase[0].LstCaptures[f].MailHost != null)
                {
                    AddText("Email host: ", true);
                    AddText(lstFilteredCase[0].LstCaptures[f].MailHost + "\r\n", false);
                    AddText("Email user: ", true);
                    AddText(lstFilteredCase[0].LstCaptures[f].MailUser + "\r\n", false);
                }
                if (lstFilteredCase[0].LstCaptures[f].FtpHost != null)
                {
                    AddText("Ftp host: ", true);
                    AddText(lstFilteredCase[0].LstCaptures[f].FtpHost + "\r\n", false);
                    AddText("Ftp user: ", true);
                    AddText(lstFilteredCase[0].LstCaptures[f].FtpUser + "\r\n", false);
                }

                // Stored MD5 of the capture, followed by a blank line before the file sections.
                AddText("MD5: ", true);
                AddText(lstFilteredCase[0].LstCaptures[f].Md5 + "\r\n\r\n", false);

                // Main-file entries come from two places and are added in this order: first the
                // Log_ForBrowser rows below, then the part of the MD5 file between 'Stop Capture'
                // and 'Stop System Date: '.
                string sMD5MainFile = string.Empty;
                // The folder and both file texts have backslashes turned into the platform
                // separator, so the prefix removal and the Path.Combine calls below compare like
                // with like. On Windows this changes nothing.
                sPath = sPath.Replace('\\', Path.DirectorySeparatorChar);
                // Read before bMainFiles is checked, so the log file must exist even when main
                // files are not requested; otherwise File.ReadAllText throws.
                string logFileText = File.ReadAllText(System.IO.Path.Combine(sPath, "Log_ForBrowser_" + sFile + ".txt")).Replace('\\', Path.DirectorySeparatorChar);
                // Rows are split on CRLF and empty rows are removed. A file with LF-only line ends
                // becomes a single row.
                string[] lstLogFile = logFileText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (bMainFiles)
                {
                    for (int a = 0; a < lstLogFile.Length; a++)
                    {
                        string sLogRow = lstLogFile[a];
                        // A log row is taken as a file entry when it contains ': ' and the report
                        // case name anywhere in it.
                        if (sLogRow.IndexOf(": ") >= 0 && sLogRow.IndexOf(GlobalWeb.sReportCase) >= 0)
                        {
                            string sFullSourceFile = lstLogFile[a].Substring(lstLogFile[a].IndexOf(": ") + 2);
                            sFullSourceFile = sFullSourceFile.Replace(sPath + Path.DirectorySeparatorChar, "");
                            // Splitting on commas puts the relative file name in element 0 and the
                            // hash text in element 1, for example ['sub\a.txt', ' MD5=m
                            // SHA256=s']. A row without a comma has no element 1 and throws below.
                            string[] hashRow = sFullSourceFile.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            sMD5MainFile += "File: " + hashRow[0] + "\r\n";
                            string sMD5Hash = string.Empty;
                            string sSHA256Hash = string.Empty;
                            // The SHA256 test looks at the whole row. Element 1 is then split on '
                            // SHA256=' into ' MD5=m' and 's', and replacing ' MD5=' turns the
                            // first part into 'MD5 Hash: m'.
                            if (sLogRow.IndexOf(" SHA256=") >= 0)
                            {
                                string[] sHashes = hashRow[1].Split(new string[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
                                sMD5Hash = sHashes[0].Replace(" MD5=", "MD5 Hash: ");
                                sSHA256Hash = sHashes[1];
                            }
                            else sMD5Hash = hashRow[1].Replace(" MD5=", "MD5 Hash: ");
                            sMD5MainFile += sMD5Hash + "\r\n";

                            // A SHA256 line is printed only when it is requested and present in
                            // the row.
                            if (bSHA256 && !System.String.IsNullOrEmpty(sSHA256Hash))
                                sMD5MainFile += "SHA256 Hash: " + sSHA256Hash + "\r\n";
                            // The size is read from disk when the report is built and is given in
                            // bytes.
                            string sPathMainFile = System.IO.Path.Combine(sPath, hashRow[0]);
                            if (File.Exists(sPathMainFile))
                                sMD5MainFile += lblSize[iLang] + new System.IO.FileInfo(sPathMainFile).Length.ToString() + " bytes\r\n\r\n";
                            else
                            {
                                // A missing file is flagged twice: in the section text, and in
                                // ReportWarnings together with the capture name and the full path.
                                sMD5MainFile += "WARNING: file missing\r\n\r\n";
                                ReportWarnings += "WARNING: " + sFile + ", MD5MainFile file " + sPathMainFile + " -> missing\r\n";
                            }
                        }
                    }
                }

                // The MD5 file is read whatever the flags are, so it must exist. It is scanned
                // once, and each requested section keeps its own state while the rows are walked.
                string sMainFile = File.ReadAllText(System.IO.Path.Combine(sPath, "MD5_" + sFile + ".txt")).Replace('\\', Path.DirectorySeparatorChar);
                string[] sMainFileRows = sMainFile.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Navigation state is on from a row containing ': nslookup' until a row that is
                // exactly the dashed separator.
                bool bTrackingNavigation = false;
                string sNavigationDetail = string.Empty;
                // Main-file state is on from a 'Stop Capture' row until a 'Stop System Date: '
                // row.
                bool bFoundM = false;
                // Media state starts on and is switched off at the first 'Stop Capture' row. It is
                // never switched back on, so media entries come only from rows before that row.
                bool bFoundMedia = true;
                string sMD5Media = string.Empty;
                string sEMail = string.Empty;
                string sFtp = string.Empty;
                for (int a = 0; a < sMainFileRows.Length; a++)
                {
                    if (bNavigationDetail)
                    {
                        // This check runs before the tracking test, so the nslookup row itself is
                        // copied into the navigation text.
                        if (sMainFileRows[a].IndexOf(": nslookup") >= 0)
                        {
                            bTrackingNavigation = true;
                        }
                        if (bTrackingNavigation)
                        {
                            // The separator row is not copied but becomes a blank line. A later
                            // nslookup row starts a new block.
                            if (sMainFileRows[a].Equals("-------------------------------------------------------------------"))
                            {
                                bTrackingNavigation = false;
                                sNavigationDetail += "\r\n";
                            }
                            else
                            {
                                sNavigationDetail += sMainFileRows[a] + "\r\n";
                            }
                        }
                    }
                    if (bMainFiles)
                    {
                        // As with navigation, the 'Stop Capture' row itself is also examined below
                        // and is parsed if it contains ': '.
                        if (sMainFileRows[a].IndexOf("Stop Capture") >= 0)
                        {
                            bFoundM = true;
                        }
                        if (bFoundM)
                        {
                            // The closing row adds a blank line to the main-file text. A later
                            // 'Stop Capture' row can open another section.
                            if (sMainFileRows[a].IndexOf("Stop System Date: ") >= 0)
                            {
                                bFoundM = false;
                                sMD5MainFile += "\r\n";
                            }
                            else
                            {
                                string sRow = sMainFileRows[a];
                                // Inside the section, rows without ': ' are skipped. Rows with it
                                // are parsed like the log rows above, and their output follows the
                                // log entries.
                                if (sMainFileRows[a].IndexOf(": ") >= 0)
                                {
                                    string sPathMainFile = sMainFileRows[a].Substring(sMainFileRows[a].IndexOf(": ") + 2);
                                    sPathMainFile = sPathMainFile.Replace(sPath + Path.DirectorySeparatorChar, "");
                                    string[] hashRow = sPathMainFile.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                    string sMD5Hash = string.Empty;
                                    string sSHA256Hash = string.Empty;
                                    if (sRow.IndexOf(" SHA256=") >= 0)
                                    {
                                        string[] sHashes = hashRow[1].Split(new string[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
                                        sMD5Hash = sHashes[0].Replace(" MD5=", "MD5 Hash: ");
                                        sSHA256Hash = sHashes[1];
                                    }
                                    else sMD5Hash = hashRow[1].Replace(" MD5=", "MD5 Hash: ");

                                    sMD5MainFile += "File: " + hashRow[0] + "\r\n";
                                    sMD5MainFile += sMD5Hash + "\r\n";
                                    if (bSHA256 && !System.String.IsNullOrEmpty(sSHA256Hash))
                                        sMD5MainFile += "SHA256 Hash: " + sSHA256Hash + "\r\n";

                                    string sFileFullPath = System.IO.Path.Combine(sPath, hashRow[0]);
                                    if (File.Exists(sFileFullPath))
                                        sMD5MainFile += lblSize[iLang] + new System.IO.FileInfo(sFileFullPath).Length.ToString() + " bytes\r\n\r\n";
                                    else
                                    {
                                        sMD5MainFile += "WARNING: file missing\r\n\r\n";
                                        ReportWarnings += "WARNING: " + sFile + ", MD5MainFile file " + sFileFullPath + " -> missing\r\n";
                                    }
                                }
                            }
                        }
                    }
                    if (bMediaFiles)
                    {
                        // The state is switched off before the test below, so the 'Stop Capture'
                        // row itself is never taken as a media entry.
                        if (sMainFileRows[a].IndexOf("Stop Capture") >= 0)
                        {
                            bFoundMedia = false;
                        }
                        if (bFoundMedia)
                        {
                            string sRow = sMainFileRows[a];
                            // Media rows are recognised by a media folder segment written with the
                            // platform separator on both sides.
                            if (sMainFileRows[a].IndexOf(Path.DirectorySeparatorChar + "media" + Path.DirectorySeparatorChar) >= 0)
                            {
                                string sFullFileMediaPath = sMainFileRows[a].Substring(sMainFileRows[a].IndexOf(": ") + 2);
                                sFullFileMediaPath = sFullFileMediaPath.Replace(sPath + Path.DirectorySeparatorChar, "");
                                string[] hashRow = sFullFileMediaPath.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                string sPathMediaFile = string.Empty;
                                // Every comma-separated element except the last is joined back
                                // with commas, so a media file name that contains commas stays
                                // whole; the last element is the hash text. For example
                                // 'media\a,b.jpg, MD5=m' gives the name 'media\a,b.jpg'.
                                for (int index = 0; index < hashRow.Length - 1; index++)
                                {
                                    if (index > 0)
                                        sPathMediaFile += ",";
                                    sPathMediaFile += hashRow[index];
                                }
                                sMD5Media += "File: " + sPathMediaFile + "\r\n";
                                string sMD5Hash = string.Empty;
                                string sSHA256Hash = string.Empty;
                                if (sRow.IndexOf(" SHA256=") >= 0)
                                {
                                    string[] sHashes = hashRow[hashRow.Length - 1].Split(new string[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
                                    sMD5Hash = sHashes[0].Replace(" MD5=", "MD5 Hash: ");
                                    sSHA256Hash = sHashes[1];
                                }
                                else
                                    sMD5Hash = hashRow[hashRow.Length - 1].Replace(" MD5=", "MD5 Hash: ");

                                sMD5Media += sMD5Hash + "\r\n";
                                if (bSHA256 && !System.String.IsNullOrEmpty(sSHA256Hash))
                                    sMD5Media += "SHA256 Hash: " + sSHA256Hash + "\r\n";
                                string sFileFullPath = System.IO.Path.Combine(sPath, sPathMediaFile);
                                if (File.Exists(sFileFullPath))
                                    sMD5Media += lblSize[iLang] + new System.IO.FileInfo(sFileFullPath).Length.ToString() + " bytes\r\n\r\n";
                                else
                                {
                                    sMD5Media += "WARNING: file missing\r\n\r\n";
                                    ReportWarnings += "WARNING: " + sFile + ", MD5Media file " + sFileFullPath + " -> missing\r\n";
                                }
                            }
                        }
                    }
                    // Email entries are all rows, inside or outside the sections above, whose path
                    // has a SavedMail folder segment. Parsing, the SHA256 option and the size
                    // check work as for the main-file rows.
                    if (bEMail)
                    {
                        string sRow = sMainFileRows[a];
                        if (sMainFileRows[a].IndexOf(Path.DirectorySeparatorChar + "SavedMail" + Path.DirectorySeparatorChar) >= 0)
                        {
                            string sPathMailFile = sMainFileRows[a].Substring(sMainFileRows[a].IndexOf(": ") + 2);
                            sPathMailFile = sPathMailFile.Replace(sPath + Path.DirectorySeparatorChar, "");
                            string[] hashRow = sPathMailFile.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            string sMD5Hash = string.Empty;
                            string sSHA256Hash = string.Empty;
                            if (sRow.IndexOf(" SHA256=") >= 0)
                            {
                                string[] sHashes = hashRow[1].Split(new string[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
                                sMD5Hash = sHashes[0].Replace(" MD5=", "MD5 Hash: ");
                                sSHA256Hash = sHashes[1];
                            }
                            else sMD5Hash = hashRow[1].Replace(" MD5=", "MD5 Hash: ");

                            sEMail += "File: " + hashRow[0] + "\r\n";
                            sEMail += sMD5Hash + "\r\n";
                            if (bSHA256 && !System.String.IsNullOrEmpty(sSHA256Hash))
                                sEMail += "SHA256 Hash: " + sSHA256Hash + "\r\n";

                            string sFileFullPath = System.IO.Path.Combine(sPath, hashRow[0]);
                            if (File.Exists(sFileFullPath))
                                sEMail += lblSize[iLang] + new System.IO.FileInfo(sFileFullPath).Length.ToString() + " bytes\r\n\r\n";
                            else
                            {
                                sEMail += "WARNING: file missing\r\n\r\n";
                                ReportWarnings += "WARNING: " + sFile + ", MD5Email file " + sFileFullPath + " -> missing\r\n";
                            }
                        }
                    }
                    // Ftp entries follow the same pattern for an FtpRoot segment. Element 0 keeps
                    // the path relative to the capture folder, including any subfolders under
                    // FtpRoot.
                    if (bFtp)
                    {
                        string sRow = sMainFileRows[a];
                        if (sMainFileRows[a].IndexOf(Path.DirectorySeparatorChar + "FtpRoot" + Path.DirectorySeparatorChar) >= 0)
                        {
                            string sPathFtpFile = sMainFileRows[a].Substring(sMainFileRows[a].IndexOf(": ") + 2);
                            sPathFtpFile = sPathFtpFile.Replace(sPath + Path.DirectorySeparatorChar, "");
                            string[] hashRow = sPathFtpFile.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            string sMD5Hash = string.Empty;
                            string sSHA256Hash = string.Empty;
                            if (sRow.IndexOf(" SHA256=") >= 0)
                            {
                                string[] sHashes = hashRow[1].Split(new string[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
                                sMD5Hash = sHashes[0].Replace(" MD5=", "MD5 Hash: ");
                                sSHA256Hash = sHashes[1];
                            }
                            else sMD5Hash = hashRow[1].Replace(" MD5=", "MD5 Hash: ");

                            sFtp += "File: " + hashRow[0] + "\r\n";
                            sFtp += sMD5Hash + "\r\n";
                            if (bSHA256 && !System.String.IsNullOrEmpty(sSHA256Hash))
                                sFtp += "SHA256 Hash: " + sSHA256Hash + "\r\n";

                            string sFileFullPath = System.IO.Path.Combine(sPath, hashRow[0]);
                            if (File.Exists(sFileFullPath))
                                sFtp += lblSize[iLang] + new System.IO.FileInfo(sFileFullPath).Length.ToString() + " bytes\r\n\r\n";
                            else
                            {
                                sFtp += "WARNING: file missing\r\n\r\n";
                                ReportWarnings += "WARNING: " + sFile + ", sMD5Ftp file " + sFileFullPath + " -> missing\r\n";
                            }
                        }
                    }
                }

                // Sections are written in this order: navigation, main files, email, ftp,
                // screenshots, then media files. Each heading appears only when its text is not
                // empty.
                if (!String.IsNullOrEmpty(sNavigationDetail))
                {
                    AddText(lblNavigation[iLang] + "\r\n", true);
                    AddText(sNavigationDetail, false);
                }

                if (!String.IsNullOrEmpty(sMD5MainFile))
                {
                    AddText(lblMainFiles[iLang] + "\r\n", true);
                    AddText(sMD5MainFile, false);
                }

                if (!String.IsNullOrEmpty(sEMail))
                {
                    AddText("Email\r\n", true);
                    AddText(sEMail, false);
                }

                if (!String.IsNullOrEmpty(sFtp))
                {
                    AddText("Ftp\r\n", true);
                    AddText(sFtp, false);
                }
                // Screenshots take a second pass over the MD5 rows, so they do not depend on the
                // section states above.
                if (bScreenshot)
                {
                    List<string> lstScreenshot = new List<string>();
                    List<string> lstScreenshotDetails = new List<string>();
                    for (int a = 0; a < sMainFileRows.Length; a++)
                    {
                        string sRow = sMainFileRows[a];
                        // A screenshot row must contain both '_Screen_' and '_s_'. The two lists
                        // stay in step, because each match adds one path and one detail text at
                        // the same index.
                        if (sMainFileRows[a].IndexOf("_Screen_") >= 0 && sMainFileRows[a].IndexOf("_s_") >= 0)
                        {
                            // Screenshot rows are split on ": " and then on ",". Element 0 is
                            // kept as a full path, which is why File.Exists uses it directly.
                            // Element 1 holds the hashes.
                            string[] sRows = sMainFileRows[a].Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
                            string[] sHash = sRows[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            lstScreenshot.Add(sHash[0]);

                            string sMD5Hash = string.Empty;
                            string sSHA256Hash = string.Empty;
                            // Unlike the other sections, the SHA256 test here looks at the hash
                            // element, not at the whole row.
                            if (sHash[1].IndexOf(" SHA256=") >= 0)
                            {
                                string[] sHashes = sHash[1].Split(new string[] { " SHA256=" }, StringSplitOptions.RemoveEmptyEntries);
                                sMD5Hash = sHashes[0].Replace(" MD5=", "MD5 Hash: ");
                                sSHA256Hash = sHashes[1];
                            }
                            else sMD5Hash = sHash[1].Replace(" MD5=", "MD5 Hash: ");

                            string sScreenDetail = string.Empty;
                            sScreenDetail += sMD5Hash + "\r\n";
                            if (bSHA256 && !System.String.IsNullOrEmpty(sSHA256Hash))
                                sScreenDetail += "SHA256 Hash: " + sSHA256Hash + "\r\n";

                            // Existence and size are checked on the full path taken from the row,
                            // without joining it to sPath.
                            string sScreenFilePath = sHash[0];
                            if (File.Exists(sScreenFilePath))
                            {
                                sScreenDetail += lblSize[iLang] + new System.IO.FileInfo(sScreenFilePath).Length.ToString() + " bytes\r\n\r\n";
                                lstScreenshotDetails.Add(sScreenDetail);
                            }
                            else
                            {
                                sScreenDetail += "WARNING: file missing\r\n\r\n";
                                lstScreenshotDetails.Add(sScreenDetail);
                                ReportWarnings += "WARNING: " + sFile + ", ImgHash file " + sScreenFilePath + " -> missing\r\n";
                            }
                        }
                    }
                    // Screenshots begin on a new page. Each one gets a heading such as 'Screenshot
                    // 2/5', its path relative to the capture folder, its hashes and the image, and
                    // then a page break, so whatever follows also starts on a new page.
                    if (lstScreenshot.Count > 0)
                    {
                        AddPageBreak();
                        for (int a = 0; a < lstScreenshot.Count; a++)
                        {
                            AddText("Screenshot " + (a + 1).ToString() + "/" + lstScreenshot.Count.ToString() + "\r\n", true);
                            AddText("File: " + lstScreenshot[a].Replace(sPath + Path.DirectorySeparatorChar, "") + "\r\n", false);
                            AddText(lstScreenshotDetails[a], false);
                            
                            // The image is embedded only if the file exists. For a missing file,
                            // the detail text already carries a warning.
                            if (File.Exists(lstScreenshot[a]))
                                AddImage(lstScreenshot[a]);
                            AddPageBreak();
                        }
                    }
                }
                // Media files are written last, after any screenshot pages.
                if (!string.IsNullOrEmpty(sMD5Media))
                {
                    AddText("Files(s):\r\n", true);
                    AddText(sMD5Media, false);
                }
                // Closes the capture's text with a line break before returning.
                AddText("\r\n", false);
                return;
            }
        }
    }
    /// <summary>
    /// Appends text to the body paragraph as one new run in Tahoma 12 pt, bold or not. CRLF
    /// sequences become carriage returns inside the run, and empty parts are kept, so 'a\r\nb\r\n'
    /// splits into ['a','b',''] and writes a, break, b, break. An empty string still creates an
    /// empty run.
    /// </summary>
    public void AddText(string sText, bool bBold)
    {
        string[] sRows = sText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
        _rBodyPar = _bodyParagraph.CreateRun();
        _rBodyPar.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        _rBodyPar.FontSize = 12;
        _rBodyPar.IsBold = bBold;
        for (int i = 0; i < sRows.Length; i++)
        {
            if (i > 0) _rBodyPar.AddCarriageReturn();
            _rBodyPar.AppendText(sRows[i]);
        }
    }
    /// <summary>
    /// Adds a page break in its own run inside the body paragraph, so text added afterwards
    /// continues on the next page.
    /// </summary>
    public void AddPageBreak()
    {
        _rBodyPar = _bodyParagraph.CreateRun();
        _rBodyPar.AddBreak(BreakType.PAGE);
    }
    /// <summary>
    /// Adds an image in a new centred paragraph at the end of the document, with a caption run
    /// holding the report title. The paragraph is created after the body paragraph, so it lands
    /// after all body text.
    /// </summary>
    public void AddImageInNewParagraph(string sPath)
    {
        // Image.FromFile is used only to read the pixel size. The file is opened again as a stream
        // for embedding, and the Image is disposed when the block ends.
        using (Image testImage = Image.FromFile(sPath))
        {
            // Images no wider than the limit keep their own size, as in AddImage.
            double dMaxWidth = Math.Min(600, testImage.Width);
            double dHeight = testImage.Height;
            if (testImage.Width > dMaxWidth)
            {
                // For images wider than the limit, the height is scaled by the same ratio as the
                // width. The result, Height * max / Width, is stored in dHeight. For example,
                // 1200x800 with a limit of 600 gives a height of 400.
                double dPercentWidth = (dMaxWidth - testImage.Width) / (double)testImage.Width * 100;
                dPercentWidth = dPercentWidth * (-1);
                var dHeightCut = testImage.Height * (dPercentWidth / 100);
                dHeight = testImage.Height - dHeightCut;
            }
            // A paragraph of its own, centred both horizontally and vertically.
            Paragraph pImage = _doc.CreateParagraph();
            pImage.Alignment = ParagraphAlignment.CENTER;
            pImage.VerticalAlignment = TextAlignment.CENTER;

            XWPFRun rImage = pImage.CreateRun();
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read))
            {
                // The picture type passed is PNG for every file. The cast applies to the number
                // before the multiply, so a fractional height is truncated: 400.6 px becomes 400 *
                // 10857. The pixel counts multiplied by 10857 give the size passed to AddPicture.
                rImage.AddPicture(fs, (int)NPOI.XWPF.UserModel.PictureType.PNG, "image", (int)dMaxWidth * 10857, (int)dHeight * 10857);
            }
            // The caption text goes into the same run, after the picture.
            rImage.SetText(" " + lblTechnicalAnalysis[iLang] + ", " + lblCase[iLang] + sReportCaseDesc);
        }
    }
    /// <summary>
    /// Adds an image inline to the body paragraph, at most 615 pixels wide before the multiply. It
    /// uses the same size rule and the same truncating cast as AddImageInNewParagraph.
    /// </summary>
    public void AddImage(string sPath)
    {
        using (Image testImage = Image.FromFile(sPath))
        {
            double dMaxWidth = Math.Min(615, testImage.Width);
            double dHeight = testImage.Height;
            if (testImage.Width > dMaxWidth)
            {
                // Same scaling with a limit of 615. For example, 1230x900 gives a height of 450.
                // Images no wider than 615 keep their own size.
                double dPercentWidth = (dMaxWidth - testImage.Width) / (double)testImage.Width * 100;
                dPercentWidth = dPercentWidth * (-1);
                var dHeightCut = testImage.Height * (dPercentWidth / 100);
                dHeight = testImage.Height - dHeightCut;
            }
            // A new run on the body paragraph, so the image follows the text written so far in the
            // same paragraph flow.
            XWPFRun rImage = _bodyParagraph.CreateRun();
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read))
            {
                // Same PNG type and the same pixel-times-10857 size as in AddImageInNewParagraph.
                rImage.AddPicture(fs, (int)NPOI.XWPF.UserModel.PictureType.PNG, "image", (int)dMaxWidth * 10857, (int)dHeight * 10857);
            }
        }
    }
    /// <summary>
    /// Writes the fixed capture-structure section: a centred 14 pt title paragraph, then a
    /// left-aligned 12 pt paragraph whose CRLF-separated lines become carriage returns in one run.
    /// DocCreate calls it before the body paragraph exists.
    /// </summary>
    public void AddCaptureStructure()
    {
        Paragraph p2 = _doc.CreateParagraph();
        p2.Alignment = ParagraphAlignment.CENTER;
        XWPFRun r2 = p2.CreateRun();
        r2.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r2.FontSize = 14;
        r2.IsBold = (false);
        r2.AppendText(sCaptureStructureTitle[iLang]);

        p2 = _doc.CreateParagraph();
        p2.Alignment = ParagraphAlignment.LEFT;
        r2 = p2.CreateRun();
        r2.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r2.FontSize = 12;
        r2.IsBold = (false);
        // Empty parts are kept, so each pair of consecutive CRLFs in the text gives an empty line
        // in the output.
        string[] sRows = sCaptureStructureText[iLang].Split(new string[] { "\r\n" }, StringSplitOptions.None);

        for (int i = 0; i < sRows.Length; i++)
        {
            if (i > 0) r2.AddCarriageReturn();
            r2.AppendText(sRows[i]);
        }

    }
    /// <summary>
    /// These instance fields are declared after the methods but are initialised before any
    /// constructor body runs, so DocCreate can use them.
    /// </summary>
    string[] sCaptureStructureTitle = new string[] { "Capture's structure", "Struttura cattura" };
    /// <summary>
    /// Two entries selected by iLang. Each CRLF marks one line of the output, and bracketed names
    /// are printed literally.
    /// </summary>
    string[] sCaptureStructureText = new string[] { "Each capture performed by ForBrowser creates a folder in the path:\r\n[DOCUMENTS]\\ForBrowser\\[CASE NAME]\\[DATETIME CAPTURE]\r\nWhere [CASE NAME] is assigned by the user during capture startup.\r\nBelow is the detail of the folders and files generated by ForBrowser during a capture.\r\n\r\nPath [DATETIME CAPTURE]:\r\nIn this path there are:\r\n\r\nThe file(s) named: capture_[NETWORKCARDNAME]_[NETWORKCARD INDEX].cap\r\nThey contain the network traffic generated during capture\r\n\r\nFile: hosts\r\nCopy of the file present on C:\\Windows\\System32\\drivers\\etc\\host, when the capture is started\r\n\r\nFile: Log_ForBrowser_[DATETIME CAPTURE].txt\r\nContains the hashes of the files generated by the software:\r\n    MD5_[DATETIME CAPTURE].txt\r\n    ForVideo\\ForVideo_[MONITORINDEX].mov\r\n    ForVideo\\ForAudio.wav\r\n\r\nFile: Log_Request_[DATETIME CAPTURE].txt\r\nContains the log of all web requests sent by the browser during capture\r\n\r\nFile: Log_Response_[DATETIME CAPTURE].txt\r\nContains the log of all web responses received by the browser during capture\r\n\r\nFile: Log_SSLKeys_[DATETIME CAPTURE].txt\r\nContains the log of all server and client cryptographic keys generated by the browser during capture\r\n\r\nFile: MD5_[DATETIME CAPTURE].txt\r\nContains all MD5 hashes and if active SHA256:\r\n    of files downloaded from the browser and any screenshots taken during capture\r\n    of the HTML code of the pages visited if the option is active\r\n    of the HTML code and images generated in case of screenshot execution\r\n    of the email(s) in case of email capture\r\n    of file(s) downloaded in case of ftp capture\r\n\r\nany nslookup and whois information of the sites visited during the capture\r\n\r\nFile(s): [DOMAIN].cer\r\nSSL certificates of the server hosting the web pages displayed by the browser during capture\r\n\r\nPath: [DATETIME CAPTURE]\\ForVideo\r\n    File: ForVideo_[INDICEMONITOR].avi or \\ForVideo_[MONITORINDEX].mov\r\n    Video recorded during capture\r\n    File: ForAudio.wav\r\n    Audio recorded during capture\r\n\r\nPath: [DATETIME CAPTURE]\\media\r\nAll files downloaded by the browser during capture\r\n\r\nPath: [DATETIME CAPTURE]\\PageSource\r\nThe HTML code of all web pages displayed by the browser during capture\r\n\r\nPath: [DATETIME CAPTURE]\\ScreenShot\r\nThe HTML code and images of all screenshots taken during capture\r\n\r\nPath: [DATETIME CAPTURE]\\SavedMail\r\nIn case of email capture, save the selected emails within this folder in the format: [IDIMAP].eml\r\n\r\nPath: [DATETIME CAPTURE]\\FtpRoot\r\nIn case of ftp capture, save the selected file(s) inside this folder, recreating any folder tree present in the ftp \r\n", "Ogni cattura eseguita da ForBrowser, crea una cartella nel percorso: \r\n[DOCUMENTI]\\ForBrowser\\[NOMECASO]\\[DATAORACATTURA]\r\nDove [NOMECASO] è assegnato dall'utente in fase di avvio cattura.\r\nDi seguito il dettaglio delle cartelle e dei file generati da ForBrowser durante una cattura.\r\n\r\nPercorso [DATAORACATTURA]:\r\nIn questo percorso sono presenti:\r\n\r\nI file(s) denominati: capture_[NOMESCHEDARETE]_[INDICESCHEDARETE].cap\r\nContengono il traffico di rete generato durante la cattura\r\n\r\nFile: hosts\r\nCopia del file presente su C:\\Windows\\System32\\drivers\\etc\\host, nel momento in cui viene avviata la cattura\r\n\r\nFile: Log_ForBrowser_[DATAORACATTURA].txt\r\nContiene gli hash dei file generati dal software:\r\n    MD5_[DATAORACATTURA].txt\r\n    ForVideo\\ForVideo_[INDICEMONITOR].mov\r\n    ForVideo\\ForAudio.wav\r\n\r\nFile: Log_Request_[DATAORACATTURA].txt\r\nContiene il log di tutte le richieste web inviate dal browser durante la cattura\r\n\r\nFile: Log_Response_[DATAORACATTURA].txt\r\nContiene il log di tutte le risposte web ricevute dal browser durante la cattura\r\n\r\nFile: Log_SSLKeys_[DATAORACATTURA].txt\r\nContiene il log di tutte le chiavi crittografiche del server e del client generate dal browser durante la cattura\r\n\r\nFile: MD5_[DATAORACATTURA].txt\r\nContiene tutti gli hash MD5 e se attivo SHA256:\r\n    dei file scaricati dal browser ed eventuali screenshot eseguiti durante la cattura\r\n    del codice HTML delle pagine visitate se l'opzione è attiva\r\n    del codice HTML e delle immagini generate in caso di esecuzione screenshot\r\n    dell'email(s) in caso di cattura email\r\n    dei file(s) scaricati in caso di cattura ftp  \r\n\r\neventuali informazioni di nslookup e whois dei siti visitati durante la cattura\r\n\r\nFile(s): [DOMINIO].cer\r\nCertificati SSL del server che ospita le pagine web visualizzate dal browser durante la cattura\r\n\r\nPercorso: [DATAORACATTURA]\\ForVideo\r\n    File: ForVideo_[INDICEMONITOR].avi oppure \\ForVideo_[INDICEMONITOR].mov\r\n    Video registrato durante la cattura\r\n    File: ForAudio.wav\r\n    Audio registrato durante la cattura\r\n\r\nPercorso: [DATAORACATTURA]\\media\r\nTutti i file scaricati dal browser durante la cattura\r\n\r\nPercorso: [DATAORACATTURA]\\PageSource\r\nIl codice HTML di tutte le pagine web visualizzate dal browser durante la cattura\r\n\r\nPercorso: [DATAORACATTURA]\\ScreenShot\r\nIl codice HTML e le immagini di tutti gli screenshot eseguiti durante la cattura\r\n\r\nPercorso: [DATAORACATTURA]\\SavedMail\r\nIn caso di cattura di email, salva le email selezionate all'interno di questa cartella nel formato: [IDIMAP].eml\r\n\r\nPercorso: [DATAORACATTURA]\\FtpRoot\r\nIn caso di cattura ftp, salva i file(s) selezionati all'interno di questa cartella, ricreando l'eventuale albero di cartelle presenti nel server ftp\r\n" };

    /// <summary>
    /// Title and text of the legislation section, two entries each, selected by iLang.
    /// </summary>
    string[] sLegislationTitle = new string[] { "legislation", "Normativa di riferimento" };
    string[] sLegislationText = new string[] { "to be defined", "to be defined" };
    /// <summary>
    /// Writes the legislation section with the same layout as AddCaptureStructure, but in new
    /// paragraphs at the end of the document. It therefore follows the body paragraph and
    /// everything already written into it.
    /// </summary>
    public void AddLegislation()
    {
        Paragraph p2 = _doc.CreateParagraph();
        p2.Alignment = ParagraphAlignment.CENTER;
        XWPFRun r2 = p2.CreateRun();
        r2.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r2.FontSize = 14;
        r2.IsBold = (false);
        r2.AppendText(sLegislationTitle[iLang]);

        p2 = _doc.CreateParagraph();
        p2.Alignment = ParagraphAlignment.LEFT;
        r2 = p2.CreateRun();
        r2.SetFontFamily("Tahoma", NPOI.XWPF.UserModel.FontCharRange.None);
        r2.FontSize = 12;
        r2.IsBold = (false);
        // Same line splitting as AddText: empty parts are kept, so consecutive CRLFs give empty
        // lines.
        string[] sRows = sLegislationText[iLang].Split(new string[] { "\r\n" }, StringSplitOptions.None);

        for (int i = 0; i < sRows.Length; i++)
        {
            if (i > 0) r2.AddCarriageReturn();
            r2.AppendText(sRows[i]);
        }
    }
}
