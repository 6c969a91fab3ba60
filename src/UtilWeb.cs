using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

/// <summary>
/// Network helpers: SNTP time, URL checks and the TLS certificate of a site.
/// </summary>
class UtilWeb
{
    /// <summary>
    /// SNTP time from the server; default(DateTime) on failure or when no server is given.
    /// </summary>
    public static DateTime GetNetworkTime(string sServer, int iPort = 123)
    {
        if (string.IsNullOrEmpty(sServer)) return default(DateTime);
        try
        {
            byte[] bData = new byte[48];
            bData[0] = 0x1B; // version 3, client mode
            using (UdpClient udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 3000;
                udp.Connect(sServer, iPort);
                udp.Send(bData, bData.Length);
                IPEndPoint ep = null;
                bData = udp.Receive(ref ep);
            }
            // Transmit timestamp: seconds and fraction since 1900-01-01, big-endian, at byte 40.
            ulong iSec = (ulong)bData[40] << 24 | (ulong)bData[41] << 16 | (ulong)bData[42] << 8 | bData[43];
            ulong iFrac = (ulong)bData[44] << 24 | (ulong)bData[45] << 16 | (ulong)bData[46] << 8 | bData[47];
            double dMs = iSec * 1000d + iFrac * 1000d / 0x100000000L;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dMs).ToLocalTime();
        }
        catch (Exception ex)
        {
            OLog.Log(LogTarget.File, "WARNING: NTP " + sServer + ": " + ex.Message, false);
            return default(DateTime);
        }
    }

    /// <summary>
    /// True only for an absolute http or https address.
    /// </summary>
    public static bool IsValidUri(string sUrl)
    {
        return Uri.TryCreate(sUrl, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public static void SaveWebsiteCertificate(string sCerPath, string sUrl, string sProxyUrl)
    {
        Uri uri = new Uri(sUrl);
        SaveWebsiteCertificate2(sCerPath, uri.Host, sProxyUrl, uri.Scheme == Uri.UriSchemeHttps ? uri.Port : 443);
    }

    /// <summary>
    /// Connects with TLS to host:iPort, through the HTTP proxy when one is given, and writes the
    /// server's certificate (DER). Any failure is logged and leaves no file.
    /// </summary>
    public static void SaveWebsiteCertificate2(string sCerPath, string sHost, string sProxyUrl, int iPort = 443)
    {
        try
        {
            using (TcpClient tcp = new TcpClient())
            {
                tcp.ReceiveTimeout = 10000;
                tcp.SendTimeout = 10000;
                Stream stream;
                if (string.IsNullOrEmpty(sProxyUrl))
                {
                    tcp.Connect(sHost, iPort);
                    stream = tcp.GetStream();
                }
                else
                {
                    Uri proxy = new Uri(sProxyUrl);
                    tcp.Connect(proxy.Host, proxy.Port);
                    stream = tcp.GetStream();
                    byte[] bConnect = Encoding.ASCII.GetBytes("CONNECT " + sHost + ":" + iPort + " HTTP/1.1\r\nHost: " + sHost + ":" + iPort + "\r\n\r\n");
                    stream.Write(bConnect, 0, bConnect.Length);
                    string sReply = string.Empty;
                    while (!sReply.EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0) throw new IOException("proxy closed the connection");
                        sReply += (char)b;
                    }
                    if (!sReply.StartsWith("HTTP/1.1 200") && !sReply.StartsWith("HTTP/1.0 200"))
                        throw new IOException("proxy refused: " + sReply.Split('\r')[0]);
                }
                byte[] bCert = null;
                // The certificate is copied in the callback: the stream disposes it after the
                // handshake. Any certificate is accepted, since it is evidence, not trust.
                using (SslStream ssl = new SslStream(stream, false, (s, cert, chain, err) => { bCert = cert?.Export(X509ContentType.Cert); return true; }))
                {
                    ssl.AuthenticateAsClient(sHost);
                }
                if (bCert != null)
                    File.WriteAllBytes(sCerPath, bCert);
            }
        }
        catch (Exception ex)
        {
            OLog.Log(LogTarget.File, "WARNING: certificate of " + sHost + ": " + ex.Message, false);
        }
    }
}
