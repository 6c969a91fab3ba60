// A small Chrome DevTools protocol client, shared by the CefSharp and WebView2 stand-ins: it starts
// Debian's chromium headless with a remote debugging port and talks to it over one browser-level
// WebSocket, with flat sessions for the page targets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Cdp
{
    /// <summary>
    /// One headless chromium process and its DevTools connection.
    /// </summary>
    public sealed class CdpBrowser : IDisposable
    {
        private Process procChromium;
        private Process procWatch;

        public CdpConnection Connection { get; private set; }

        /// <summary>The remote debugging port (the DevTools front end is served there).</summary>
        public int Port { get; private set; }

        public static string sChromiumPath = "/usr/bin/chromium";

        /// <summary>
        /// Starts chromium with the given profile folder and extra switches ("--name=value") and
        /// connects to it. Throws when chromium does not come up within the timeout.
        /// </summary>
        public static CdpBrowser Launch(string sUserDataDir, IEnumerable<string> lstExtraArgs, int iTimeoutMs = 30000)
        {
            CdpBrowser b = new CdpBrowser();
            if (string.IsNullOrEmpty(sUserDataDir))
                sUserDataDir = Path.Combine(Path.GetTempPath(), "cdp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sUserDataDir);

            int iPort = FreePort();
            b.Port = iPort;
            StringBuilder sbArgs = new StringBuilder();
            sbArgs.Append("--headless=new --remote-debugging-port=" + iPort);
            sbArgs.Append(" --remote-debugging-address=127.0.0.1");
            sbArgs.Append(" " + Quote("--user-data-dir=" + sUserDataDir));
            sbArgs.Append(" --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update --disable-sync");
            sbArgs.Append(" --disable-back-forward-cache --disable-popup-blocking --hide-scrollbars --mute-audio --window-size=1280,1024");
            if (lstExtraArgs != null)
            {
                foreach (string sArg in lstExtraArgs)
                    sbArgs.Append(" " + Quote(sArg));
            }
            sbArgs.Append(" about:blank");

            ProcessStartInfo psi = new ProcessStartInfo(sChromiumPath, sbArgs.ToString())
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            TaskCompletionSource<string> tcsWs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            b.procChromium = new Process { StartInfo = psi, EnableRaisingEvents = true };
            b.procChromium.ErrorDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                int iPos = e.Data.IndexOf("ws://", StringComparison.Ordinal);
                if (e.Data.StartsWith("DevTools listening on", StringComparison.Ordinal) && iPos >= 0)
                    tcsWs.TrySetResult(e.Data.Substring(iPos).Trim());
            };
            b.procChromium.OutputDataReceived += (s, e) => { };
            b.procChromium.Exited += (s, e) => tcsWs.TrySetException(new IOException("chromium ended before DevTools was ready"));
            b.procChromium.Start();
            b.procChromium.BeginErrorReadLine();
            b.procChromium.BeginOutputReadLine();
            b.StartWatch();

            if (!tcsWs.Task.Wait(iTimeoutMs))
            {
                b.Dispose();
                throw new TimeoutException("chromium DevTools did not start");
            }
            b.Connection = new CdpConnection();
            b.Connection.Connect(tcsWs.Task.Result);
            return b;
        }

        /// <summary>
        /// A detached watcher ends chromium when this process dies without Dispose (the program
        /// restarts itself with Process.Kill).
        /// </summary>
        private void StartWatch()
        {
            try
            {
                int iOwn = Process.GetCurrentProcess().Id;
                string sCmd = "while kill -0 " + iOwn + " 2>/dev/null && kill -0 " + procChromium.Id + " 2>/dev/null; do sleep 1; done; kill " + procChromium.Id + " 2>/dev/null";
                procWatch = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + sCmd + "\"") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception)
            {
                procWatch = null;
            }
        }

        private static string Quote(string s)
        {
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return iPort;
        }

        public void Dispose()
        {
            try
            {
                if (Connection != null && Connection.IsOpen)
                    Connection.SendAsync("Browser.close").Wait(3000);
            }
            catch (Exception)
            {
            }
            Connection?.Dispose();
            try
            {
                if (procChromium != null && !procChromium.HasExited && !procChromium.WaitForExit(3000))
                    procChromium.Kill();
            }
            catch (Exception)
            {
            }
            try
            {
                if (procWatch != null && !procWatch.HasExited) procWatch.Kill();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The DevTools input values of WinForms mouse buttons, keys and modifier keys, for the
    /// controls that pass input on to a page.
    /// </summary>
    public static class CdpInput
    {
        public static int Modifiers()
        {
            System.Windows.Forms.Keys k = System.Windows.Forms.Control.ModifierKeys;
            return ((k & System.Windows.Forms.Keys.Alt) != 0 ? 1 : 0) | ((k & System.Windows.Forms.Keys.Control) != 0 ? 2 : 0) | ((k & System.Windows.Forms.Keys.Shift) != 0 ? 8 : 0);
        }

        public static string ButtonName(System.Windows.Forms.MouseButtons b)
        {
            switch (b)
            {
                case System.Windows.Forms.MouseButtons.Left: return "left";
                case System.Windows.Forms.MouseButtons.Right: return "right";
                case System.Windows.Forms.MouseButtons.Middle: return "middle";
                default: return "none";
            }
        }

        public static string KeyName(System.Windows.Forms.Keys k)
        {
            switch (k)
            {
                case System.Windows.Forms.Keys.Return: return "Enter";
                case System.Windows.Forms.Keys.Back: return "Backspace";
                case System.Windows.Forms.Keys.Escape: return "Escape";
                case System.Windows.Forms.Keys.Left: return "ArrowLeft";
                case System.Windows.Forms.Keys.Right: return "ArrowRight";
                case System.Windows.Forms.Keys.Up: return "ArrowUp";
                case System.Windows.Forms.Keys.Down: return "ArrowDown";
                case System.Windows.Forms.Keys.PageUp: return "PageUp";
                case System.Windows.Forms.Keys.PageDown: return "PageDown";
                default: return k.ToString();
            }
        }
    }

    public class CdpException : Exception
    {
        public CdpException(string sMessage) : base(sMessage)
        {
        }
    }

    /// <summary>
    /// The WebSocket to the browser endpoint. Replies complete their tasks off the receive thread;
    /// events go to EventReceived on the receive thread, whose subscribers must not block it.
    /// </summary>
    public sealed class CdpConnection : IDisposable
    {
        private readonly ClientWebSocket ws = new ClientWebSocket();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> dicPending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        private readonly SemaphoreSlim semSend = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private int iNextId;

        /// <summary>(method, params, sessionId or null)</summary>
        public event Action<string, JObject, string> EventReceived;

        public bool IsOpen => ws.State == WebSocketState.Open;

        public void Connect(string sWsUrl)
        {
            ws.Options.KeepAliveInterval = TimeSpan.Zero;
            ws.ConnectAsync(new Uri(sWsUrl), cts.Token).Wait(15000);
            Thread t = new Thread(ReceiveLoop) { IsBackground = true, Name = "CdpReceive" };
            t.Start();
        }

        public Task<JObject> SendAsync(string sMethod, object oParams = null, string sSessionId = null)
        {
            int iId = Interlocked.Increment(ref iNextId);
            JObject jMsg = new JObject { ["id"] = iId, ["method"] = sMethod };
            jMsg["params"] = oParams == null ? new JObject() : (oParams is JToken jt ? jt : JObject.FromObject(oParams));
            if (!string.IsNullOrEmpty(sSessionId)) jMsg["sessionId"] = sSessionId;

            TaskCompletionSource<JObject> tcs = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            dicPending[iId] = tcs;
            SendText(jMsg.ToString(Newtonsoft.Json.Formatting.None)).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    dicPending.TryRemove(iId, out _);
                    tcs.TrySetException(t.Exception.GetBaseException());
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Blocking send for threads that are not the UI thread.
        /// </summary>
        public JObject Send(string sMethod, object oParams = null, string sSessionId = null, int iTimeoutMs = 30000)
        {
            Task<JObject> t = SendAsync(sMethod, oParams, sSessionId);
            if (!t.Wait(iTimeoutMs)) throw new TimeoutException(sMethod);
            return t.Result;
        }

        private async Task SendText(string sText)
        {
            byte[] arrBytes = Encoding.UTF8.GetBytes(sText);
            await semSend.WaitAsync().ConfigureAwait(false);
            try
            {
                await ws.SendAsync(new ArraySegment<byte>(arrBytes), WebSocketMessageType.Text, true, cts.Token).ConfigureAwait(false);
            }
            finally
            {
                semSend.Release();
            }
        }

        private void ReceiveLoop()
        {
            byte[] arrBuf = new byte[1 << 16];
            MemoryStream ms = new MemoryStream();
            try
            {
                while (ws.State == WebSocketState.Open && !cts.IsCancellationRequested)
                {
                    WebSocketReceiveResult r = ws.ReceiveAsync(new ArraySegment<byte>(arrBuf), cts.Token).Result;
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    ms.Write(arrBuf, 0, r.Count);
                    if (!r.EndOfMessage) continue;

                    string sText = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.SetLength(0);
                    Dispatch(sText);
                }
            }
            catch (Exception)
            {
            }
            foreach (KeyValuePair<int, TaskCompletionSource<JObject>> kv in dicPending)
                kv.Value.TrySetException(new CdpException("DevTools connection closed"));
            dicPending.Clear();
        }

        private void Dispatch(string sText)
        {
            JObject jMsg;
            try
            {
                jMsg = JObject.Parse(sText);
            }
            catch (Exception)
            {
                return;
            }
            JToken jId = jMsg["id"];
            if (jId != null)
            {
                if (dicPending.TryRemove((int)jId, out TaskCompletionSource<JObject> tcs))
                {
                    if (jMsg["error"] != null)
                        tcs.TrySetException(new CdpException((string)jMsg["error"]["message"]));
                    else
                        tcs.TrySetResult((jMsg["result"] as JObject) ?? new JObject());
                }
                return;
            }
            string sMethod = (string)jMsg["method"];
            if (sMethod == null) return;
            try
            {
                EventReceived?.Invoke(sMethod, (jMsg["params"] as JObject) ?? new JObject(), (string)jMsg["sessionId"]);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            try
            {
                cts.Cancel();
                ws.Abort();
                ws.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The response bodies of one page target as the server sent them. Network.getResponseBody
    /// gives text decoded by its charset; so each response stops at Fetch's response stage, where
    /// its body is read (base64-encoded bytes), and then goes on.
    /// </summary>
    public sealed class CdpRawBodies
    {
        private readonly ConcurrentDictionary<string, Task<byte[]>> dicBodies = new ConcurrentDictionary<string, Task<byte[]>>();

        public static Task Enable(CdpConnection conn, string sSessionId)
        {
            return conn.SendAsync("Fetch.enable", new { patterns = new[] { new { urlPattern = "*", requestStage = "Response" } } }, sSessionId);
        }

        /// <summary>
        /// The bytes of a getResponseBody answer (Fetch's or Network's): base64 or text.
        /// </summary>
        public static byte[] BodyBytes(JObject r)
        {
            string sBody = (string)r["body"] ?? string.Empty;
            return (bool?)r["base64Encoded"] == true ? Convert.FromBase64String(sBody) : Encoding.UTF8.GetBytes(sBody);
        }

        /// <summary>
        /// For Fetch.requestPaused: reads the body (not of an endless event stream; a redirect has
        /// none), then lets the response go on.
        /// </summary>
        public void OnPaused(CdpConnection conn, JObject p, string sSessionId)
        {
            string sFetchId = (string)p["requestId"];
            Task<byte[]> tBody = Task.FromResult<byte[]>(null);
            if ((string)p["resourceType"] != "EventSource")
            {
                tBody = conn.SendAsync("Fetch.getResponseBody", new { requestId = sFetchId }, sSessionId).ContinueWith(t => t.IsFaulted ? null : BodyBytes(t.Result));
            }
            if (p["networkId"] != null) dicBodies[(string)p["networkId"]] = tBody;
            tBody.ContinueWith(t => conn.SendAsync("Fetch.continueRequest", new { requestId = sFetchId }, sSessionId));
        }

        /// <summary>
        /// The body read for the network request, or null (none read: from the cache, failed, or
        /// still reading when the request was cancelled); it is forgotten here. A finished
        /// response went on only after its body was read.
        /// </summary>
        public byte[] Take(string sRequestId)
        {
            return dicBodies.TryRemove(sRequestId, out Task<byte[]> t) && t.Status == TaskStatus.RanToCompletion ? t.Result : null;
        }
    }

    /// <summary>
    /// One thread that runs posted work in order, so slow event handlers never hold the receive
    /// thread.
    /// </summary>
    public sealed class CdpEventQueue : IDisposable
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public CdpEventQueue(string sName)
        {
            Thread t = new Thread(Run) { IsBackground = true, Name = sName };
            t.Start();
        }

        public void Post(Action a)
        {
            try
            {
                if (!queue.IsAddingCompleted) queue.Add(a);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void Run()
        {
            foreach (Action a in queue.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CdpEventQueue: " + ex);
                }
            }
        }

        public void Dispose()
        {
            queue.CompleteAdding();
        }
    }
}
