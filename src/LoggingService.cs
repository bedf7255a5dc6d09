using System;

/// <summary>
/// Writes log lines to the console; lines below the minimum level are dropped.
/// </summary>
internal sealed class LoggingService
{
    private readonly LogLevel minimumLevel;

    public LoggingService(LogLevel minimumLevel)
    {
        this.minimumLevel = minimumLevel;
    }

    public void LogEvent(string text)
    {
        this.LogEvent(text, LogLevel.Info);
    }

    public void LogEvent(string text, LogLevel level)
    {
        if (level < this.minimumLevel)
        {
            return;
        }
        Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + level + ": " + text);
    }
}
