/*
 * Records one capture: who ran it, where its files went, system and web start and end times, a
 * hash value, license identity, and mail and FTP connection details. GlobalWeb.Reset fills the
 * identity and start fields. Through clsCases.LstCaptures, System.Text.Json writes every public
 * property, passwords included, when the case list is saved.
 */
using System;

namespace ForBrowser.Utils
{
    internal class clsCapture
    {
        public string Investigator { get; set; }
        public string CaptureFolder { get; set; }
        public string CaptureDateTime { get; set; }
        public DateTime dtCaptureStart { get; set; }
        public DateTime dtCaptureEnd { get; set; }
        public DateTime dtWebCaptureStart { get; set; }
        public DateTime dtWebCaptureEnd { get; set; }
        public string Md5 { get; set; }
        public string PcSerial { get; set; }
        public string LicenseKey { get; set; }
        public string IdUsr { get; set; }

        //
        //EMAIL
        //
        public string MailHost { get; set; }
        public string MailPort { get; set; }
        public bool MailSSL { get; set; }
        public string MailUser { get; set; }
        public string MailPass { get; set; }
        public bool MailShowPass { get; set; }
        public bool MailLogPass { get; set; }

        //
        //FTP
        //
        public string FtpHost { get; set; }
        public string FtpPort { get; set; }
        public bool FtpSFTP { get; set; }
        public string FtpUser { get; set; }
        public string FtpPass { get; set; }
        public bool FtpShowPass { get; set; }
        public bool FtpLogPass { get; set; }
        public string ForBrowserVersion { get; set; }
    }
}
