/*
 * Builds and owns the application's long-lived services. The constructor creates each one, loads
 * them in a fixed sequence, records a running flag of 1 through WriteStartupRecord, and starts a
 * lowest-priority thread running BackgroundTasks.Run. Other code reaches the services through the
 * getters. Shutdown reverses this: it aborts the background thread, records a flag of 0, empties
 * and stops the session registry, and asks the keep-alive worker to stop. It then drops the
 * references, so most getters return null afterwards.
 */
using System.Threading;

sealed class AppHost
{
    private JobQueue jobQueue;
    private ItemPool itemPool;
    private BlockList blockList;
    private Mailer mailer;
    private TemplateStore templateStore;
    /// <summary>
    /// Created by the field initializer rather than in the constructor, so the setting check below
    /// can start its worker before any other service exists.
    /// </summary>
    private SessionRegistry sessionRegistry = new SessionRegistry();
    private GuildDirectory guildDirectory;
    private ServerDirectory serverDirectory;
    private SecurityManager securityManager;
    private RecordRepository recordRepository;
    private KeepAliveWorker keepAliveWorker;
    private ItemCatalog itemCatalog;
    private EntityCache entityCache;
    private Thread backgroundThread;

    public AppHost()
    {
        // The registry's worker is started only when this setting equals the expected value;
        // otherwise the registry exists but no worker runs.
        if (App.GetSettingsManager().Values[StringTable.Resolve(-1508953116)] == StringTable.Resolve(-1508944557))
        {
            this.sessionRegistry.StartWorker();
        }

        this.blockList = new BlockList();
        this.itemCatalog = new ItemCatalog();

        this.guildDirectory = new GuildDirectory();
        this.templateStore = new TemplateStore();

        this.recordRepository = new RecordRepository();
        this.serverDirectory = new ServerDirectory();

        this.entityCache = new EntityCache();

        this.itemPool = new ItemPool();
        this.keepAliveWorker = new KeepAliveWorker();
        this.jobQueue = new JobQueue();
        this.securityManager = new SecurityManager();
        this.mailer = new Mailer();

        // Loading starts only after every service has been constructed. The item catalog and guild
        // directory each load in two passes: items before ids, and guilds before members.
        this.blockList.Load();
        this.itemCatalog.LoadItems();
        this.itemCatalog.LoadIds();
        this.guildDirectory.LoadGuilds();
        this.guildDirectory.LoadMembers();
        this.templateStore.Load();
        this.recordRepository.Load();
        this.serverDirectory.Load();
        this.entityCache.LoadSettings();
        this.itemPool.Reload();
        this.keepAliveWorker.Start();
        this.jobQueue.Load();
        this.securityManager.Initialize();
        this.securityManager.Start();
        this.mailer.Load();

        // Runs after every load has finished, so a record with running set to 1 is written only
        // once startup has got this far.
        this.WriteStartupRecord(1);

        this.backgroundThread = new Thread(new ThreadStart(BackgroundTasks.Run));
        this.backgroundThread.Name = StringTable.Resolve(-1508953138);
        this.backgroundThread.Priority = ThreadPriority.Lowest;
        this.backgroundThread.Start();

        App.GetLoggingService().LogEvent(StringTable.Resolve(-1508953296));
    }

    /// <summary>
    /// Runs four queries on one pooled connection, the last embedding the running flag, the game
    /// port and the current timestamp, then logs at Emergency level. The constructor passes 1 and
    /// Shutdown passes 0.
    /// </summary>
    public void WriteStartupRecord(int running)
    {
        using (DbSession conn = App.GetDbPoolService().Acquire())
        {
            conn.ExecuteQuery(StringTable.Resolve(-1508953235));
            conn.ExecuteQuery(StringTable.Resolve(-1508950853));
            conn.ExecuteQuery(StringTable.Resolve(-1508963879) + App.GetTimestamp() + StringTable.Resolve(-1508950896));
            conn.ExecuteQuery(StringTable.Resolve(-1508950798) + running + StringTable.Resolve(-1508950844) + App.GetGamePort() + StringTable.Resolve(-1508951036) + App.GetTimestamp() + StringTable.Resolve(-1508944519));
        }

        App.GetLoggingService().LogEvent(StringTable.Resolve(-1508950927), LogLevel.Emergency);
    }

    public void Shutdown()
    {
        if (this.backgroundThread != null)
        {
            try
            {
                this.backgroundThread.Abort();
            }
            catch (ThreadAbortException)
            {
            }

            this.backgroundThread = null;
        }

        // The running flag is cleared before services are torn down, through the pool service,
        // which Shutdown does not touch.
        this.WriteStartupRecord(0);

        // The null check lets a second Shutdown call skip the registry, which the first call set
        // to null.
        if (this.GetSessionRegistry() != null)
        {
            this.GetSessionRegistry().ClearSessions();
            this.GetSessionRegistry().StopWorker();
        }

        if (this.GetKeepAliveWorker() != null)
        {
            // Shutdown does not wait for the keep-alive worker; it only clears its Running flag.
            this.keepAliveWorker.Running = false;
        }

        this.sessionRegistry = null;
        this.blockList = null;
        this.itemCatalog = null;
        this.guildDirectory = null;
        this.templateStore = null;
        this.recordRepository = null;
        this.serverDirectory = null;
        this.entityCache = null;
        this.itemPool = null;
        this.keepAliveWorker = null;

        App.GetLoggingService().LogEvent(StringTable.Resolve(-1508950960));
    }

    public JobQueue GetJobs()
    {
        return this.jobQueue;
    }

    public ItemPool GetItemPool()
    {
        return this.itemPool;
    }

    public BlockList GetBlockList()
    {
        return this.blockList;
    }

    public Mailer GetMailer()
    {
        return this.mailer;
    }

    public TemplateStore GetTemplates()
    {
        return this.templateStore;
    }

    public SessionRegistry GetSessionRegistry()
    {
        return this.sessionRegistry;
    }

    public GuildDirectory GetGuildDirectory()
    {
        return this.guildDirectory;
    }

    public ServerDirectory GetServers()
    {
        return this.serverDirectory;
    }

    public SecurityManager GetSecurity()
    {
        return this.securityManager;
    }

    public RecordRepository GetRecordRepository()
    {
        return this.recordRepository;
    }

    public KeepAliveWorker GetKeepAliveWorker()
    {
        return this.keepAliveWorker;
    }

    public ItemCatalog GetItemCatalog()
    {
        return this.itemCatalog;
    }

    public EntityCache GetEntityCache()
    {
        return this.entityCache;
    }
}
