/*
 * Writes log messages to a daily text file or a database table without making the caller wait.
 * OLog.Log only adds an entry to a queue. A single long-running task, started by OLog's static
 * constructor, takes entries in order and hands each to the FileLogger or DBLogger for its target,
 * sending any exception to the debug output. Shutdown stops intake and waits for the queue to
 * drain; EventLogger writes to the Windows event log, but OLog creates no instance of it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public enum LogTarget
{
    File,
    Database,
    EventLog
}

#region abstract class
public abstract class LogBase
{
    public abstract void Log(string message, bool includeStackTrace = false);
}
#endregion

#region File Logger
public class FileLogger : LogBase
{
    /// <summary>
    /// Based on the AppDomain base directory, so logs go beside the executable whatever the current
    /// directory is.
    /// </summary>
    private static readonly string baseLogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
    private static readonly string sBaseName = "Log_" + ForBrowser.GlobalVar.Glb_AssemblyName + ".txt";
    private static readonly int maxLogFiles = 1000;
    private static readonly object fileLock = new object();

    /// <summary>
    /// The newest entry goes at the top: the whole file is read and rewritten with the entry in
    /// front, so each call takes time in proportion to the file size. The file name carries the
    /// day, so the first entry of a new day starts a new file headed by a "Log init" line.
    /// </summary>
    public override void Log(string message, bool includeStackTrace = false)
    {
        string logFilePath = Path.Combine(baseLogDirectory,  DateTime.Now.ToString("yyyy-MM-dd") + "_" +  sBaseName);
        // The lock is static, so all FileLogger instances in the process take turns on the
        // directory and its files.
        lock (fileLock)
        {
            if (!Directory.Exists(baseLogDirectory))
                Directory.CreateDirectory(baseLogDirectory);

            FileCheckRotation();

            if (!File.Exists(logFilePath))
            {
                using (StreamWriter sw = File.CreateText(logFilePath))
                {
                    sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " Log init");
                }
            }

            string logEntry = DateTime.Now.ToString("HH:mm:ss") + " " + message;
            if (includeStackTrace)
                logEntry += "\nST:\n" + new StackTrace(fNeedFileInfo: true)?.ToString();

            string oldEntries = File.ReadAllText(logFilePath);
            File.WriteAllText(logFilePath, logEntry + Environment.NewLine + oldEntries);
        }
    }

    /// <summary>
    /// Deletes the oldest files by creation time until at most maxLogFiles remain, counting every
    /// file in the Logs folder whatever its name. Example: with 1003 files, the 3 oldest are
    /// deleted.
    /// </summary>
    private void FileCheckRotation()
    {
        var logDirectory = new DirectoryInfo(baseLogDirectory);
        var allLogFiles = logDirectory.GetFiles().OrderBy(f => f.CreationTime).ToArray();
        int filesToDelete = allLogFiles.Length - maxLogFiles;
        for (int i = 0; i < filesToDelete; i++)
        {
            allLogFiles[i].Delete();
        }

    }

}
#endregion

#region Event Logger
public class EventLogger : LogBase
{
    private const string Source = "DalvaVio";

    /// <summary>
    /// Checking for or creating an event source can throw when the process lacks the permissions
    /// these calls need.
    /// </summary>
    public EventLogger()
    {
        if (!EventLog.SourceExists(Source))
        {
            EventLog.CreateEventSource(Source, "Application");
        }
    }

    public override void Log(string message, bool includeStackTrace = false)
    {
        string fullMessage = message;
        if (includeStackTrace)
            fullMessage += "\nST:\n" + new StackTrace(fNeedFileInfo: true)?.ToString();

        EventLog.WriteEntry(Source, fullMessage);
    }
}
#endregion

#region Database Logger
public class DBLogger : LogBase
{
    private readonly string connectionString ="";

    public DBLogger()
    {
    }

    /// <summary>
    /// Returns at once when no connection string is set. Messages longer than 1024 characters are
    /// cut to their first 1024. Connection and insert errors are caught and only printed to the
    /// debug output, so the caller never learns of a lost entry.
    /// </summary>
    public override void Log(string message, bool includeStackTrace = false)
    {
        if (string.IsNullOrEmpty(connectionString)) return;

        if (message.Length > 1024) message = message.Substring(0, 1024);
        
        string stackTrace = includeStackTrace ? new StackTrace(fNeedFileInfo: true).ToString() : string.Empty;

        using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
        {
            string query = "INSERT INTO UserLog (Description, CallingMethod, StackTrace, IPAddress, Data) VALUES (@Description, @CallingMethod, @StackTrace, @IPAddress, GETDATE())";
            using (var command = new System.Data.SqlClient.SqlCommand(query, connection))
            {
                command.Parameters.AddWithValue("@Description", message);
                command.Parameters.AddWithValue("@CallingMethod", "OLog");
                command.Parameters.AddWithValue("@StackTrace", stackTrace);
                command.Parameters.AddWithValue("@IPAddress", "");

                try
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("DBLogger Exception: " + ex.Message);
                }
            }
        }
    }
}
#endregion

#region Generic Static Logger
public static class OLog
{
    /// <summary>
    /// Unbounded, so Log never waits for the consumer, and entries build up in memory if writing
    /// falls behind.
    /// </summary>
    private static readonly BlockingCollection<(LogTarget target, string message, bool stackTrace)> logQueue
        = new BlockingCollection<(LogTarget, string, bool)>();
    private static readonly CancellationTokenSource cts = new CancellationTokenSource();
    private static readonly Task taskConsumer;


    private static readonly LogBase fileLogger = new FileLogger();
    private static readonly LogBase dbLogger = new DBLogger();

    static OLog()
    {
        taskConsumer = Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
    }

    public static void Log(LogTarget target, string message, bool includeStackTrace = false)
    {
        logQueue.Add((target, message, includeStackTrace));
    }

    private static void ProcessQueue()
    {
        foreach (var item in logQueue.GetConsumingEnumerable(cts.Token))
        {
            var (logTarget, message, stackTrace) = item;
            try
            {
                switch (logTarget)
                {
                    case LogTarget.File:
                        fileLogger.Log(message, stackTrace);
                        break;
                    case LogTarget.Database:
                        dbLogger.Log(message, stackTrace);
                        break;
                    case LogTarget.EventLog:
                        break;

                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("OLog ProcessQueue Exception: " + ex.Message);
            }

        }
    }
    /// <summary>
    /// The consumer writes the entries still queued before it is cancelled. Log after Shutdown
    /// throws because adding is complete.
    /// </summary>
    public static void Shutdown()
    {
        logQueue.CompleteAdding();
        taskConsumer.Wait();
        cts.Cancel();
    }

    /// <summary>
    /// Formats as hours:minutes:seconds:milliseconds; for example, 3,723,004 ms gives
    /// "01:02:03:004". Whole days are not shown, so 25 hours gives "01:00:00:000".
    /// </summary>
    public static string StopwatchToString(Stopwatch stopwatch)
    {
        TimeSpan elapsedTime = TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds);
        return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}",
            elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, elapsedTime.Milliseconds);
    }



}
#endregion
