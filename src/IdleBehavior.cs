/// <summary>
/// Behavior whose Enter, Exit and Update are all empty, so a context in this state does nothing on
/// each tick.
/// </summary>
internal sealed class IdleBehavior : StateBehavior
{
	public IdleBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
	}

	public override void Exit(Session session, ActorContext context)
	{
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
	}
}
