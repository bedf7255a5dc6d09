using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// The static environment of the server: settings, logging, the database pool, the host and the
/// client connections, started by the window's start button and stopped by its stop button.
/// </summary>
internal static class App
{
    private static readonly SampleRandom random = new DefaultRandom();

    private static readonly Encoding encoding = Encoding.GetEncoding(28591);

    private static readonly ClientSessionManager connections = new ClientSessionManager();

    private static SettingsManager settings;

    private static LoggingService logger;

    private static ConnectionPool pool;

    private static AppHost host;

    private static ClientListener listener;

    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new MainForm());
    }

    public static void Start()
    {
        settings = new SettingsManager();
        settings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini"));
        logger = new LoggingService((LogLevel)Enum.Parse(typeof(LogLevel), settings.Values["log.level"], true));
        pool = new ConnectionPool(new ServerEndpoint(settings.Values["db.host"], uint.Parse(settings.Values["db.port"]), settings.Values["db.user"], settings.Values["db.password"]), new DatabaseSettings(settings.Values["db.name"], uint.Parse(settings.Values["db.pool.min"]), uint.Parse(settings.Values["db.pool.max"])));
        host = new AppHost();
        listener = new ClientListener(settings.Values["game.host"], int.Parse(settings.Values["game.port"]), connections);
        listener.Start();
    }

    public static void Stop()
    {
        if (listener != null)
        {
            listener.Dispose();
            listener = null;
        }
        connections.CloseAll();
        if (host != null)
        {
            host.Shutdown();
            host = null;
        }
        if (pool != null)
        {
            pool.Shutdown();
            pool = null;
        }
    }

    public static AppHost GetHost()
    {
        return host;
    }

    public static ConnectionPool GetDbPoolService()
    {
        return pool;
    }

    public static LoggingService GetLoggingService()
    {
        return logger;
    }

    public static SettingsManager GetSettingsManager()
    {
        return settings;
    }

    public static ClientSessionManager GetClientSessionManager()
    {
        return connections;
    }

    public static Encoding GetEncoding()
    {
        return encoding;
    }

    /// <summary>
    /// Seconds since the Unix epoch, in UTC.
    /// </summary>
    public static double GetTimestamp()
    {
        return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    /// <summary>
    /// The game port this server listens on, as configured.
    /// </summary>
    public static int GetGamePort()
    {
        return int.Parse(settings.Values["game.port"]);
    }

    /// <summary>
    /// Random number from min to max, both included.
    /// </summary>
    public static int RandomInt(int min, int max)
    {
        lock (random)
        {
            return random.Next(min, max + 1);
        }
    }

    public static bool ParseBool(string text)
    {
        return text == "1" || text.ToLower() == "true";
    }

    public static string FormatBool(bool value)
    {
        return value ? "1" : "0";
    }

    /// <summary>
    /// Drops control characters, which include the protocol's separator bytes, from client text.
    /// </summary>
    public static string RemoveControlChars(string text)
    {
        StringBuilder builder = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            if (!char.IsControl(c))
            {
                builder.Append(c);
            }
        }
        return builder.ToString();
    }
}
