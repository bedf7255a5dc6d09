using System.Threading;

/// <summary>
/// Rewards characters for staying online: every pass checks each session (through
/// SessionRegistry.GrantDueBonuses), and a character whose last reward is at least BonusInterval
/// seconds old gets BonusAmount added to Rank. Rating holds the time of the last reward.
/// </summary>
internal sealed class KeepAliveWorker
{
    private const int PassInterval = 60000;

    private const double BonusInterval = 900.0;

    private const int BonusAmount = 10;

    private Thread workerThread;

    public volatile bool Running;

    public void Start()
    {
        this.Running = true;
        this.workerThread = new Thread(new ThreadStart(this.Work));
        this.workerThread.Name = "Keep Alive Worker";
        this.workerThread.Priority = ThreadPriority.Lowest;
        this.workerThread.Start();
    }

    private void Work()
    {
        // The first pass waits one interval, so the host is fully built before it is used.
        Thread.Sleep(PassInterval);
        while (this.Running)
        {
            App.GetHost().GetSessionRegistry().GrantDueBonuses();
            Thread.Sleep(PassInterval);
        }
    }

    public bool IsBonusDue(Session session)
    {
        return App.GetTimestamp() - session.GetCharacter().Rating >= BonusInterval;
    }

    /// <summary>
    /// The new Rank and the reward time are sent and saved together through ApplyBonus.
    /// </summary>
    public void GrantBonus(Session session)
    {
        ItemRecord character = session.GetCharacter();
        character.Rank += BonusAmount;
        character.Rating = App.GetTimestamp();
        character.ApplyBonus(true, BonusAmount);
    }
}
