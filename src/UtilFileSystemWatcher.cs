/*
 * Polls a file's MD5 hash every 250 ms and, when it changes, saves a timestamped copy in the save
 * folder and appends a warning and the copy's hashes to a shared log string.
 */
using System;
using System.IO;
using System.Threading;
using static ForBrowser.GlobalWeb;

internal class UtilFileSystemWatcher
{

    private string _sLastMD5 = string.Empty;
    private string _sFilePath = string.Empty;
    private Timer tFMonitor;

    public void Start(string sFilePath)
    {
        // The path and its first hash are set before the timer can fire.
        _sFilePath = sFilePath;
        _sLastMD5 = UtilString.CalculateMD5(_sFilePath);
        // Due time 0 runs the first check at once.
        tFMonitor = new Timer(TimerCallback, null, 0, 250);
    }
    private void TimerCallback(Object o)
    {
        string sCurrentMD5 = UtilString.CalculateMD5(_sFilePath);
        if (sCurrentMD5 != _sLastMD5)
        {
            DateTime dNow = DateTime.Now;
            string sCopyFileName = "hosts_" + dNow.ToString(sFormatDateTimeStr);
            // An existing copy with the same timestamp name means no copy and no log entry.
            if (!File.Exists(sCurrentFolderSave + "\\" + sCopyFileName))
            {
                sStrFileHash += dNow.ToString() + ": WARNING hosts file changed -> " + sCopyFileName;
                File.Copy(_sFilePath, sCurrentFolderSave + "\\" + sCopyFileName);
                sStrFileHash += UtilString.AddHashes(sCurrentFolderSave + "\\" + sCopyFileName);
            }
            // Updating here reports each change once.
            _sLastMD5 = sCurrentMD5;
        }
    }

    public void Stop()
    {
        // Safe to call before Start.
        tFMonitor?.Dispose();
    }

}
