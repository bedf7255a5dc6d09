/// <summary>
/// Enter sets Status and calls SetTimer(10). A later valid Update acts only if Status was changed
/// elsewhere; in that case it restores Status, resets the context and calls SetTimer(10) again.
/// </summary>
internal sealed class RunBehavior : StateBehavior
{
	public RunBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508945416);
		context.SetTimer(10);
	}

	public override void Exit(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508945416);
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
		if (!valid)
		{
			return;
		}
		if (context.Status != StringTable.Resolve(-1508945416))
		{
			context.Status = StringTable.Resolve(-1508945416);
			context.Reset();
			context.SetTimer(10);
		}
	}
}
