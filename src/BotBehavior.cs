/// <summary>
/// Base of a bot's behaviour: the hooks for its zone's events and access to the bot's unit
/// (Unit, set by whoever attaches the behaviour), its zone and its profile.
/// </summary>
internal abstract class BotBehavior
{
    public UnitState Unit;

    public abstract void OnStart();

    public abstract void OnPause(bool paused);

    public abstract void OnEnter(UnitState unit);

    public abstract void OnLeave(Session session);

    public abstract void OnCommand(UnitState unit, string keyword);

    public abstract void OnChat(UnitState unit, string chatText);

    public abstract void OnTick();

    public Zone GetZone()
    {
        return App.GetHost().GetEntityCache().FindById(Unit.ZoneId);
    }

    public UnitState GetUnit()
    {
        return Unit;
    }

    public BotProfile GetProfile()
    {
        return Unit.Profile;
    }
}
