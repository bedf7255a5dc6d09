/// <summary>
/// Enter resets Status and activates the context. The first Update then switches Status,
/// deactivates the context and calls SetTimer(3). Later Updates do nothing while Status keeps that
/// value.
/// </summary>
internal sealed class WalkBehavior : StateBehavior
{
	public WalkBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
		context.SetActive(true, false);
	}

	public override void Exit(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
		if (context.Status != StringTable.Resolve(-1508945416))
		{
			context.Status = StringTable.Resolve(-1508945416);
			context.SetActive(false, true);
			context.SetTimer(3);
		}
	}
}
