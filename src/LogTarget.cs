/// <summary>
/// Destinations a log entry can target; the capture code writes to File.
/// </summary>
public enum LogTarget
{
    File = 0,
    Database = 1,
    EventLog = 2
}
