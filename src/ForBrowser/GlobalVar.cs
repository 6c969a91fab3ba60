/*
 * Holds process-wide settings as static members: fixed file names for capture output, web service
 * addresses, and values loaded from the settings store. ReadConfig fills the Prop_ properties by
 * calling ALConf.ConfRead once per key and keeps the raw strings, so callers parse check-box
 * values and numbers themselves. Glb_DateTimeFormat and Glb_FormSettingsFile are also assigned
 * only in ReadConfig, so they stay null until it has run.
 */
using System;
using System.Collections.Generic;

namespace ForBrowser {
    static class GlobalVar
    {
        public static string Glb_AssemblyName = "ForBrowser";
        public static string Glb_AssemblyDescription = "ForBrowser";
        public static bool Glb_DebugLog = false;

        //Variabili GLOBALI
        public static string Glb_CaptVideo = "outVideo.avi";
        /// <summary>
        /// Starts empty; nothing in this class adds to it.
        /// </summary>
        public static List<string> Glb_CaptVideoExtraScreen = new List<string>();        
        public static string Glb_CaptAudio = "outAudio.wav";
        public static string Glb_CaptVideoAndAudioAVI = "outVideoAndAudio.avi";
        public static string Glb_CaptVideoAndAudioMP4 = "outVideoAndAudio.mp4"; 
        /// <summary>
        /// Starts false; nothing in this class sets it.
        /// </summary>
        public static bool Glb_NpcapInstalled = false;
        public static string Glb_NetCaptureFile = "capture.pcap";
        /// <summary>
        /// A relative path, so the cases file resolves against the process's current directory
        /// whenever clsCases reads or writes it.
        /// </summary>
        public static string Glb_JsonCase = "store.fbdata";

        //Variabili GLOBALI WEB
        public static string Glb_WebSiteRoot = "https://licenze.example/";
        /// <summary>
        /// Static field initializers run in declaration order, so Glb_WebSiteRoot must stay
        /// declared above these two lines; otherwise they would be built from null and hold only
        /// the suffix.
        /// </summary>
        public static string Glb_WebSiteService = Glb_WebSiteRoot + "WebService.asmx";
        public static string Glb_WebSiteAutoUpdate = Glb_WebSiteRoot + "Download/FBAutoUpd/AutoUpdater.xml";
        public static string Glb_DateTimeFormat { get; set; }

        public static string Glb_FormSettingsFile { get; set; }

        //===================================================================
        //Properties letti dal file delle impostazioni
        public static string Prop_s_Theme { get; set; }

        /// <summary>
        /// Position of the stored theme name in FormBase.sSettThemes, or -1 when that name is not
        /// in the array.
        /// </summary>
        public static int Prop_i_Theme { get; set; }

        //Watermark
        public static string Prop_Wtm_Show { get; set; }

        public static string Prop_Wtm_NtpServer { get; set; }

        public static string Prop_Wtm_NtpPort { get; set; }

        public static string Prop_Wtm_Font { get; set; }

        public static string Prop_Wtm_FontSize { get; set; }

        public static string Prop_Wtm_Color { get; set; }

        public static string Prop_Wtm_Format { get; set; }

        public static string Prop_Wtm_ApplyOnScreenShot { get; set; }

        //General
        public static string Prop_Gen_Url { get; set; }

        public static string Prop_Gen_Interface { get; set; }

        public static string Prop_Gen_Lang { get; set; }

        public static string Prop_Gen_HideDesktop { get; set; }

        public static string Prop_Gen_HideTaskbar { get; set; }

        public static string Prop_Gen_MinimizeAllWindows { get; set; }

        public static string Prop_Gen_AviToMov { get; set; }

        public static string Prop_Gen_DelAvi { get; set; }

        public static string Prop_Gen_VideoCodec { get; set; }

        public static string Prop_Gen_AtCaptureEnd { get; set; }

        public static string Prop_Gen_MergeVideoAudio { get; set; }

        public static string Prop_Gen_CaptureStream { get; set; }

