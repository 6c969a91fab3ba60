/*
 * Runs an IMAP mail capture inside a timed evidence session: it connects to a mailbox, lists its
 * folders, downloads messages from one folder for a date range into a grid, and saves the ticked
 * ones as .eml files. Sign-in is chosen by host name: Google OAuth with a file token cache for
 * Gmail, MSAL tokens for Outlook and Office 365 hosts, and user name with password for any other
 * host. DownloadMail opens its own connection the same way. sLogEmail collects a timestamped trail
 * through connect and download, and StopCapture merges it into the global log. StopCapture also
 * finishes the hash file, media files and case record. lstMsgGrid and lstMsgMail are filled in
 * step and paired by index when saving, and bMailCaptureActive blocks closing the form while a
 * capture runs.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using Microsoft.Identity.Client;
using MimeKit;
using System;
using System.Collections.Generic;
using System.ComponentModel; 
using System.Threading;
using System.Linq; 
using System.IO;
using System.Net;
using System.Resources;
using System.Windows.Forms;
using System.Text.Json;
using System.Threading.Tasks;
using ForBrowser.Utils;
using System.Diagnostics;      

namespace ForBrowser
{
    public class FormMail : FormBase
    {
        /// <summary>
        /// Every status text shown in lblMsg and the splash comes from this manager, looked up by
        /// keys such as "Mail.Connecting" in the ForBrowserStrings resources of FormBrowserBase's
        /// assembly.
        /// </summary>
        private readonly ResourceManager LocRM = new ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormBrowserBase).Assembly);
        /// <summary>
        /// Set when a capture starts. timer1_Tick subtracts it from the current time to show the
        /// elapsed time.
        /// </summary>
        private DateTime dtMailCaptureStart;
        /// <summary>
        /// Set only after a licensed capture start and cleared at the end of StopCapture.
        /// btnConnect_Click reads it so the capture is started once, and FormMail_FormClosing reads
        /// it to refuse closing.
        /// </summary>
        private bool bMailCaptureActive = false;
        /// <summary>
        /// Subfolder under GlobalWeb.sCurrentFolderSave where btnSaveSelected_Click writes the .eml
        /// files.
        /// </summary>
        private string sSaveFolder = "SavedMail";

        /// <summary>
        /// Cleared on each Connect and appended by connect, by download (including from the
        /// background task) and by the stop handling. It reaches the global log only in
        /// StopCapture, so text from an earlier Connect in the same capture is dropped.
        /// </summary>
        private string sLogEmail = String.Empty;

        /// <summary>
        /// The same key is passed to UtilString.Decrypt when loading a stored password and to
        /// UtilString.Encrypt when storing one, so passwords saved by earlier captures decrypt only
        /// while both calls use this value.
        /// </summary>
        private string sMailKey = "YOUR_MAIL_ENCRYPTION_KEY";

        /// <summary>
        /// Filled by btnConnect_Click for Outlook hosts. DownloadMail reuses it and asks MSAL for a
        /// token only while it is still null.
        /// </summary>
        private AuthenticationResult authenticationResultOffice365 = null;

        private bool bFirstLoad = true;

        /// <summary>
        /// Address opened by lblWebGmailTutorial_Click, built on GlobalVar.Glb_WebSiteRoot.
        /// </summary>
        private string sGmailTutorial = GlobalVar.Glb_WebSiteRoot + "Tutorial/GmailAuthorization/GmailAuthorization.aspx";

        /// <summary>
        /// Grid rows, one per downloaded message, in the same order as lstMsgMail. Index i in one
        /// list is message i in the other.
        /// </summary>
        private List<MyMailMessageGrid> lstMsgGrid = new List<MyMailMessageGrid>();
        /// <summary>
        /// Full parsed messages that are written to disk on save. They are kept in memory from
        /// download until StopCapture clears them.
        /// </summary>
        private List<MimeMessage> lstMsgMail = new List<MimeMessage>();

        /// <summary>
        /// Set by the stop button and cleared at the start of each download. It is read once per
        /// message, after that message is added.
        /// </summary>
        private bool bStopMailDownload = false;

        public FormMail()
        {
            // The UI culture is set before InitializeComponent, so the ApplyResources calls there
            // load texts for GlobalVar.Prop_Gen_Lang. An empty setting leaves the thread's culture
            // as it was.
            if (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_Lang))
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(GlobalVar.Prop_Gen_Lang);

            InitializeComponent();
        }

        private void FormMail_Shown(object sender, EventArgs e)
        {
            if (bFirstLoad)
            {
                SetForm(this);
                // CheckedChanged has not fired yet for the designer state, so the masking is
                // applied once by hand.
                ckShowPassword__CheckedChanged(null, null);

                // The default range starts five days back. Shown on day 10, the From picker reads
                // day 5, and dateTimePicker2 keeps its own default.
                dateTimePicker1.Value = DateTime.Now.AddDays(-5);

                // The current case is found by GlobalWeb.sParamCase. With no match, the connection
                // fields stay empty.
                List<clsCases> lstCurrCase = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.sParamCase).ToList();
                if (lstCurrCase.Count > 0)
                {
                    // Single throws if two cases share the name. Only captures that stored a mail
                    // password are kept, and since StopCapture appends captures at the end, the
                    // last one is the newest.
                    List<clsCapture> lstCurrCapt = GlobalWeb.lstCases.Single(x => x.CaseName == GlobalWeb.sParamCase).LstCaptures.Where(y => !String.IsNullOrEmpty(y.MailPass)).ToList();
                    if (lstCurrCapt.Count > 0)
                    {
                        txtHost_.Text = lstCurrCapt[lstCurrCapt.Count - 1].MailHost;
                        txtPort_.Text = lstCurrCapt[lstCurrCapt.Count - 1].MailPort;
                        ckSSL_.Checked = lstCurrCapt[lstCurrCapt.Count - 1].MailSSL;
                        txtUser_.Text = lstCurrCapt[lstCurrCapt.Count - 1].MailUser;
                        txtPassword_.Text = UtilString.Decrypt(lstCurrCapt[lstCurrCapt.Count - 1].MailPass, sMailKey);
                        ckShowPassword_.Checked = lstCurrCapt[lstCurrCapt.Count - 1].MailShowPass;
                        ckLogPassword_.Checked = lstCurrCapt[lstCurrCapt.Count - 1].MailLogPass;
                        // Setting ckShowPassword_.Checked raises CheckedChanged only when the
                        // value changes, so the masking is applied again here to match the
                        // restored state.
                        ckShowPassword__CheckedChanged(null, null);
                    }
                }
            }

            lblWebGmailTutorial.ForeColor = System.Drawing.Color.Blue;

        }

        private void ckShowPassword__CheckedChanged(object sender, EventArgs e)
        {
            // PasswordChar '\0' shows the text as typed, and '*' masks every character.
            txtPassword_.PasswordChar = (ckShowPassword_.Checked) ? '\0' : '*';
        }

        private async void btnConnect_Click(object sender, EventArgs e)
        {
            sLogEmail = String.Empty;

            // The button stays disabled after a successful connect. It is re-enabled only by the
            // failure paths below or by StopCapture.
            btnConnect.Enabled = false;

            try
            {
                sLogEmail += DateTime.Now.ToString() + ": Email capture\r\n";
                sLogEmail += DateTime.Now.ToString() + ": Try connection on: " + txtHost_.Text + ", port: " + txtPort_.Text + ", SSL: " + ckSSL_.Checked.ToString() + "\r\n";

                // The DNS lookup feeds only the log line. If the host does not resolve, an
                // exception goes to the outer catch before any IMAP connection is tried.
                IPAddress[] addresses = Dns.GetHostAddresses(txtHost_.Text);
                string ipAddress = addresses.Length > 0 ? addresses[0].ToString() : "Unavailable";

                sLogEmail += DateTime.Now.ToString() + ": Address: " + ipAddress + "\r\n";
                sLogEmail += DateTime.Now.ToString() + ": User: " + txtUser_.Text;
                // The password enters the log text only while ckLogPassword_ is ticked. Otherwise
                // the log says "NOT LOGGED".
                sLogEmail += (ckLogPassword_.Checked) ? ", Pass: " + txtPassword_.Text : ", Pass: NOT LOGGED";
                sLogEmail += "\r\n";

                // This client only signs in and lists folders and is disposed at the end of the
                // block. Message download opens a second connection in DownloadMail.
                using (ImapClient client = new ImapClient())
                {
                    lblMsg.Text = LocRM.GetString("Mail.Connecting");
                    // DoEvents lets the label repaint before the blocking DNS and connect calls
                    // that follow on the UI thread.
                    Application.DoEvents();

                    // Certificate revocation lists are not checked for the TLS handshake on this
                    // client.
                    client.CheckCertificateRevocation = false;

                    // The host must equal "imap.gmail.com" after lowercasing. Any other spelling
                    // of a Google host falls through to password login.
                    if (txtHost_.Text.ToLower().Equals("imap.gmail.com"))
                    {
                        // For Gmail the capture starts before AuthorizeAsync, so the browser
                        // sign-in runs during the capture. The handler is async void and is not
                        // awaited, so it runs only until its first await before this code goes on.
                        if (!bMailCaptureActive) btnCaptureStart_Click(sender, e);

                        ClientSecrets clientSecrets = new ClientSecrets
                        {
                            ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
                            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                        };

                        GoogleAuthorizationCodeFlow.Initializer Gai = new GoogleAuthorizationCodeFlow.Initializer();
                        // With fullPath false the Google library keeps tokens in
                        // CredentialCacheFolder under the user's application data folder.
                        // RemoveGMailToken deletes that folder when the form closes.
                        Gai.DataStore = new FileDataStore("CredentialCacheFolder", false);
                        Gai.Scopes = new[] { "https://mail.google.com/" };
                        Gai.ClientSecrets = clientSecrets;
                        GoogleAuthorizationCodeFlow codeFlow = new GoogleAuthorizationCodeFlow(Gai);

                        LocalServerCodeReceiver codeReceiver = new LocalServerCodeReceiver();
                        AuthorizationCodeInstalledApp authCode = new AuthorizationCodeInstalledApp(codeFlow, codeReceiver);
                        // The entry for txtUser_.Text in the token store is used when present.
                        // Otherwise the user is sent to a browser and the code comes back to a
                        // local loopback listener.
                        var credential = await authCode.AuthorizeAsync(txtUser_.Text, CancellationToken.None);

                        // A stale access token is refreshed with the stored refresh token before
                        // it goes into the SASL mechanism.
                        if (credential.Token.IsStale) await credential.RefreshTokenAsync(CancellationToken.None);

                        var oauth2 = new MailKit.Security.SaslMechanismOAuth2(credential.UserId, credential.Token.AccessToken);

                        // The Boolean true overload means TLS from the first byte. A non-numeric
                        // port makes Convert.ToInt32 throw, which lands in the outer catch.
                        client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), true);
                        client.Authenticate(oauth2);
                    }
                    else if (txtHost_.Text.ToLower().Equals("imap-mail.outlook.com") || txtHost_.Text.ToLower().Equals("outlook.office365.com"))
                    {
                        try
                        {
                            // MSAL first tries a silent token and falls back to an interactive
                            // sign-in; see GetPublicClientOAuth2CredentialsAsync.
                            var result = await GetPublicClientOAuth2CredentialsAsync(protocol: "IMAP", emailAddress: txtUser_.Text);

                            authenticationResultOffice365 = result;

                            var oauth2 = new MailKit.Security.SaslMechanismOAuth2(result.Account.Username, result.AccessToken);

                            await client.ConnectAsync(txtHost_.Text, Convert.ToInt32(txtPort_.Text), MailKit.Security.SecureSocketOptions.SslOnConnect);
                            await client.AuthenticateAsync(oauth2);
                        }
                        catch (Exception ex)
                        {
                            // This server message is turned into the localized hint to enable IMAP
                            // on the account. Every other error shows its raw text. Both paths
                            // return after re-enabling Connect, so the outer catch is not reached.
                            if (ex.Message.Contains("User is authenticated but not connected"))
                            {
                                lblMsg.Text = LocRM.GetString("Mail.EnableIMAP");

                                OLog.Log(LogTarget.File, "WARN: " + lblMsg.Text + "\t" + ex.Message, false);
                            }
                            else
                            {
                                lblMsg.Text = "Error: " + ex.Message;
                                OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
                            }
                            btnConnect.Enabled = true;
                            return;
                        }
                    }
                    else
                    {
                        // Ticked SSL uses TLS on connect. Unticked uses SecureSocketOptions.None,
                        // which is a plain connection with no STARTTLS.
                        if (ckSSL_.Checked) client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), true);
                        else client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), MailKit.Security.SecureSocketOptions.None);

                        client.Authenticate(txtUser_.Text, txtPassword_.Text);
                    }

                    sLogEmail += DateTime.Now.ToString() + ": Authentication -> Ok\r\n";

                    // The connection fields stay locked for the rest of the capture, and
                    // StopCapture unlocks them.
                    EnableControls(false);

                    // For hosts other than Gmail the capture starts only after a successful login.
                    // Gmail has already tried at the top of this branch.
                    if (!bMailCaptureActive)
                        btnCaptureStart_Click(sender, e);

                    // Only the first personal namespace is read, and GetSubfolders(false) returns
                    // its direct children, subscribed or not.
                    var personal = client.GetFolder(client.PersonalNamespaces[0]);
                    foreach (var folder in personal.GetSubfolders(false))
                    {
                        // Gmail's "[Gmail]" container is left out of the list. Because only direct
                        // children are read, folders nested below it are not offered either.
                        if (folder.Name != "[Gmail]")
                        {
                            var fldr = client.GetFolder(folder.Name);
                            // Each listed folder is opened read-only. A folder that cannot be
                            // opened throws into the outer catch and stops the rest of the
                            // listing.
                            fldr.Open(FolderAccess.ReadOnly);

                            lstFolder.Items.Add(folder.Name);
                            // INBOX is matched without regard to case and becomes the selected
                            // item.
                            if (folder.Name.ToUpper().Equals("INBOX")) lstFolder.SelectedIndex = lstFolder.Items.Count - 1;
                        }

                        sLogEmail += DateTime.Now.ToString() + ": Folder getted -> " + folder.Name + "\r\n";
                    }

                    // Disconnect(true) sends LOGOUT before closing the socket.
                    client.Disconnect(true);

                    // The download panel appears only after folders were listed without error.
                    pnlMail.Visible = true;

                    lblMsg.Text = LocRM.GetString("Mail.ConnectOk");
                }

            }
            catch (Exception ex)
            {
                lblMsg.Text = "Error: " + ex.Message;
                OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
                // Connect is enabled again so the user can correct the fields and retry.
                btnConnect.Enabled = true;
            }
        }

        /// <summary>
        /// Each call builds a new public client, so the silent attempt sees only that new
        /// instance's token cache. When that cache has no usable token, MSAL throws
        /// MsalUiRequiredException and the interactive path runs. The "common" tenant lets both
        /// personal and work or school accounts sign in.
        /// </summary>
        private static async Task<AuthenticationResult> GetPublicClientOAuth2CredentialsAsync(string protocol, string emailAddress, CancellationToken cancellationToken = default)
        {

            var options = new PublicClientApplicationOptions
            {
                ClientId = "YOUR_AZURE_APP_CLIENT_ID",
                TenantId = "common",
                RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient"
            };

            var publicClientApplication = PublicClientApplicationBuilder.CreateWithApplicationOptions(options).Build();

            string[] scopes;

            // The protocol is compared without case, so "imap" and "IMAP" both select the IMAP
            // scope. Any value other than IMAP or POP gets the SMTP send scope. offline_access
            // asks for a refresh token.
            if (protocol.Equals("IMAP", StringComparison.OrdinalIgnoreCase))
            {
                scopes = new string[] { "email", "offline_access", "https://outlook.office.com/IMAP.AccessAsUser.All" };
            }
            else if (protocol.Equals("POP", StringComparison.OrdinalIgnoreCase))
            {
                scopes = new string[] { "email", "offline_access", "https://outlook.office.com/POP.AccessAsUser.All" };
            }
            else
            {
                scopes = new string[] { "email", "offline_access", "https://outlook.office.com/SMTP.Send" };
            }

            try
            {
                return await publicClientApplication
                    .AcquireTokenSilent(scopes, emailAddress)
                    .ExecuteAsync(cancellationToken);
            }
            catch (MsalUiRequiredException)
            {
                // The interactive sign-in opens with emailAddress filled in as the login hint.
                return await publicClientApplication
                    .AcquireTokenInteractive(scopes)
                    .WithLoginHint(emailAddress)
                    .ExecuteAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Only host, port, SSL, user and password are toggled. The description box and the
        /// show-password and log-password boxes stay editable.
        /// </summary>
        private void EnableControls(bool bEnable)
        {
            txtHost_.Enabled = bEnable;
            txtPort_.Enabled = bEnable;
            ckSSL_.Enabled = bEnable;
            txtUser_.Enabled = bEnable;
            txtPassword_.Enabled = bEnable;
        }

        private async void btnDownloadMail_Click(object sender, EventArgs e)
        {
            // Nothing happens when no folder is selected, for example when Connect found no INBOX
            // and the user picked nothing.
            if (lstFolder.SelectedIndex < 0) return;

            btnDownloadMail.Enabled = false;

            lblMsg.Text = LocRM.GetString("Mail.Downloading"); 
            sLogEmail += DateTime.Now.ToString() + ": Getting Email(s)...\r\n";

            lblNRow.Text = "0";
            lstMsgGrid.Clear();
            // The grid is detached before the lists are rebuilt, so it does not show rows of the
            // previous download.
            dataGridView1.DataSource = null;

            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            // Rows are 50 pixels high, and columns size to their content.
            dataGridView1.RowTemplate.Height = 50;

            // Connect preselects INBOX when it exists.
            await DownloadMail(lstFolder.Items[lstFolder.SelectedIndex].ToString());

            lblMsg.Text = LocRM.GetString("Mail.Downloaded");
            sLogEmail += DateTime.Now.ToString() + ": Email(s) -> Downloaded\r\n";

            btnDownloadMail.Enabled = true;
        }

        private void btnDownloadStop_Click(object sender, EventArgs e)
        {
            // The loop in DownloadMail reads this flag after each message. The message in progress
            // is still fetched and kept.
            bStopMailDownload = true;
        }

        private async Task DownloadMail(string sFolder)
        {
            // The work runs on a thread-pool task. Progress, grid binding and labels are updated
            // through this.Invoke on the UI thread.
            await Task.Factory.StartNew(async () =>
            {
                // The flag is reset here, so a stop from an earlier run does not end this one at
                // once.
                bStopMailDownload = false;

                // New list instances are created, not cleared ones, and both are rebuilt together
                // so their indices stay paired.
                lstMsgGrid = new List<MyMailMessageGrid>();
                lstMsgMail = new List<MimeMessage>();

                using (ImapClient client = new ImapClient())
                {
                    client.CheckCertificateRevocation = false;

                    if (txtHost_.Text.ToLower().Equals("imap.gmail.com"))
                    {
                        ClientSecrets clientSecrets = new ClientSecrets
                        {
                            ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
                            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                        };

                        GoogleAuthorizationCodeFlow.Initializer Gai = new GoogleAuthorizationCodeFlow.Initializer();
                        Gai.DataStore = new FileDataStore("CredentialCacheFolder", false);
                        Gai.Scopes = new[] { "https://mail.google.com/" };
                        Gai.ClientSecrets = clientSecrets;
                        GoogleAuthorizationCodeFlow codeFlow = new GoogleAuthorizationCodeFlow(Gai);

                        LocalServerCodeReceiver codeReceiver = new LocalServerCodeReceiver();
                        AuthorizationCodeInstalledApp authCode = new AuthorizationCodeInstalledApp(codeFlow, codeReceiver);
                        var credential = await authCode.AuthorizeAsync(txtUser_.Text, CancellationToken.None);

                        if (credential.Token.IsStale) await credential.RefreshTokenAsync(CancellationToken.None);

                        var oauth2 = new MailKit.Security.SaslMechanismOAuth2(credential.UserId, credential.Token.AccessToken);

                        client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), true);
                        client.Authenticate(oauth2);
                    }
                    else if (txtHost_.Text.ToLower().Equals("imap-mail.outlook.com") || txtHost_.Text.ToLower().Equals("outlook.office365.com"))
                    {
                        try
                        {
                            // The token from Connect is reused. MSAL is asked again only when
                            // Connect did not store one.
                            var result = authenticationResultOffice365 ?? await GetPublicClientOAuth2CredentialsAsync(protocol: "IMAP", emailAddress: txtUser_.Text);

                            var oauth2 = new MailKit.Security.SaslMechanismOAuth2(result.Account.Username, result.AccessToken);


                            client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), MailKit.Security.SecureSocketOptions.SslOnConnect);
                            client.Authenticate(oauth2);
                        }
                        catch (Exception ex)
                        {
                            // A sign-in or connect error on this path is written only to the
                            // console. Nothing appears in lblMsg.
                            Console.WriteLine("Error: " + ex.Message);
                        }
                    }
                    else
                    {
                        if (ckSSL_.Checked) client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), true);
                        else client.Connect(txtHost_.Text, Convert.ToInt32(txtPort_.Text), MailKit.Security.SecureSocketOptions.None);

                        client.Authenticate(txtUser_.Text, txtPassword_.Text);
                    }

                    var personal = client.GetFolder(client.PersonalNamespaces[0]);

                    // The folder is opened by the name listed at Connect.
                    IMailFolder mailFolder = client.GetFolder(sFolder);
                    mailFolder.Open(FolderAccess.ReadOnly);

                    // A From of day D sends SINCE D. A To of day E is sent as BEFORE E+1, so mail
                    // delivered on day E is included, for example day 5 to day 10 becomes SINCE 5,
                    // BEFORE 11.
                    BinarySearchQuery query = SearchQuery.DeliveredAfter(dateTimePicker1.Value).And(SearchQuery.DeliveredBefore(dateTimePicker2.Value.AddDays(1)));

                    sLogEmail += DateTime.Now.ToString() + ": Getting Email(s) from folder " + sFolder + ", Date from= " + dateTimePicker1.Value.Date.ToString() + ", Date to= " + dateTimePicker2.Value.Date.ToString() + "\r\n";

                    // The folder's total count, not the number of matches, is tested and used as
                    // the bar maximum. With a date filter the bar may stop short, and the final
                    // Invoke fills it. An empty folder only logs a warning and leaves the grid
                    // unbound.
                    if (mailFolder.Count > 0)
                    {
                        this.Invoke(new Action(() =>
                        {
                            progressBar1.Maximum = mailFolder.Count;
                            progressBar1.Value = 0;
                        }));

                        // Search returns UIDs, and GetMessage downloads and parses each full
                        // message, attachments included.
                        foreach (var uid in mailFolder.Search(query))
                        {
                            var message = mailFolder.GetMessage(uid);

                            // Rows start unticked. Uid later becomes the .eml file name.
                            lstMsgGrid.Add(new MyMailMessageGrid() { Sel = false, Uid = uid, Subject = message.Subject, Date = message.Date });

                            lstMsgMail.Add(message);

                            // Subjects over 100 characters are cut to 100 plus "...", so a
                            // 150-character subject logs 103 characters. A null subject stays null
                            // because the comparison with null is false.
                            sLogEmail += DateTime.Now.ToString() + ": Get Email with uid=" + uid.ToString() + ", Subject=" + ((message.Subject?.Length > 100) ? message.Subject.Substring(0, 100) + "..." : message.Subject) + "\r\n";

                            // Invoke waits for the UI thread, so each progress step is drawn
                            // before the next message is fetched.
                            this.Invoke(new Action(() =>
                            {
                                progressBar1.Value++;
                            }));

                            if (bStopMailDownload)
                            {
                                sLogEmail += DateTime.Now.ToString() + ": Manual mails(s) Download stop\r\n";
                                break;
                            }

                        }

                        // The grid binds to lstMsgGrid only after the loop, and only the Sel
                        // column is made editable so rows can be ticked.
                        this.Invoke(new Action(() =>
                        {
                            progressBar1.Value = progressBar1.Maximum;
                            btnDownloadMail.Enabled = true;

                            dataGridView1.DataSource = lstMsgGrid;
                            dataGridView1.Columns["Sel"].ReadOnly = false;
                            lblNRow.Text = lstMsgGrid.Count.ToString();
                        }));

                        sLogEmail += DateTime.Now.ToString() + ": Count Email(s) getted from folder " + sFolder + " -> " + lstMsgGrid.Count.ToString() + "\r\n";
                    }
                    else
                    {
                        this.Invoke(new Action(() =>
                        {
                            lblMsg.Text = "Warning: No message(s)";
                        }));

                        sLogEmail += DateTime.Now.ToString() + ": Warning: No message(s) in folder " + sFolder + "\r\n";
                    }

                    client.Disconnect(true);
                }
            });
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstMsgGrid.Count; i++)
            {
                // The change goes into the bound objects directly. A List<T> raises no change
                // events, so Invalidate is needed to repaint the ticks.
                lstMsgGrid[i].Sel = true;
            }

            dataGridView1.Invalidate();
        }

        private void btnSelectNone_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstMsgGrid.Count; i++)
            {
                lstMsgGrid[i].Sel = false;
            }

            dataGridView1.Invalidate();
        }

        private void btnSaveSelected_Click(object sender, EventArgs e)
        {
            // The grid's source is read back as the list. Before any download binds it, the source
            // is null and nothing is saved.
            List<MyMailMessageGrid> lst = dataGridView1.DataSource as List<MyMailMessageGrid>;
            if (lst != null)
            {
                lblMsg.Text = LocRM.GetString("Mail.Saving");

                string sDir = Path.Combine(GlobalWeb.sCurrentFolderSave, sSaveFolder);
                // The save folder is created on first use within the current capture folder.
                if (!Directory.Exists(sDir))
                {
                    Directory.CreateDirectory(sDir);
                }

                for (int i = 0; i < lst.Count; i++)
                {
                    if (lst[i].Sel)
                    {
                        string sFileOut = Path.Combine(sDir, lst[i].Uid.ToString() + ".eml");
                        // lstMsgMail and lstMsgGrid are filled together in the same order, and the
                        // grid is bound to lstMsgGrid. That is why row i here matches message i.
                        // Anything that sorts, filters or removes rows in only one of the lists
                        // breaks this pairing.
                        // The message is written with CRLF line ends, as the server sent it, and
                        // the hash is taken from the written file.
                        lstMsgMail[i].WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Dos }, sFileOut);

                        // Each saved file's hashes join GlobalWeb.sStrFileHash, which StopCapture
                        // writes to the hash file and digests.
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(sFileOut);
                    }
                }

                lblMsg.Text = LocRM.GetString("Mail.Saved");

            }
        }

        private async void btnCaptureStart_Click(object sender, EventArgs e)
        {
            // License data is refreshed first when a serial exists and no refresh is already
            // running. The main form's timer handler is then run once by hand.
            if (!UtilLic.LicUpdateRunning && !String.IsNullOrEmpty(UtilLic.pSerial))
            {
                await UtilLic.UpdateLicInfo();

                FormMain frmM = (FormMain)UtilForm.IsFormOpen("FormMain");
                frmM.timer1_Tick(null, null);
            }

            // Without an active license nothing starts. bMailCaptureActive stays false and the
            // buttons keep their state.
            if (UtilLic.Active)
            {
                bMailCaptureActive = true;
                btnCaptureStart.Enabled = false;
                btnCaptureStop.Enabled = true;

                // GlobalWeb.Reset is awaited before the capture flags and the start time are
                // recorded.
                await GlobalWeb.Reset();

                // Each option is a text setting read with Convert.ToBoolean. An empty value means
                // off, and text other than True or False throws FormatException.
                bool bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_MinimizeAllWindows)) && Convert.ToBoolean(GlobalVar.Prop_Gen_MinimizeAllWindows);
                if (bHideIcon)
                {
                    UtilWin.MinimizeAll();
                }

                bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                if (bHideIcon)
                {
                    UtilWin.ToggleDesktopIcons();
                    UtilWin.DesktopVisible(false);
                }

                bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon) UtilWin.TaskBarVisibleScreens(false);

                dtMailCaptureStart = DateTime.Now;

                // The timer ticks every 1000 ms to refresh the elapsed time.
                timer1.Enabled = true;

                // An open recorder and an open packet sniffer start together with the mail
                // capture.
                FormRecorder fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
                if (fr != null)
                {
                    fr.btnRec_Click(this, new EventArgs());
                }

                FormPacketSniffer fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
                if (fps != null)
                {
                    fps.btnCaptureStart_Click(sender, new EventArgs());
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The "hh" format shows the hours part only, so 25 hours 3 minutes displays as
            // "01:03:00".
            lblCaptureTime.Text = DateTime.Now.Subtract(dtMailCaptureStart).ToString("hh\\:mm\\:ss");
        }

        private async void btnCaptureStop_Click(object sender, EventArgs e)
        {
            // The timer stops first, so the shown time freezes at the moment Stop was pressed.
            timer1.Enabled = false;

            await StopCapture();
        }

        /// <summary>
        /// Ends the capture in a fixed order. Stream capture stops and the mail log is merged, then
        /// the hash text is closed, digested and written. Media files are moved and hashed, then
        /// the log file is written last so it holds every hash added above. The case record is
        /// saved, and the form returns to its pre-connect state.
        /// </summary>
        public async Task StopCapture()
        {
            btnCaptureStart.Enabled = false;
            btnCaptureStop.Enabled = false;

            // The download panel is hidden until a new Connect succeeds.
            pnlMail.Visible = false;

            FormSplash fs = new FormSplash();
            fs.Show();

            fs.SetMessage(LocRM.GetString("FormBrowserBase.SaveFile"));

            FormStreamCapture fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
            if(fsc != null)
            {
                fsc.StopStreamCapture();
            }            

            GlobalWeb.sStrFileLog += sLogEmail;

            // The split marker goes into the hash text before the stop entries that follow it.
            GlobalWeb.sStrFileHash += GlobalWeb.sSplitStopCapture;

            if (File.Exists(GlobalWeb.sCurrentFileSSLKeys))
            {
                // The SSL key log is copied under a name built from GlobalWeb.sCurrentDateTime and
                // hashed. File.Copy throws if that name already exists.
                File.Copy(GlobalWeb.sCurrentFileSSLKeys, Path.Combine(GlobalWeb.sCurrentFolderSave, "Log_SSLKeys_" + GlobalWeb.sCurrentDateTime + ".txt"));
                GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(GlobalWeb.sCurrentFolderSave, "Log_SSLKeys_" + GlobalWeb.sCurrentDateTime + ".txt"));
            }

            FormPacketSniffer fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
            if (fps != null)
            {
                // The sniffer is stopped only when its stop button is enabled, which shows it is
                // still running.
                if (fps.btnCaptureStop.Enabled)
                {
                    fps.btnCaptureStop_Click(this, new EventArgs());
                }
            }

            FormWatermark ff = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            GlobalWeb.MyCapt.dtCaptureEnd = DateTime.Now;
            if (ff != null)
            {
                GlobalWeb.MyCapt.dtWebCaptureEnd = ff.dtWebDate;
            }

            GlobalWeb.ufsw.Stop();   

            // The stop dates are appended before the MD5 is taken, so the digest covers them.
            GlobalWeb.sStrFileHash += "Stop System Date: " + GlobalWeb.MyCapt.dtCaptureEnd.ToString() + "\r\n";
            if (ff != null)
                GlobalWeb.sStrFileHash += "Stop Web Date: " + ff.dtWebDate.ToString() + "\r\n";

            // The digest is taken over the whole hash text, shown in the splash and stored on the
            // capture as Md5.
            string sFinalMd5 = UtilString.CalculateMD5OnString(GlobalWeb.sStrFileHash);

            File.WriteAllText(GlobalWeb.sCurrentFileHash, GlobalWeb.sStrFileHash);

            // The hashes of the written hash file go into the log text, which is saved at the end
            // of this method.
            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFileHash);

            fs.SetMessage(string.Format(LocRM.GetString("Md5.Splash"), sFinalMd5));
            GlobalWeb.MyCapt.Md5 = sFinalMd5;

            // The MD5 message stays on the splash for two seconds while the UI thread sleeps.
            System.Threading.Thread.Sleep(2000);

            fs.SetMessage(LocRM.GetString("FormBrowserBase.SaveAudioVideo.Splash"));

            // Media handling runs only when the recorder form is open. Desktop and taskbar
            // visibility are restored inside this branch.
            FormRecorder fr = (FormRecorder)UtilForm.IsFormOpen("FormRecorder");
            if (fr != null)
            {
                fr.btnStop_Click(this, new EventArgs());

                bool bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideDesktop)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideDesktop);
                if (bHideIcon)
                {
                    UtilWin.DesktopVisible(true);
                }

                bHideIcon = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_HideTaskbar)) && Convert.ToBoolean(GlobalVar.Prop_Gen_HideTaskbar);
                if (bHideIcon) UtilWin.TaskBarVisibleScreens(true);

                bool bCreateMov = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_AviToMov)) && Convert.ToBoolean(GlobalVar.Prop_Gen_AviToMov);
                bool bDeleteAvi = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_DelAvi)) && Convert.ToBoolean(GlobalVar.Prop_Gen_DelAvi);
                bool bMergeVideoAudio = (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_MergeVideoAudio)) && Convert.ToBoolean(GlobalVar.Prop_Gen_MergeVideoAudio);

                string sFileVideo = String.Empty;
                string sFileAudio = String.Empty;

                await Task.Factory.StartNew(() =>
                {
                    if (File.Exists(GlobalVar.Glb_CaptVideo))
                    {
                        // sFileVideo first names the moved AVI. It is switched to the MOV when
                        // conversion is on and later feeds the audio merge.
                        File.Move(GlobalVar.Glb_CaptVideo, GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                        sFileVideo = GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi";

                        if (bCreateMov)
                        {
                            FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi", GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.mov");
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.mov");
                            sFileVideo = GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.mov";
                        }


                        // The AVI is deleted only when both delete and convert are on. Otherwise
                        // it is kept and hashed, so delete on with convert off keeps the AVI.
                        if (bDeleteAvi & bCreateMov) File.Delete(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                        else
                        {
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                        }
                    }

                    // Extra screen recordings are numbered by list index, so the second one
                    // becomes ForVideo_1.avi. Each is moved without an existence check.
                    for (int i = 0; i < GlobalVar.Glb_CaptVideoExtraScreen.Count; i++)
                    {
                        File.Move(GlobalVar.Glb_CaptVideoExtraScreen[i], GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi");

                        if (bCreateMov)
                        {
                            FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi", GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".mov");
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".mov");
                        }

                        if (bDeleteAvi & bCreateMov) File.Delete(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi");
                        else
                        {
                            GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideo_" + i.ToString() + @".avi");
                        }
                    }

                    if (File.Exists(GlobalVar.Glb_CaptAudio))
                    {
                        // The audio file is moved as ForAudio.wav, hashed, and remembered for the
                        // merge.
                        File.Move(GlobalVar.Glb_CaptAudio, GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav");
                        GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav");
                        sFileAudio = GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav";
                    }
                });

                if(bMergeVideoAudio)
                {
                    bool bRis = false;
                    await Task.Factory.StartNew(() =>
                    {
                        // MergeAudioAndVideo reports success in bRis, and the next task reads that
                        // result before touching the merged file.
                        bRis = fr.MergeAudioAndVideo(sFileVideo, sFileAudio, GlobalVar.Glb_CaptVideoAndAudioAVI);
                    });

                    await Task.Factory.StartNew(() =>
                    {
                        if (bRis)
                        {
                            if (File.Exists(GlobalVar.Glb_CaptVideoAndAudioAVI))
                            {
                                // The merged file follows the same convert and delete rules as the
                                // main video.
                                File.Move(GlobalVar.Glb_CaptVideoAndAudioAVI, GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");

                                if (bCreateMov)
                                {
                                    FormRecorder.FFMPEG_AviToMov(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi", GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.mov");
                                    GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.mov");
                                }

                                if (bDeleteAvi & bCreateMov) File.Delete(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");
                                else
                                {
                                    GlobalWeb.sStrFileLog += UtilString.AddHashes(GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");
                                }
                            }
                        }
                    });

                }
            }

            // The log file is written only after every hash above has been appended to it.
            File.WriteAllText(GlobalWeb.sCurrentFileLog, GlobalWeb.sStrFileLog);

            btnCaptureStart.Enabled = true;
            btnCaptureStop.Enabled = false;

            if (!String.IsNullOrEmpty(GlobalVar.Prop_Gen_AtCaptureEnd))
            {
                // The AtCaptureEnd setting decides what follows: "1" or "-1" opens the save
                // folder, "2" asks first, and any other value does nothing.
                if (GlobalVar.Prop_Gen_AtCaptureEnd.Equals("1") || GlobalVar.Prop_Gen_AtCaptureEnd.Equals("-1")) UtilWin.ShellOpen(GlobalWeb.sCurrentFolderSave);
                if (GlobalVar.Prop_Gen_AtCaptureEnd.Equals("2"))
                {
                    if (MessageBox.Show(LocRM.GetString("OpenCaptureFolderQuestion.Msg"), LocRM.GetString("OpenCaptureFolderQuestion.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) UtilWin.ShellOpen(GlobalWeb.sCurrentFolderSave);
                }
            }

            GlobalWeb.MyCapt.MailHost = txtHost_.Text;
            GlobalWeb.MyCapt.MailPort = txtPort_.Text;
            GlobalWeb.MyCapt.MailSSL = ckSSL_.Checked;
            GlobalWeb.MyCapt.MailUser = txtUser_.Text;
            // The password is stored encrypted with sMailKey. FormMail_Shown decrypts it when the
            // case is opened again.
            GlobalWeb.MyCapt.MailPass = UtilString.Encrypt(txtPassword_.Text, sMailKey);
            GlobalWeb.MyCapt.MailShowPass = ckShowPassword_.Checked;
            GlobalWeb.MyCapt.MailLogPass = ckLogPassword_.Checked;

            // If a case named like MyCase exists, the capture is appended to the case named by
            // sParamCase. Otherwise MyCase gets the capture and is added to the list.
            List<clsCases> CaseExists = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.MyCase.CaseName).ToList();
            if (CaseExists.Count > 0)
            {
                GlobalWeb.lstCases.Single(x => x.CaseName == GlobalWeb.sParamCase).LstCaptures.Add(GlobalWeb.MyCapt);
            }
            else
            {
                GlobalWeb.MyCase.LstCaptures.Add(GlobalWeb.MyCapt);
                GlobalWeb.lstCases.Add(GlobalWeb.MyCase);
            }

            // The cases are saved before the license fields are cleared below.
            clsCases.SaveCases();

            // Where returns the same objects held in GlobalWeb.lstCases, so the nulling below also
            // changes them in memory after SaveCases ran.
            List<clsCases> caseToPrint = GlobalWeb.lstCases.Where(x => x.CaseName == GlobalWeb.MyCase.CaseName).ToList();

            caseToPrint[0].LicenseKey = null;
            caseToPrint[0].IdUsr = null;

            for (int i = 0; i < caseToPrint[0].LstCaptures.Count; i++)
            {
                caseToPrint[0].LstCaptures[i].LicenseKey = null;
                caseToPrint[0].LstCaptures[i].IdUsr = null;
            }

            // WhenWritingNull leaves the nulled LicenseKey and IdUsr out of the JSON.
            JsonSerializerOptions options = new JsonSerializerOptions() { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
            string sJsonCase = System.Text.Json.JsonSerializer.Serialize<List<clsCases>>(caseToPrint, options);

            // The serializer escapes backslashes in paths. Turning "\\" into "/" makes the JSON
            // show plain paths and keeps it valid.
            sJsonCase = sJsonCase.Replace(@"\\", "/");
            // The case JSON is written to sCurrentFolderCase under the case name.
            File.WriteAllText(GlobalWeb.sCurrentFolderCase + @"\" + GlobalWeb.MyCase.CaseName + ".json", sJsonCase);

            // The flag is cleared here, so the form can close from now on.
            bMailCaptureActive = false;

            EnableControls(true);
            btnConnect.Enabled = true;
            dataGridView1.DataSource = null;

            // Both paired lists are emptied together, along with the folder list, so a new Connect
            // starts clean.
            lstMsgMail.Clear();
            lstMsgGrid.Clear();
            lstFolder.Items.Clear();

            progressBar1.Value = progressBar1.Minimum;

            lblCaptureTime.Text = "00:00:00";
            lblNRow.Text = "0";
            lblMsg.Text = "...";

            fs.Close();
        }

        private void FormMail_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The Google token cache is deleted, so the next Gmail connect in a new form asks for
            // browser authorization again.
            RemoveGMailToken();

            // The recorder and sniffer forms close with this form, the watermark is hidden and the
            // main form comes to the front.
            UtilForm.CloseForm(new string[] { "FormRecorder", "FormPacketSniffer" });

            Form fw = UtilForm.IsFormOpen("FormWatermark");
            if (fw != null) fw.Visible = false;

            Form fm = UtilForm.IsFormOpen("FormMain");
            if (fm != null) fm.BringToFront();
        }

        private void FormMail_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused for as long as a capture is active. StopCapture clears the flag.
            e.Cancel = bMailCaptureActive;
        }

        private void RemoveGMailToken()
        {
            // When APPDATA is unset or empty, nothing is removed.
            var appDataFolder = System.Environment.GetEnvironmentVariable("APPDATA");
            if (!string.IsNullOrEmpty(appDataFolder))
            {
                var credentialsFolder = Path.Combine(appDataFolder, "CredentialCacheFolder");
                if (Directory.Exists(credentialsFolder))
                {
                    // The folder is deleted recursively, with every cached token in it.
                    Directory.Delete(credentialsFolder, true);
                }
            }
        }

        private void lblWebGmailTutorial_MouseEnter(object sender, EventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void lblWebGmailTutorial_MouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
        }

        private void lblWebGmailTutorial_Click(object sender, EventArgs e)
        {
            // Opens the tutorial address built from the web site root.
            Process.Start(sGmailTutorial);
        }

        private void txtUser__Leave(object sender, EventArgs e)
        {
            bool bVisible = false;

            if (!String.IsNullOrEmpty(txtUser_.Text))
            {
                if (txtUser_.Text.EndsWith("@gmail.com"))
                {
                    txtHost_.Text = "imap.gmail.com";
                    txtPort_.Text = "993";
                    ckSSL_.Checked = true;

                    bVisible = true;
                }
                else if (txtUser_.Text.Contains("@outlook."))
                {
                    txtHost_.Text = "outlook.office365.com";
                    txtPort_.Text = "993";
                    ckSSL_.Checked = true;
                }
            }

            lblWebGmailTutorial.Visible = bVisible;
        }

        /// <summary>
        /// Holds the image lists and the timer created in InitializeComponent, so Dispose releases
        /// them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the controls and applies their text and layout from the form's resources for the
        /// current UI culture. It also wires every handler of this form, including Shown,
        /// FormClosing and FormClosed.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMail));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblWebGmailTutorial = new System.Windows.Forms.Label();
            this.lblCaptureTime = new System.Windows.Forms.Label();
            this.btnCaptureStop = new System.Windows.Forms.Button();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.btnCaptureStart = new System.Windows.Forms.Button();
            this.pnlMail = new System.Windows.Forms.Panel();
            this.btnSaveSelected = new System.Windows.Forms.Button();
            this.imageListMail = new System.Windows.Forms.ImageList(this.components);
            this.btnSelectNone = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.btnDownloadStop = new System.Windows.Forms.Button();
            this.btnDownloadMail = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.label7 = new System.Windows.Forms.Label();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.lstFolder = new System.Windows.Forms.ListBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.lblNRow = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblMsg = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.ckSSL_ = new System.Windows.Forms.CheckBox();
            this.ckLogPassword_ = new System.Windows.Forms.CheckBox();
            this.ckShowPassword_ = new System.Windows.Forms.CheckBox();
            this.txtPassword_ = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtUser_ = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPort_ = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtHost_ = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDescription_ = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.pnlMail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblWebGmailTutorial);
            this.panel1.Controls.Add(this.lblCaptureTime);
            this.panel1.Controls.Add(this.btnCaptureStop);
            this.panel1.Controls.Add(this.btnCaptureStart);
            this.panel1.Controls.Add(this.pnlMail);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Controls.Add(this.lblNRow);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.lblMsg);
            this.panel1.Controls.Add(this.btnConnect);
            this.panel1.Controls.Add(this.ckSSL_);
            this.panel1.Controls.Add(this.ckLogPassword_);
            this.panel1.Controls.Add(this.ckShowPassword_);
            this.panel1.Controls.Add(this.txtPassword_);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.txtUser_);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.txtPort_);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.txtHost_);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.txtDescription_);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // lblWebGmailTutorial
            // 
            resources.ApplyResources(this.lblWebGmailTutorial, "lblWebGmailTutorial");
            this.lblWebGmailTutorial.ForeColor = System.Drawing.Color.Blue;
            this.lblWebGmailTutorial.Name = "lblWebGmailTutorial";
            this.lblWebGmailTutorial.Click += new System.EventHandler(this.lblWebGmailTutorial_Click);
            this.lblWebGmailTutorial.MouseEnter += new System.EventHandler(this.lblWebGmailTutorial_MouseEnter);
            this.lblWebGmailTutorial.MouseLeave += new System.EventHandler(this.lblWebGmailTutorial_MouseLeave);
            // 
            // lblCaptureTime
            // 
            resources.ApplyResources(this.lblCaptureTime, "lblCaptureTime");
            this.lblCaptureTime.Name = "lblCaptureTime";
            // 
            // btnCaptureStop
            // 
            resources.ApplyResources(this.btnCaptureStop, "btnCaptureStop");
            this.btnCaptureStop.ImageList = this.imageList2;
            this.btnCaptureStop.Name = "btnCaptureStop";
            this.btnCaptureStop.UseVisualStyleBackColor = true;
            this.btnCaptureStop.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "ArrowLeft.png");
            this.imageList2.Images.SetKeyName(1, "ArrowRight.png");
            this.imageList2.Images.SetKeyName(2, "Refresh_B.png");
            this.imageList2.Images.SetKeyName(3, "camera_B.png");
            this.imageList2.Images.SetKeyName(4, "internet_B.png");
            this.imageList2.Images.SetKeyName(5, "plus_B.png");
            this.imageList2.Images.SetKeyName(6, "close_R.png");
            this.imageList2.Images.SetKeyName(7, "Record_512.png");
            this.imageList2.Images.SetKeyName(8, "Stop_512.png");
            this.imageList2.Images.SetKeyName(9, "Tor_icon.png");
            this.imageList2.Images.SetKeyName(10, "new-user_B.png");
            this.imageList2.Images.SetKeyName(11, "script_B.png");
            // 
            // btnCaptureStart
            // 
            resources.ApplyResources(this.btnCaptureStart, "btnCaptureStart");
            this.btnCaptureStart.ImageList = this.imageList2;
            this.btnCaptureStart.Name = "btnCaptureStart";
            this.btnCaptureStart.UseVisualStyleBackColor = true;
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // pnlMail
            // 
            this.pnlMail.Controls.Add(this.btnSaveSelected);
            this.pnlMail.Controls.Add(this.btnSelectNone);
            this.pnlMail.Controls.Add(this.btnSelectAll);
            this.pnlMail.Controls.Add(this.btnDownloadStop);
            this.pnlMail.Controls.Add(this.btnDownloadMail);
            this.pnlMail.Controls.Add(this.label8);
            this.pnlMail.Controls.Add(this.dateTimePicker2);
            this.pnlMail.Controls.Add(this.label7);
            this.pnlMail.Controls.Add(this.dateTimePicker1);
            this.pnlMail.Controls.Add(this.lstFolder);
            this.pnlMail.Controls.Add(this.label6);
            resources.ApplyResources(this.pnlMail, "pnlMail");
            this.pnlMail.Name = "pnlMail";
            // 
            // btnSaveSelected
            // 
            resources.ApplyResources(this.btnSaveSelected, "btnSaveSelected");
            this.btnSaveSelected.ImageList = this.imageListMail;
            this.btnSaveSelected.Name = "btnSaveSelected";
            this.btnSaveSelected.UseVisualStyleBackColor = true;
            this.btnSaveSelected.Click += new System.EventHandler(this.btnSaveSelected_Click);
            // 
            // imageListMail
            // 
            this.imageListMail.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListMail.ImageStream")));
            this.imageListMail.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListMail.Images.SetKeyName(0, "connect.png");
            this.imageListMail.Images.SetKeyName(1, "connected.png");
            this.imageListMail.Images.SetKeyName(2, "download_B.png");
            this.imageListMail.Images.SetKeyName(3, "download_stop.png");
            this.imageListMail.Images.SetKeyName(4, "selectAll_B.png");
            this.imageListMail.Images.SetKeyName(5, "selectNone_B.png");
            this.imageListMail.Images.SetKeyName(6, "save-icon-32x32-27_512_B.png");
            // 
            // btnSelectNone
            // 
            resources.ApplyResources(this.btnSelectNone, "btnSelectNone");
            this.btnSelectNone.ImageList = this.imageListMail;
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.UseVisualStyleBackColor = true;
            this.btnSelectNone.Click += new System.EventHandler(this.btnSelectNone_Click);
            // 
            // btnSelectAll
            // 
            resources.ApplyResources(this.btnSelectAll, "btnSelectAll");
            this.btnSelectAll.ImageList = this.imageListMail;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnDownloadStop
            // 
            resources.ApplyResources(this.btnDownloadStop, "btnDownloadStop");
            this.btnDownloadStop.ImageList = this.imageListMail;
            this.btnDownloadStop.Name = "btnDownloadStop";
            this.btnDownloadStop.UseVisualStyleBackColor = true;
            this.btnDownloadStop.Click += new System.EventHandler(this.btnDownloadStop_Click);
            // 
            // btnDownloadMail
            // 
            resources.ApplyResources(this.btnDownloadMail, "btnDownloadMail");
            this.btnDownloadMail.ImageList = this.imageListMail;
            this.btnDownloadMail.Name = "btnDownloadMail";
            this.btnDownloadMail.UseVisualStyleBackColor = true;
            this.btnDownloadMail.Click += new System.EventHandler(this.btnDownloadMail_Click);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.dateTimePicker2, "dateTimePicker2");
            this.dateTimePicker2.Name = "dateTimePicker2";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.dateTimePicker1, "dateTimePicker1");
            this.dateTimePicker1.Name = "dateTimePicker1";
            // 
            // lstFolder
            // 
            this.lstFolder.FormattingEnabled = true;
            resources.ApplyResources(this.lstFolder, "lstFolder");
            this.lstFolder.Name = "lstFolder";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // lblNRow
            // 
            resources.ApplyResources(this.lblNRow, "lblNRow");
            this.lblNRow.Name = "lblNRow";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // lblMsg
            // 
            resources.ApplyResources(this.lblMsg, "lblMsg");
            this.lblMsg.Name = "lblMsg";
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.ImageList = this.imageListMail;
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // ckSSL_
            // 
            resources.ApplyResources(this.ckSSL_, "ckSSL_");
            this.ckSSL_.Name = "ckSSL_";
            this.ckSSL_.UseVisualStyleBackColor = true;
            // 
            // ckLogPassword_
            // 
            resources.ApplyResources(this.ckLogPassword_, "ckLogPassword_");
            this.ckLogPassword_.Name = "ckLogPassword_";
            this.ckLogPassword_.UseVisualStyleBackColor = true;
            // 
            // ckShowPassword_
            // 
            resources.ApplyResources(this.ckShowPassword_, "ckShowPassword_");
            this.ckShowPassword_.Name = "ckShowPassword_";
            this.ckShowPassword_.UseVisualStyleBackColor = true;
            this.ckShowPassword_.CheckedChanged += new System.EventHandler(this.ckShowPassword__CheckedChanged);
            // 
            // txtPassword_
            // 
            resources.ApplyResources(this.txtPassword_, "txtPassword_");
            this.txtPassword_.Name = "txtPassword_";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // txtUser_
            // 
            resources.ApplyResources(this.txtUser_, "txtUser_");
            this.txtUser_.Name = "txtUser_";
            this.txtUser_.Leave += new System.EventHandler(this.txtUser__Leave);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // txtPort_
            // 
            resources.ApplyResources(this.txtPort_, "txtPort_");
            this.txtPort_.Name = "txtPort_";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtHost_
            // 
            resources.ApplyResources(this.txtHost_, "txtHost_");
            this.txtHost_.Name = "txtHost_";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // txtDescription_
            // 
            resources.ApplyResources(this.txtDescription_, "txtDescription_");
            this.txtDescription_.Name = "txtDescription_";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormMail
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.panel1);
            this.Name = "FormMail";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMail_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMail_FormClosed);
            this.Shown += new System.EventHandler(this.FormMail_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pnlMail.ResumeLayout(false);
            this.pnlMail.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblCaptureTime;
        /// <summary>
        /// The two capture buttons are public, unlike the other controls on this form.
        /// </summary>
        public System.Windows.Forms.Button btnCaptureStop;
        public System.Windows.Forms.Button btnCaptureStart;
        private System.Windows.Forms.Panel pnlMail;
        private System.Windows.Forms.Button btnSaveSelected;
        private System.Windows.Forms.Button btnSelectNone;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.Button btnDownloadStop;
        private System.Windows.Forms.Button btnDownloadMail;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.ListBox lstFolder;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblNRow;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblMsg;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.CheckBox ckSSL_;
        private System.Windows.Forms.CheckBox ckLogPassword_;
        private System.Windows.Forms.CheckBox ckShowPassword_;
        private System.Windows.Forms.TextBox txtPassword_;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtUser_;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtPort_;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtHost_;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDescription_;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ImageList imageListMail;
        private System.Windows.Forms.Label lblWebGmailTutorial;
    }
}
