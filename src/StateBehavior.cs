/// <summary>
/// Base for per-state behaviors. Each subclass supplies Enter, Exit and a per-tick Update, which
/// receives the session, the context, an int value and a validity flag.
/// </summary>
internal abstract class StateBehavior
{
	public abstract void Enter(Session session, ActorContext context);

	public abstract void Exit(Session session, ActorContext context);

	public abstract void Update(Session session, ActorContext context, int value, bool valid);

	protected StateBehavior()
	{
	}
}
