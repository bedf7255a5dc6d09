using System;
using System.Threading;

/// <summary>
/// Body of the host's lowest-priority thread: every Interval milliseconds it expires roster entries
/// and re-applies the bans to every session.
/// </summary>
internal static class BackgroundTasks
{
    private const int Interval = 300000;

    public static void Run()
    {
        for (;;)
        {
            // Sleeping first means the host is fully built before the first pass uses it.
            Thread.Sleep(Interval);
            try
            {
                SessionRegistry sessions = App.GetHost().GetSessionRegistry();
                sessions.ExpireRosterEntries();
                sessions.DisconnectBlocked();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // A failed pass is logged and the next one runs on schedule.
                App.GetLoggingService().LogEvent("Background task error: " + ex.Message, LogLevel.Error);
            }
        }
    }
}