        public static string Prop_Gen_PageSourceTimeCapture { get; set; }

        public static string Prop_Gen_Sha256 { get; set; }

        public static string Prop_Gen_PageSourceEvery { get; set; }

        public static string Prop_Gen_ScreenShotPath { get; set; }

        public static string Prop_Gen_MergeManualDelay { get; set; }

        /// <summary>
        /// Must run before code reads any Prop_ value. For example, the font list drawing in
        /// UtilControl calls Equals on Prop_s_Theme, which is null until this runs. Each property
        /// receives whatever ConfRead returns for its key, with no parsing or defaults applied
        /// here.
        /// </summary>
        public static void ReadConfig()
        {
            Glb_DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
            Glb_FormSettingsFile = "FormSettingsFile.txt";

            //THEME
            string sTheme = ALConf.ConfRead("cboTheme_");
            Prop_s_Theme = sTheme;
            Prop_i_Theme = 0;
            // Array.IndexOf compares with Equals, so the match is exact and case-sensitive: a
            // stored name that differs from an entry only in letter case gives -1.
            Prop_i_Theme = Array.IndexOf(FormBase.sSettThemes, sTheme);

            //WATERMARK
            Prop_Wtm_Show = ALConf.ConfRead("ckWtm_Show_"); //False o True
            Prop_Wtm_NtpServer = ALConf.ConfRead("txtWtm_NtpServer_");
            Prop_Wtm_NtpPort = ALConf.ConfRead("txtWtm_NtpPort_");
            Prop_Wtm_Font = ALConf.ConfRead("cboWtm_Font_");
            Prop_Wtm_FontSize = ALConf.ConfRead("cboWtm_FontSize_");
            Prop_Wtm_Color = ALConf.ConfRead("txtWtm_Color_");
            Prop_Wtm_Format = ALConf.ConfRead("txtWtm_Format_");
            Prop_Wtm_ApplyOnScreenShot = ALConf.ConfRead("ckWtm_ApplyOnScreenshot_");

            //GENERAL
            Prop_Gen_Url = ALConf.ConfRead("txtGen_Url_");
            Prop_Gen_Interface = ALConf.ConfRead("cboGen_Interface_");
            Prop_Gen_Lang = ALConf.ConfRead("cboGen_Lang_");
            Prop_Gen_HideDesktop = ALConf.ConfRead("ckGen_HideDesktop_"); //False o True
            Prop_Gen_HideTaskbar = ALConf.ConfRead("ckGen_HideTaskbar_"); //False o True
            Prop_Gen_MinimizeAllWindows = ALConf.ConfRead("ckGen_MnimizeAll_"); //False o True
            Prop_Gen_AviToMov = ALConf.ConfRead("ckGen_AviToMov_"); //False o True
            Prop_Gen_DelAvi = ALConf.ConfRead("ckGen_DelAvi_"); //False o True
            Prop_Gen_VideoCodec = ALConf.ConfRead("cboGen_VideoCodec_");
            // Unlike the other keys here, this one ends in ".SelectedIndex", so its text must
            // match that exact entry in the settings store.
            Prop_Gen_AtCaptureEnd = ALConf.ConfRead("cboGen_AtCaptureEnd_.SelectedIndex");
            Prop_Gen_MergeVideoAudio = ALConf.ConfRead("ckGen_MergeVideoAudio_"); //False o True
            Prop_Gen_CaptureStream = ALConf.ConfRead("ckGen_CaptureStream_"); //False o True
            Prop_Gen_ScreenShotPath = ALConf.ConfRead("txtGen_ScreenshotPath_");
            Prop_Gen_PageSourceTimeCapture = ALConf.ConfRead("ckPageSourceTimeCapture_");
            Prop_Gen_Sha256 = ALConf.ConfRead("ckSha256_");
            Prop_Gen_PageSourceEvery = ALConf.ConfRead("cboGen_PageSourceEvery_");
            Prop_Gen_MergeManualDelay = ALConf.ConfRead("txtGen_MergeManualDelay_");
        }
    }
}
