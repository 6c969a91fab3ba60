/*
 * Runs a local Tor and Privoxy HTTP proxy for the program in two ways. The TorSharp path
 * (StartWithPrivoxyTaskNew_FromWeb or _Local) builds settings and lets TorSharpProxy configure and
 * start both tools. It then asks for a new identity, fills the public proxy fields and sets
 * bTorIsActive. The Cmd path unzips bundled archives into ToolsExtracted, rewrites Privoxy's
 * config, writes a torrc and starts both executables itself, recording them in lstProc. It sets
 * bTorIsActive only when tor's output reports full bootstrap. Stop, new identity and Dispose work
 * on lstProc, so they act only after a Cmd start.
 */
using Knapcode.TorSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ForBrowser
{
    /// <summary>
    /// The public fields hold the result of whichever start ran last.
    /// </summary>
    public class FormTor : FormBase
    {
        /// <summary>
        /// Resolved once, from the working directory at construction. ExtractToolsZipped deletes
        /// and recreates this folder, so anything else placed inside is lost.
        /// </summary>
        private string _DirectoryExtracted = Path.Combine(Directory.GetCurrentDirectory(), "ToolsExtracted");
        #region [ Properties ]
        /// <summary>
        /// Set only by the TorSharp path; the Cmd path neither reads nor sets it.
        /// </summary>
        public TorSharpProxy proxy;
        /// <summary>
        /// Processes started by the Cmd path, privoxy first and then tor. It is null until a Cmd
        /// start and replaced by a new list on each start. New identity removes tor and appends the
        /// new one, so privoxy stays first.
        /// </summary>
        List<Process> lstProc;
        private string _PrivoxyZipped = "Tools\\privoxy-win32-4.1.0.zip";
        /// <summary>
        /// _TorName is static, so it is already set when this instance field is initialized.
        /// StartTor expects a folder of that same name inside the archive.
        /// </summary>
        private string _TorZipped = "Tools\\" + _TorName + ".zip";
        private static string _TorName =  "tor-win32-15.0.4";
        private Button btnStartFromWeb;
        private TextBox txtStartFromWeb;
        private TextBox txtStartLocal;
        private Button btnStartLocal;
        private Button btnRestart;
        private Button btnStartCmd;
        private Button btnStopCmd;
        private Button btnNewIdentity;
        private TextBox textBox1;
        private TextBox txtStartCmdAsync;
        private Button btnStopCmdAsync;
        private Button btnStartCmdAsync;
        private Button btnNewIdentityAsync;
        /// <summary>
        /// When true, both Cmd-path processes start with hidden windows and no console.
        /// </summary>
        private bool _bHideRunningTools = true;
        /// <summary>
        /// The Cmd path fills these in StartPrivoxy, before tor has bootstrapped, so they alone
        /// don't mean the proxy works.
        /// </summary>
        public string sProxyUrl = String.Empty;
        public string sProxyAddress = String.Empty;
        public int iProxyPort = 0;
        /// <summary>
        /// Cleared at the start of every start method. The TorSharp path sets it after start; the
        /// Cmd path sets it from tor's output handler on a background thread.
        /// </summary>
        public bool bTorIsActive = false;
        private System.ComponentModel.IContainer components = null;
        #endregion
        public FormTor()
        {
            InitializeComponent();
        }

        #region [ btn event ]
        /// <summary>
        /// The start method catches its own exceptions, so the box shows False rather than an error
        /// when starting fails.
        /// </summary>
        private async void btnStartFromWeb_Click(object sender, EventArgs e)
        {
            await this.StartWithPrivoxyTaskNew_FromWeb();
            txtStartFromWeb.Text = this.bTorIsActive.ToString();
        }

        private async void btnStartLocal_Click(object sender, EventArgs e)
        {
            await StartWithPrivoxyTaskNew_Local();
            txtStartLocal.Text = this.bTorIsActive.ToString();
        }

        /// <summary>
        /// Downloads the tool archives into a temp folder with TorSharpToolFetcher, then starts
        /// them. Any exception is logged to a file and swallowed, so bTorIsActive stays false and
        /// the proxy fields keep their earlier values.
        /// </summary>
        public async Task StartWithPrivoxyTaskNew_FromWeb()
        {
            this.bTorIsActive = false;

            try
            {
                // Privoxy on 1337, tor SOCKS on 1338 and control on 1339 are the same ports the
                // Cmd path writes, so both paths compete for the same ports.
                TorSharpSettings settings = new TorSharpSettings
                {
                    ZippedToolsDirectory = Path.Combine(Path.GetTempPath(), "TorZipped"),
                    ExtractedToolsDirectory = Path.Combine(Path.GetTempPath(), "TorExtracted"),
                    PrivoxySettings = { Port = 1337 },
                    TorSettings = { SocksPort = 1338, ControlPort = 1339, ControlPassword = "TOR_CONTROL_PASSWORD" }
                };

                var fetcher = new TorSharpToolFetcher(settings, new HttpClient());
                // 사용하지 않을 경우 주석 - 웹에서 Tools 모음 다운로드
                await fetcher.FetchAsync();

                proxy = new TorSharpProxy(settings);

                var handler = new HttpClientHandler
                {
                    Proxy = new WebProxy(new Uri("http://localhost:" + settings.PrivoxySettings.Port))
                };
                var httpClient = new HttpClient(handler);

                // GetNewIdentityAsync talks to the running tor, so it must follow the start.
                await proxy.ConfigureAndStartAsync();
                await proxy.GetNewIdentityAsync();

                sProxyAddress = "http://localhost";
                iProxyPort = settings.PrivoxySettings.Port;
                sProxyUrl = "http://localhost:" + settings.PrivoxySettings.Port;
                bTorIsActive = true;
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Same steps as the FromWeb path, but nothing is fetched. The archives TorSharp expects
        /// must already be in the Tools folder under the working directory.
        /// </summary>
        public async Task StartWithPrivoxyTaskNew_Local()
        {
            this.bTorIsActive = false;

            try
            {
                TorSharpSettings settings = new TorSharpSettings
                {
                    ZippedToolsDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Tools"),
                    ExtractedToolsDirectory = Path.Combine(Path.GetTempPath(), "TorExtracted"),
                    PrivoxySettings = { Port = 1337 },
                    TorSettings = { SocksPort = 1338, ControlPort = 1339, ControlPassword = "TOR_CONTROL_PASSWORD" }
                };

                proxy = new TorSharpProxy(settings);

                var handler = new HttpClientHandler
                {
                    Proxy = new WebProxy(new Uri("http://localhost:" + settings.PrivoxySettings.Port))
                };
                var httpClient = new HttpClient(handler);

                await proxy.ConfigureAndStartAsync();
                await proxy.GetNewIdentityAsync();

                sProxyAddress = "http://localhost";
                iProxyPort = settings.PrivoxySettings.Port;
                sProxyUrl = "http://localhost:" + settings.PrivoxySettings.Port;
                bTorIsActive = true;
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
            }
        }
        #endregion

        private void btnRestart_Click(object sender, EventArgs e)
        {
            Application.Restart();
        }

        #region [ Cmd Start ]

        /// <summary>
        /// Runs on the UI thread. Extraction kills earlier processes before the list is replaced,
        /// and privoxy starts before tor, so StartPrivoxy and StartTor need the new list in place
        /// first.
        /// </summary>
        private void btnStartCmd_Click(object sender, EventArgs e)
        {
            ExtractToolsZipped();
            lstProc = new List<Process>();
            StartPrivoxy(this._DirectoryExtracted);
            StartTor(this._DirectoryExtracted);
        }

        /// <summary>
        /// Also called from Dispose with null arguments; neither argument is used.
        /// </summary>
        public void btnStopCmd_Click(object sender, EventArgs e)
        {
            if (lstProc != null)
            {
                for (int i = 0; i < lstProc.Count; i++)
                {
                    // Only processes started by this form are stopped. lstProc stays filled, so a
                    // later stop skips those that have already exited; each stop waits for the end.
                    if (!lstProc[i].HasExited)
                    {
                        lstProc[i].Kill();
                        lstProc[i].WaitForExit();
                    }
                }
            }
        }

        /// <summary>
        /// Also called directly by btnNewIdentityAsync_Click. It blocks the caller until the old
        /// tor has exited.
        /// </summary>
        public void btnNewIdentity_Click(object sender, EventArgs e)
        {
            if (lstProc != null)
            {
                for (int i = 0; i < lstProc.Count; i++)
                {
                    // Only the first process started from tor.exe is stopped (by file, since a
                    // managed tor.exe runs under the name of mono). The loop breaks right after
                    // RemoveAt, so the shifted indexes are never visited.
                    if (lstProc[i].StartInfo.FileName.EndsWith("tor.exe"))
                    {
                        lstProc[i].Kill();
                        // The new tor uses the same ports and data directory.
                        lstProc[i].WaitForExit();
                        lstProc.RemoveAt(i);
                        break;
                    }
                }
                // Starting a new tor makes it build fresh circuits, which is how a new identity is
                // obtained here. The torrc file is rewritten with a new salt each time. Before
                // any Cmd start there is no tor to renew.
                StartTor(this._DirectoryExtracted);
            }
        }

        /// <summary>
        /// StartCmdAsync returns once the processes are launched, and bTorIsActive is set later by
        /// the output handler. So the box is refreshed once a second for at most 30 checks.
        /// Example: bootstrap at about 12 s shows True on the 12th or 13th check; otherwise it ends
        /// showing False after 30.
        /// </summary>
        private async void btnStartCmdAsync_Click(object sender, EventArgs e)
        {
            await this.StartCmdAsync();
            int iCntMaxWait = 30; int iCnt = 0;
            while (iCnt < iCntMaxWait)
            {
                await Task.Delay(1000);
                this.txtStartCmdAsync.Text = this.bTorIsActive.ToString();
                iCnt++;
                if (this.bTorIsActive)
                    break;
            }
        }

        private async void btnNewIdentityAsync_Click(object sender, EventArgs e)
        {
            // Cleared first, so the poll waits for the new tor's bootstrap instead of seeing the
            // old True.
            this.bTorIsActive = false;
            this.txtStartCmdAsync.Text = this.bTorIsActive.ToString();
            this.btnNewIdentity_Click(sender, e);

            int iCntMaxWait = 30; int iCnt = 0;
            while (iCnt < iCntMaxWait)
            {
                await Task.Delay(1000);
                this.txtStartCmdAsync.Text = this.bTorIsActive.ToString();
                iCnt++;
                if (this.bTorIsActive)
                    break;
            }
        }
        #endregion

        /// <summary>
        /// ZipFile.ExtractToDirectory throws when a target file already exists, so the folder is
        /// emptied first. This also recreates config.txt.bak and torrc on every Cmd start. Both
        /// archives go into the same folder; StartPrivoxy and StartTor expect privoxy_4.1.0 and
        /// _TorName folders inside it.
        /// </summary>
        private void ExtractToolsZipped()
        {
            // 실행된 tor.exe 와 privoxy.exe 가 있다면 종료시키고, 압축풀기후 dll 사용에 문제가 없도록 함
            // Only the ones this form started: other programs' tor and privoxy are left alone.
            if (lstProc != null)
                foreach (Process p in lstProc)
                    if (!p.HasExited)
                        p.Kill();

            if (Directory.Exists(_DirectoryExtracted))
                Directory.Delete(_DirectoryExtracted, true);
            Directory.CreateDirectory(_DirectoryExtracted);

            // Tools 폴더에 압축파일 사용하는 방법
            ZipFile.ExtractToDirectory(_PrivoxyZipped, _DirectoryExtracted);
            ZipFile.ExtractToDirectory(_TorZipped, _DirectoryExtracted);
        }

        #region [ Cmd Start Tor ]
        private void StartPrivoxy(string sDirExtracted)
        {
            // The separators are the system's: a trailing backslash is no folder off Windows.
            string DirectoryTools = Path.Combine(sDirExtracted, "privoxy_4.1.0") + Path.DirectorySeparatorChar;
            String TOOLPATH = DirectoryTools + "privoxy.exe";
            String CONFIGPATH = Path.Combine(DirectoryTools, "config.txt");
            String CONFIGPATHBAK = Path.Combine(DirectoryTools, "config.txt.bak");
            // The first run in a fresh extraction copies the shipped config; later runs reuse the
            // copy.
            if (!File.Exists(CONFIGPATHBAK))
                File.Copy(CONFIGPATH, CONFIGPATHBAK);

            var rows = File.ReadAllLines(CONFIGPATHBAK);
            String newLines = string.Empty;
            foreach (var item in rows)
            {
                //  http://localhost cannot be used as listen-address; ip 설정을 사용할 수 없다.
                if (item.StartsWith("listen-address"))
                    newLines = newLines + "listen-address 127.0.0.1:1337" + "\r\n";
                else
                    newLines = newLines + item + "\r\n";
            }
            // forward-socks5t with the pattern / sends every request to tor's SOCKS port, and the
            // trailing dot means no parent HTTP proxy.
            newLines = newLines + "activity-animation 0" + "\r\nclose-button-minimizes 1"
                + "\r\nforward-socks5t / 127.0.0.1:1338 ." + "\r\nshow-on-task-bar 0" + "\r\n";
            File.WriteAllText(CONFIGPATH, newLines);

            Process p = new Process();
            p.StartInfo.WorkingDirectory = DirectoryTools;
            p.StartInfo.FileName = TOOLPATH;
            if (this._bHideRunningTools)
            {
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
            }
            p.Start();

            // Readiness is signalled separately by bTorIsActive once tor bootstraps.
            lstProc.Add(p);
            sProxyAddress = "http://localhost";
            iProxyPort = 1337;
            sProxyUrl = "http://localhost:" + iProxyPort;
        }

        /// <summary>
        /// Writes a fresh torrc on each call and starts tor.exe with -f pointing at it. The path is
        /// quoted so spaces in the working directory survive. Output is redirected so
        /// PTor_OutputDataReceived can detect bootstrap.
        /// </summary>
        private void StartTor(string sDirExtracted)
        {
            var torConfigTemplate =
            "# Full sample at https://github.com/torproject/tor/blob/master/src/config/torrc.sample.in\r\n" +
            "ControlPort {0}\r\n" +
            "DataDirectory {1}\r\n" +
            "GeoIPFile {2}\r\n" +
            "GeoIPv6File {3}\r\n" +
            "HashedControlPassword {4}\r\n" +
            "SocksPort {5}";
            string DirectoryTools = Path.Combine(sDirExtracted, _TorName) + Path.DirectorySeparatorChar;
            string cmdPath = DirectoryTools + "tor\\tor.exe";
            var torDataDirectoryPath = DirectoryTools + "data" + "\\tor";
            var geoIPFilePath = DirectoryTools + "data" + "\\geoip";
            var geoIPv6FilePath = DirectoryTools + "data" + "\\geoip6";
            // A new random salt is drawn on every call, so the hash differs each time even for the
            // same password.
            string torHashedControlPassword = HashPassword("TOR_CONTROL_PASSWORD");

            var torConfig = string.Format(torConfigTemplate, "1339", torDataDirectoryPath, geoIPFilePath, geoIPv6FilePath, torHashedControlPassword, "1338");
            var torrcPath = DirectoryTools + "torrc";
            File.WriteAllText(torrcPath, torConfig);

            Process tPC = new Process();
            tPC.StartInfo.WorkingDirectory = DirectoryTools;
            tPC.StartInfo.FileName = cmdPath;
            tPC.StartInfo.Arguments = "-f \"" + torrcPath + "\"";   //tor.exe에 torrc 파일 경로를 입력해 주어야 함.
            // Redirecting standard output and error requires UseShellExecute to be false.
            tPC.StartInfo.UseShellExecute = false;
            tPC.StartInfo.RedirectStandardOutput = true;
            tPC.StartInfo.RedirectStandardError = true;
            if (this._bHideRunningTools)
            {
                tPC.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                tPC.StartInfo.CreateNoWindow = true;
            }
            tPC.OutputDataReceived += new DataReceivedEventHandler(PTor_OutputDataReceived);
            tPC.ErrorDataReceived += new DataReceivedEventHandler(PTor_ErrorDataReceived);
            tPC.Start();

            lstProc.Add(tPC);
            // Asynchronous reads can begin only after Start; until then no output event fires.
            tPC.BeginErrorReadLine();
            tPC.BeginOutputReadLine();
        }

        // 기존 tor 버전.
        private void StartTor_v0(string sDirExtracted)
        {
            var torConfigTemplate =
            "# Full sample at https://github.com/torproject/tor/blob/master/src/config/torrc.sample.in\r\n" +
            "ControlPort {0}\r\n" +
            "DataDirectory {1}\r\n" +
            "GeoIPFile {2}\r\n" +
            "GeoIPv6File {3}\r\n" +
            "HashedControlPassword {4}\r\n" +
            "SocksPort {5}";
            string DirectoryTools = sDirExtracted + "\\tor-win32-12.5.6\\";
            string cmdPath = DirectoryTools + "tor\\tor.exe";
            var torDataDirectoryPath = DirectoryTools + "data" + "\\tor";
            var geoIPFilePath = DirectoryTools + "data" + "\\geoip";
            var geoIPv6FilePath = DirectoryTools + "data" + "\\geoip6";
            string torHashedControlPassword = HashPassword("TOR_CONTROL_PASSWORD");

            var torConfig = string.Format(torConfigTemplate, "1339", torDataDirectoryPath, geoIPFilePath, geoIPv6FilePath, torHashedControlPassword, "1338");
            var torrcPath = DirectoryTools + "torrc";
            File.WriteAllText(torrcPath, torConfig);

            Process tPC = new Process();
            tPC.StartInfo.WorkingDirectory = DirectoryTools;
            tPC.StartInfo.FileName = cmdPath;
            tPC.StartInfo.Arguments = "-f " + torrcPath;
            tPC.StartInfo.UseShellExecute = false;
            tPC.StartInfo.RedirectStandardOutput = true;
            tPC.StartInfo.RedirectStandardError = true;
            if (this._bHideRunningTools)
            {
                tPC.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                tPC.StartInfo.CreateNoWindow = true;
            }
            tPC.OutputDataReceived += new DataReceivedEventHandler(PTor_OutputDataReceived);
            tPC.ErrorDataReceived += new DataReceivedEventHandler(PTor_ErrorDataReceived);
            tPC.Start();
            MessageBox.Show("tor started");

            lstProc.Add(tPC);
            tPC.BeginErrorReadLine();
            tPC.BeginOutputReadLine();
        }

        /// <summary>
        /// Does the same steps as btnStartCmd_Click on a thread-pool task, so the UI stays
        /// responsive. The task completes once both processes are launched, not when tor is ready.
        /// </summary>
        public async Task StartCmdAsync()
        {
            this.bTorIsActive = false;

            await Task.Factory.StartNew(new Action(() =>
            {
                ExtractToolsZipped();
                lstProc = new List<Process>();
                StartPrivoxy(this._DirectoryExtracted);
                StartTor(this._DirectoryExtracted);
            }));
        }
        #endregion

        #region [ Tor 콘솔창 Print 출력 Event ]
        /// <summary>
        /// Each non-empty line tor writes to standard error is echoed to the console and shown in a
        /// message box.
        /// </summary>
        private void PTor_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                Console.WriteLine(e.Data);
                MessageBox.Show(e.Data);
            }
        }

        /// <summary>
        /// The only place the Cmd path sets bTorIsActive, when tor's stdout reports Bootstrapped
        /// 100%. Process output events run on a background thread, not the UI thread.
        /// </summary>
        private void PTor_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                Console.WriteLine(e.Data);
                if (e.Data.IndexOf("Bootstrapped 100%") >= 0)
                {
                    this.bTorIsActive = true;
                }
            }
        }

        /// <summary>
        /// Produces tor's HashedControlPassword text: "16:" then the 8 salt bytes and the count
        /// byte 96 in hex, then the 20-byte SHA-1 digest. Nine bytes give 18 hex characters and
        /// twenty give 40, so the result is always 61 characters.
        /// </summary>
        private string HashPassword(string password)
        {
            //https://github.com/torproject/stem/blob/e9f70b3fa84ea1ca13a8a15f87705c259da7606c/stem/connection.py#L606
            // generates a random password and hash using the following:
            //
            //  * 64 bit salt (hex encoded)
            //  * 96 for C (hashing iterations, hex encoded)
            byte[] salt = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            var c = 96;
            var saltedConstByte = salt.Concat(new byte[] { (byte)c }).ToArray();
            var EXPBIAS = 6;
            // With c = 96: 96 & 15 = 0 and (96 >> 4) + 6 = 12, so (16 + 0) << 12 gives 65536.
            var count = (16 + (c & 15)) << ((c >> 4) + EXPBIAS);
            byte[] hashedKey;
            using (var sha1 = SHA1.Create())
            {
                /// Runs an RFC 2440 salted S2K hash against the given password, returning its
                /// hash in hex.
                var enteredKey = salt.Take(8).Concat(Encoding.ASCII.GetBytes(password)).ToArray();
                // Example: a 10-character password makes size 18. 3640 whole copies feed 65520
                // bytes, leaving count at 16, so 16 bytes of the last copy finish the 65536.
                var size = enteredKey.Length;
                // Whole copies of salt plus password are hashed until fewer than one copy's bytes
                // remain, then only the first count bytes of the last copy are hashed, so exactly
                // 65536 bytes go in.
                while (count != 0)
                {
                    if (count > size)
                    {
                        sha1.TransformBlock(enteredKey, 0, enteredKey.Length, null, -1);
                        count -= size;
                    }
                    else
                    {
                        sha1.TransformBlock(enteredKey, 0, count, null, -1);
                        count = 0;
                    }
                }
                // Finishing with an empty block completes the digest so sha1.Hash can be read.
                sha1.TransformFinalBlock(new byte[0], 0, 0);
                hashedKey = sha1.Hash;
            }
            var saltHex = BytesToHex(saltedConstByte);
            var hashHex = BytesToHex(hashedKey);
            return $"16:{saltHex}{hashHex}";
        }

        /// <summary>
        /// BitConverter yields pairs joined by dashes, such as "AB-01"; removing the dashes gives
        /// "AB01".
        /// </summary>
        private string BytesToHex(byte[] bytes)
        {
            //https://github.com/torproject/stem/blob/e9f70b3fa84ea1ca13a8a15f87705c259da7606c/stem/util/str_tools.py#L135
            return BitConverter.ToString(bytes, 0, bytes.Length).Replace("-", string.Empty).ToUpper();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Tor and privoxy started through the Cmd path end with the form.
            if (disposing)
                btnStopCmd_Click(null, null);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires each button's Click to its handler above. Buttons sit in the left column and the
        /// boxes showing True or False in the right.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnStartFromWeb = new System.Windows.Forms.Button();
            this.txtStartFromWeb = new System.Windows.Forms.TextBox();
            this.txtStartLocal = new System.Windows.Forms.TextBox();
            this.btnStartLocal = new System.Windows.Forms.Button();
            this.btnRestart = new System.Windows.Forms.Button();
            this.btnStartCmd = new System.Windows.Forms.Button();
            this.btnStopCmd = new System.Windows.Forms.Button();
            this.btnNewIdentity = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.txtStartCmdAsync = new System.Windows.Forms.TextBox();
            this.btnStopCmdAsync = new System.Windows.Forms.Button();
            this.btnStartCmdAsync = new System.Windows.Forms.Button();
            this.btnNewIdentityAsync = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnStartFromWeb
            // 
            this.btnStartFromWeb.Location = new System.Drawing.Point(12, 12);
            this.btnStartFromWeb.Name = "btnStartFromWeb";
            this.btnStartFromWeb.Size = new System.Drawing.Size(130, 23);
            this.btnStartFromWeb.TabIndex = 0;
            this.btnStartFromWeb.Text = "Start from Web";
            this.btnStartFromWeb.UseVisualStyleBackColor = true;
            this.btnStartFromWeb.Click += new System.EventHandler(this.btnStartFromWeb_Click);
            // 
            // txtStartFromWeb
            // 
            this.txtStartFromWeb.Location = new System.Drawing.Point(183, 14);
            this.txtStartFromWeb.Name = "txtStartFromWeb";
            this.txtStartFromWeb.Size = new System.Drawing.Size(100, 20);
            this.txtStartFromWeb.TabIndex = 1;
            // 
            // txtStartLocal
            // 
            this.txtStartLocal.Location = new System.Drawing.Point(183, 40);
            this.txtStartLocal.Name = "txtStartLocal";
            this.txtStartLocal.Size = new System.Drawing.Size(100, 20);
            this.txtStartLocal.TabIndex = 3;
            // 
            // btnStartLocal
            // 
            this.btnStartLocal.Location = new System.Drawing.Point(12, 38);
            this.btnStartLocal.Name = "btnStartLocal";
            this.btnStartLocal.Size = new System.Drawing.Size(130, 23);
            this.btnStartLocal.TabIndex = 2;
            this.btnStartLocal.Text = "Start local";
            this.btnStartLocal.UseVisualStyleBackColor = true;
            this.btnStartLocal.Click += new System.EventHandler(this.btnStartLocal_Click);
            // 
            // btnRestart
            // 
            this.btnRestart.Location = new System.Drawing.Point(12, 67);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(301, 23);
            this.btnRestart.TabIndex = 4;
            this.btnRestart.Text = "Restart";
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Click += new System.EventHandler(this.btnRestart_Click);
            // 
            // btnStartCmd
            // 
            this.btnStartCmd.Location = new System.Drawing.Point(12, 96);
            this.btnStartCmd.Name = "btnStartCmd";
            this.btnStartCmd.Size = new System.Drawing.Size(130, 23);
            this.btnStartCmd.TabIndex = 5;
            this.btnStartCmd.Text = "Start from Cmd";
            this.btnStartCmd.UseVisualStyleBackColor = true;
            this.btnStartCmd.Click += new System.EventHandler(this.btnStartCmd_Click);
            // 
            // btnStopCmd
            // 
            this.btnStopCmd.Location = new System.Drawing.Point(12, 125);
            this.btnStopCmd.Name = "btnStopCmd";
            this.btnStopCmd.Size = new System.Drawing.Size(130, 23);
            this.btnStopCmd.TabIndex = 6;
            this.btnStopCmd.Text = "Stop Cmd";
            this.btnStopCmd.UseVisualStyleBackColor = true;
            this.btnStopCmd.Click += new System.EventHandler(this.btnStopCmd_Click);
            // 
            // btnNewIdentity
            // 
            this.btnNewIdentity.Location = new System.Drawing.Point(183, 126);
            this.btnNewIdentity.Name = "btnNewIdentity";
            this.btnNewIdentity.Size = new System.Drawing.Size(130, 23);
            this.btnNewIdentity.TabIndex = 7;
            this.btnNewIdentity.Text = "New identity";
            this.btnNewIdentity.UseVisualStyleBackColor = true;
            this.btnNewIdentity.Click += new System.EventHandler(this.btnNewIdentity_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(183, 96);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 8;
            // 
            // txtStartCmdAsync
            // 
            this.txtStartCmdAsync.Location = new System.Drawing.Point(183, 156);
            this.txtStartCmdAsync.Name = "txtStartCmdAsync";
            this.txtStartCmdAsync.Size = new System.Drawing.Size(100, 20);
            this.txtStartCmdAsync.TabIndex = 12;
            // 
            // btnStopCmdAsync
            // 
            this.btnStopCmdAsync.Location = new System.Drawing.Point(12, 181);
            this.btnStopCmdAsync.Name = "btnStopCmdAsync";
            this.btnStopCmdAsync.Size = new System.Drawing.Size(130, 23);
            this.btnStopCmdAsync.TabIndex = 10;
            this.btnStopCmdAsync.Text = "Stop Cmd Async";
            this.btnStopCmdAsync.UseVisualStyleBackColor = true;
            // 
            // btnStartCmdAsync
            // 
            this.btnStartCmdAsync.Location = new System.Drawing.Point(12, 152);
            this.btnStartCmdAsync.Name = "btnStartCmdAsync";
            this.btnStartCmdAsync.Size = new System.Drawing.Size(130, 23);
            this.btnStartCmdAsync.TabIndex = 9;
            this.btnStartCmdAsync.Text = "Start from Cmd Async";
            this.btnStartCmdAsync.UseVisualStyleBackColor = true;
            this.btnStartCmdAsync.Click += new System.EventHandler(this.btnStartCmdAsync_Click);
            // 
            // btnNewIdentityAsync
            // 
            this.btnNewIdentityAsync.Location = new System.Drawing.Point(183, 182);
            this.btnNewIdentityAsync.Name = "btnNewIdentityAsync";
            this.btnNewIdentityAsync.Size = new System.Drawing.Size(130, 23);
            this.btnNewIdentityAsync.TabIndex = 13;
            this.btnNewIdentityAsync.Text = "New identity Async";
            this.btnNewIdentityAsync.UseVisualStyleBackColor = true;
            this.btnNewIdentityAsync.Click += new System.EventHandler(this.btnNewIdentityAsync_Click);
            // 
            // FormTor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(319, 212);
            this.Controls.Add(this.btnNewIdentityAsync);
            this.Controls.Add(this.txtStartCmdAsync);
            this.Controls.Add(this.btnStopCmdAsync);
            this.Controls.Add(this.btnStartCmdAsync);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btnNewIdentity);
            this.Controls.Add(this.btnStopCmd);
            this.Controls.Add(this.btnStartCmd);
            this.Controls.Add(this.btnRestart);
            this.Controls.Add(this.txtStartLocal);
            this.Controls.Add(this.btnStartLocal);
            this.Controls.Add(this.txtStartFromWeb);
            this.Controls.Add(this.btnStartFromWeb);
            this.Name = "FormTor";
            this.Text = "Tor Tester";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
