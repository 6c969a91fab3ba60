using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The machine's identity for the licence: processor, BIOS and board ids from WMI, combined into
/// one serial. Where WMI is not available the system's machine id stands for all three.
/// </summary>
class Fingerprint
{
    public static string sCPU = string.Empty;
    public static string sBIOS = string.Empty;
    public static string sBASE = string.Empty;

    public static string Value()
    {
        sCPU = Identifier("Win32_Processor", "ProcessorId");
        sBIOS = Identifier("Win32_BIOS", "SerialNumber");
        sBASE = Identifier("Win32_BaseBoard", "SerialNumber");
        byte[] bHash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("CPU >> " + sCPU + "\nBIOS >> " + sBIOS + "\nBASE >> " + sBASE));
        // Groups of four hex digits: XXXX-XXXX-...
        string sHex = string.Concat(bHash.Select(b => b.ToString("X2")));
        return string.Join("-", Enumerable.Range(0, sHex.Length / 4).Select(i => sHex.Substring(i * 4, 4)));
    }

    private static string Identifier(string sClass, string sProperty)
    {
        try
        {
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT " + sProperty + " FROM " + sClass))
            {
                foreach (ManagementObject mo in mos.Get())
                {
                    string sValue = mo[sProperty]?.ToString().Trim();
                    if (!string.IsNullOrEmpty(sValue)) return sValue;
                }
            }
        }
        catch (Exception)
        {
        }
        foreach (string sFile in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            if (File.Exists(sFile)) return File.ReadAllText(sFile).Trim();
        }
        return string.Empty;
    }
}
