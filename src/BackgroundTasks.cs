using System;
using System.Threading;

/// <summary>
/// Body of the host's lowest-priority thread: every Interval milliseconds it expires roster entries,
/// re-applies the bans to every session and refreshes the sessions' statuses from the database.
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
                SessionRegistry sessions = App.GetHost().GetAccounts();
                sessions.TickSessions();
                sessions.EnterAllSessions();
                sessions.RefreshSessionStatuses();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failed pass is logged and the next one runs on schedule.
                App.GetLoggingService().LogEvent("Background task error: " + ex.Message, LogLevel.Error);
            }
        }
    }
}
