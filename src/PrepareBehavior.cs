/// <summary>
/// Enter and Exit reset Status. Update ignores ticks where valid is false; while Status still holds
/// the reset value, it switches Status, deactivates the context and calls SetTimer(4), so this
/// fires once per entry.
/// </summary>
internal sealed class PrepareBehavior : StateBehavior
{
	public PrepareBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
	}

	public override void Exit(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
		if (!valid)
		{
			return;
		}
		if (context.Status == StringTable.Resolve(-1508935316))
		{
			context.Status = StringTable.Resolve(-1508944557);
			context.SetActive(false, true);
			context.SetTimer(4);
		}
	}
}
