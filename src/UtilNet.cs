using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml.Linq;

/// <summary>
/// Calls to the licence web service.
/// </summary>
class UtilNet
{
    /// <summary>
    /// Form-encoded POST of the parameters to service/method. Returns the reply text (the value of
    /// an XML-wrapped reply), or "" on any error: no caller catches.
    /// </summary>
    public static string CallWSDL(string sService, string sMethod, Dictionary<string, string> oParam, bool bLogResponse)
    {
        try
        {
            string sBody = string.Join("&", oParam.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(sService.TrimEnd('/') + "/" + sMethod);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.Timeout = 10000;
            req.ReadWriteTimeout = 10000;
            using (var sw = new System.IO.StreamWriter(req.GetRequestStream()))
            {
                sw.Write(sBody);
            }
            string sResponse;
            using (WebResponse resp = req.GetResponse())
            using (var sr = new System.IO.StreamReader(resp.GetResponseStream()))
            {
                sResponse = sr.ReadToEnd();
            }
            if (sResponse.TrimStart().StartsWith("<"))
                sResponse = XDocument.Parse(sResponse).Root.Value;
            if (bLogResponse)
                OLog.Log(LogTarget.File, "INFO: " + sMethod + " -> " + sResponse, false);
            return sResponse;
        }
        catch (Exception ex)
        {
            OLog.Log(LogTarget.File, "WARNING: " + sMethod + ": " + ex.Message, false);
            return string.Empty;
        }
    }
}
