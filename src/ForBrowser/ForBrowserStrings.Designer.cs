namespace ForBrowser {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ForBrowserStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ForBrowserStrings() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ForBrowser.ForBrowserStrings", typeof(ForBrowserStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Application_Restart_Msg {
            get {
                return ResourceManager.GetString("Application.Restart.Msg", resourceCulture);
            }
        }
        
        internal static string Application_Restart_Title {
            get {
                return ResourceManager.GetString("Application.Restart.Title", resourceCulture);
            }
        }
        
        internal static string CaptureIsOpened_Msg {
            get {
                return ResourceManager.GetString("CaptureIsOpened.Msg", resourceCulture);
            }
        }
        
        internal static string CaptureIsOpened_Title {
            get {
                return ResourceManager.GetString("CaptureIsOpened.Title", resourceCulture);
            }
        }
        
        internal static string CaseSelect_Investigator_Msg {
            get {
                return ResourceManager.GetString("CaseSelect.Investigator.Msg", resourceCulture);
            }
        }
        
        internal static string CaseSelect_Investigator_Title {
            get {
                return ResourceManager.GetString("CaseSelect.Investigator.Title", resourceCulture);
            }
        }
        
        internal static string CaseSelect_Label {
            get {
                return ResourceManager.GetString("CaseSelect.Label", resourceCulture);
            }
        }
        
        internal static string CaseSelect_Msg {
            get {
                return ResourceManager.GetString("CaseSelect.Msg", resourceCulture);
            }
        }
        
        internal static string CaseSelect_Title {
            get {
                return ResourceManager.GetString("CaseSelect.Title", resourceCulture);
            }
        }
        
        internal static string CloseOpenedBrowser_Msg {
            get {
                return ResourceManager.GetString("CloseOpenedBrowser.Msg", resourceCulture);
            }
        }
        
        internal static string CloseOpenedBrowser_Title {
            get {
                return ResourceManager.GetString("CloseOpenedBrowser.Title", resourceCulture);
            }
        }
        
        internal static string FormBrowserBase_SaveAudioVideo_Splash {
            get {
                return ResourceManager.GetString("FormBrowserBase.SaveAudioVideo.Splash", resourceCulture);
            }
        }
        
        internal static string FormBrowserBase_SaveFile {
            get {
                return ResourceManager.GetString("FormBrowserBase.SaveFile", resourceCulture);
            }
        }
        
        internal static string Gen_Download_End {
            get {
                return ResourceManager.GetString("Gen.Download.End", resourceCulture);
            }
        }
        
        internal static string Gen_Downloading {
            get {
                return ResourceManager.GetString("Gen.Downloading", resourceCulture);
            }
        }
        
        internal static string Gen_Readed {
            get {
                return ResourceManager.GetString("Gen.Readed", resourceCulture);
            }
        }
        
        internal static string Gen_Reading {
            get {
                return ResourceManager.GetString("Gen.Reading", resourceCulture);
            }
        }
        
        internal static string Javascript_Select_Msg {
            get {
                return ResourceManager.GetString("Javascript.Select.Msg", resourceCulture);
            }
        }
        
        internal static string Javascript_Select_Title {
            get {
                return ResourceManager.GetString("Javascript.Select.Title", resourceCulture);
            }
        }
        
        internal static string Mail_Connecting {
            get {
                return ResourceManager.GetString("Mail.Connecting", resourceCulture);
            }
        }
        
        internal static string Mail_ConnectOk {
            get {
                return ResourceManager.GetString("Mail.ConnectOk", resourceCulture);
            }
        }
        
        internal static string Mail_Downloaded {
            get {
                return ResourceManager.GetString("Mail.Downloaded", resourceCulture);
            }
        }
        
        internal static string Mail_Downloading {
            get {
                return ResourceManager.GetString("Mail.Downloading", resourceCulture);
            }
        }
        
        internal static string Mail_EnableIMAP {
            get {
                return ResourceManager.GetString("Mail.EnableIMAP", resourceCulture);
            }
        }
        
        internal static string Mail_Saved {
            get {
                return ResourceManager.GetString("Mail.Saved", resourceCulture);
            }
        }
        
        internal static string Mail_Saving {
            get {
                return ResourceManager.GetString("Mail.Saving", resourceCulture);
            }
        }
        
        internal static string Md5_Splash {
            get {
                return ResourceManager.GetString("Md5.Splash", resourceCulture);
            }
        }
        
        internal static string NewVersion_Error_Msg {
            get {
                return ResourceManager.GetString("NewVersion.Error.Msg", resourceCulture);
            }
        }
        
        internal static string NewVersion_Error_Title {
            get {
                return ResourceManager.GetString("NewVersion.Error.Title", resourceCulture);
            }
        }
        
        internal static string NewVersion_Mandatory_Msg {
            get {
                return ResourceManager.GetString("NewVersion.Mandatory.Msg", resourceCulture);
            }
        }
        
        internal static string NewVersion_Msg {
            get {
                return ResourceManager.GetString("NewVersion.Msg", resourceCulture);
            }
        }
        
        internal static string NewVersion_Title {
            get {
                return ResourceManager.GetString("NewVersion.Title", resourceCulture);
            }
        }
        
        internal static string Npcap_notInstalled_Msg {
            get {
                return ResourceManager.GetString("Npcap.notInstalled.Msg", resourceCulture);
            }
        }
        
        internal static string Npcap_notInstalled_Title {
            get {
                return ResourceManager.GetString("Npcap.notInstalled.Title", resourceCulture);
            }
        }
        
        internal static string Npcap_update_Msg {
            get {
                return ResourceManager.GetString("Npcap.update.Msg", resourceCulture);
            }
        }
        
        internal static string Npcap_update_Title {
            get {
                return ResourceManager.GetString("Npcap.update.Title", resourceCulture);
            }
        }
        
        internal static string OpenCaptureFolderQuestion_Msg {
            get {
                return ResourceManager.GetString("OpenCaptureFolderQuestion.Msg", resourceCulture);
            }
        }
        
        internal static string OpenCaptureFolderQuestion_Title {
            get {
                return ResourceManager.GetString("OpenCaptureFolderQuestion.Title", resourceCulture);
            }
        }
        
        internal static string ScreenshotHeight_Msg {
            get {
                return ResourceManager.GetString("ScreenshotHeight.Msg", resourceCulture);
            }
        }
        
        internal static string ScreenshotHeight_Title {
            get {
                return ResourceManager.GetString("ScreenshotHeight.Title", resourceCulture);
            }
        }
        
        internal static string SnapshotSaving_Splash {
            get {
                return ResourceManager.GetString("SnapshotSaving.Splash", resourceCulture);
            }
        }
        
        internal static string TabsOpened_Msg {
            get {
                return ResourceManager.GetString("TabsOpened.Msg", resourceCulture);
            }
        }
        
        internal static string TabsOpened_Title {
            get {
                return ResourceManager.GetString("TabsOpened.Title", resourceCulture);
            }
        }
    }
}
