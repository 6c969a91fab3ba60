// Stand-in for the Whois package (WhoisLookup), which cannot be had here. It does a real
// whois query on TCP port 43: the server is WhoisOptions.Server when set, otherwise the one
// whois.iana.org refers to for the name ("refer:" line), otherwise whois.iana.org itself.
// Any failure throws; the callers log the message.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Whois
{
    public class WhoisOptions
    {
        public static WhoisOptions Defaults { get; } = new WhoisOptions();

        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public int TimeoutSeconds { get; set; } = 30;

        // A fixed whois server; null or "" asks whois.iana.org for the referral.
        public string Server { get; set; }
    }

    public class WhoisResponse
    {
        public string Server { get; set; }
        public string Content { get; set; }
    }

    public class WhoisLookup : IDisposable
    {
        private const string RootServer = "whois.iana.org";

        public WhoisResponse Lookup(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("No domain given", "domain");
            }

            domain = domain.Trim().TrimEnd('.');
            string server = WhoisOptions.Defaults.Server;
            if (string.IsNullOrEmpty(server))
            {
                string rootReply = Query(RootServer, domain);
                server = FindReferral(rootReply);
                if (string.IsNullOrEmpty(server))
                {
                    return new WhoisResponse { Server = RootServer, Content = rootReply };
                }
            }

            return new WhoisResponse { Server = server, Content = Query(server, domain) };
        }

        private static string FindReferral(string reply)
        {
            foreach (string line in reply.Split('\n'))
            {
                string text = line.Trim();
                if (text.StartsWith("refer:", StringComparison.OrdinalIgnoreCase))
                {
                    string value = text.Substring(text.IndexOf(':') + 1).Trim();
                    if (value.Length > 0)
                    {
                        return value;
                    }
                }
            }

            return null;
        }

        private static string Query(string server, string domain)
        {
            int timeoutMs = Math.Max(1, WhoisOptions.Defaults.TimeoutSeconds) * 1000;
            Encoding encoding = WhoisOptions.Defaults.Encoding ?? Encoding.UTF8;

            using (TcpClient client = new TcpClient())
            {
                IAsyncResult connect = client.BeginConnect(server, 43, null, null);
                if (!connect.AsyncWaitHandle.WaitOne(timeoutMs))
                {
                    throw new TimeoutException("whois: connection to " + server + " timed out");
                }
                client.EndConnect(connect);
                client.SendTimeout = timeoutMs;
                client.ReceiveTimeout = timeoutMs;

                using (NetworkStream stream = client.GetStream())
                {
                    byte[] request = Encoding.ASCII.GetBytes(domain + "\r\n");
                    stream.Write(request, 0, request.Length);

                    using (MemoryStream reply = new MemoryStream())
                    {
                        // A read past ReceiveTimeout throws IOException.
                        stream.CopyTo(reply);
                        return encoding.GetString(reply.ToArray());
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
