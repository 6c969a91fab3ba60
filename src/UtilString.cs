using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// String helpers: hash lines for the evidence logs, key=value property text and the reversible
/// encryption used by the licence file, the case store and the saved passwords.
/// </summary>
class UtilString
{
    /// <summary>
    /// Fixed salt, so text encrypted by one build decrypts in every other.
    /// </summary>
    private static readonly byte[] bSalt = Encoding.ASCII.GetBytes("ForBrowser.Salt");

    /// <summary>
    /// One hash line: "date: path, MD5=x[ SHA256=y]\r\n". A missing or unreadable file gives the
    /// reason in place of the hashes, so a capture stop is never broken by it.
    /// </summary>
    public static string AddHashes(string sFilePath)
    {
        string sHashes;
        try
        {
            sHashes = CalculateHashes(File.ReadAllBytes(sFilePath));
        }
        catch (Exception ex)
        {
            OLog.Log(LogTarget.File, "WARNING: AddHashes " + sFilePath + ": " + ex.Message, false);
            sHashes = "file not found";
        }
        return DateTime.Now.ToString() + ": " + sFilePath + ", " + sHashes + "\r\n";
    }

    /// <summary>
    /// Hashes of the text as File.WriteAllText writes it (UTF-8 without BOM).
    /// </summary>
    public static string CalculateHashesOnString(string sText)
    {
        return CalculateHashes(new UTF8Encoding(false).GetBytes(sText ?? string.Empty));
    }

    private static string CalculateHashes(byte[] bData)
    {
        string sRet = "MD5=" + ToHex(MD5.Create().ComputeHash(bData));
        if (string.Equals(ForBrowser.GlobalVar.Prop_Gen_Sha256, "True", StringComparison.OrdinalIgnoreCase))
            sRet += " SHA256=" + ToHex(SHA256.Create().ComputeHash(bData));
        return sRet;
    }

    /// <summary>
    /// MD5 of a file, or "" when it is empty, missing or locked (runs on a timer thread).
    /// </summary>
    public static string CalculateMD5(string sFilePath)
    {
        try
        {
            byte[] bData = File.ReadAllBytes(sFilePath);
            return bData.Length == 0 ? string.Empty : ToHex(MD5.Create().ComputeHash(bData));
        }
        catch
        {
            return string.Empty;
        }
    }

    public static string CalculateMD5OnString(string sText)
    {
        return ToHex(MD5.Create().ComputeHash(new UTF8Encoding(false).GetBytes(sText ?? string.Empty)));
    }

    private static string ToHex(byte[] bData)
    {
        return string.Concat(bData.Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// Sets key=value in a text of lines, replacing the line of that key when there is one.
    /// </summary>
    public static void ContentPropWrite(ref string sContent, string sKey, string sValue)
    {
        var lstLines = (sContent ?? string.Empty).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
            .Where(l => !l.StartsWith(sKey + "=", StringComparison.Ordinal)).ToList();
        lstLines.Add(sKey + "=" + sValue);
        sContent = string.Join("\r\n", lstLines);
    }

    /// <summary>
    /// The value of key in a key=value text; "" when the key is missing.
    /// </summary>
    public static string ContentPropRead(string sContent, string sKey)
    {
        string sLine = (sContent ?? string.Empty).Split(new[] { "\r\n" }, StringSplitOptions.None)
            .FirstOrDefault(l => l.StartsWith(sKey + "=", StringComparison.Ordinal));
        return sLine == null ? string.Empty : sLine.Substring(sKey.Length + 1);
    }

    /// <summary>
    /// AES with a key derived from sKey; the result is Base64, so it is safe in files and forms.
    /// </summary>
    public static string Encrypt(string sText, string sKey)
    {
        using (Aes aes = CreateAes(sKey))
        using (ICryptoTransform enc = aes.CreateEncryptor())
        {
            byte[] bData = Encoding.UTF8.GetBytes(sText ?? string.Empty);
            return Convert.ToBase64String(enc.TransformFinalBlock(bData, 0, bData.Length));
        }
    }

    public static string Decrypt(string sText, string sKey)
    {
        if (string.IsNullOrEmpty(sText)) return string.Empty;
        using (Aes aes = CreateAes(sKey))
        using (ICryptoTransform dec = aes.CreateDecryptor())
        {
            byte[] bData = Convert.FromBase64String(sText ?? string.Empty);
            return Encoding.UTF8.GetString(dec.TransformFinalBlock(bData, 0, bData.Length));
        }
    }

    private static Aes CreateAes(string sKey)
    {
        Aes aes = Aes.Create();
        using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(sKey ?? string.Empty, bSalt, 1000))
        {
            aes.Key = kdf.GetBytes(32);
            aes.IV = kdf.GetBytes(16);
        }
        return aes;
    }

    public static string Reverse(string sText)
    {
        char[] cText = sText.ToCharArray();
        Array.Reverse(cText);
        return new string(cText);
    }

    /// <summary>
    /// Replaces the characters a file or folder name may not hold with "_".
    /// </summary>
    public static string GetValidFilename(string sName)
    {
        char[] cInvalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
        return string.Concat(sName.Trim().Select(c => cInvalid.Contains(c) ? '_' : c));
    }
}
