/// <summary>
/// Enter and Exit set Status to one value. The first valid Update finds it different, switches it
/// to the other value, deactivates the context and calls SetTimer(10). Later Updates do nothing
/// unless Status changes again.
/// </summary>
internal sealed class RetreatBehavior : StateBehavior
{
	public RetreatBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508945416);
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
		if (context.Status != StringTable.Resolve(-1508935316))
		{
			context.Status = StringTable.Resolve(-1508935316);
			context.SetActive(false, true);
			context.SetTimer(10);
		}
	}
}
