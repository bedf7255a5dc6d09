/// <summary>
/// Walks the character's unit toward the context until the zone reports them in range. Once in
/// range, and only while Status differs from its target value, it either resets the context when
/// value is -1, or sets that Status, deactivates the context and calls SetTimer(4).
/// </summary>
internal sealed class ApproachBehavior : StateBehavior
{
	public ApproachBehavior()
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
		UnitState unit = context.GetZone().GetUnit(session.GetCharacter().ItemId);
		if (unit != null)
		{
			if (context.GetZone().IsInRange(context.X, context.Y, unit.PosX, unit.PosY))
			{
				if (context.Status != StringTable.Resolve(-1508945416))
				{
					if (value == -1)
					{
						context.Status = StringTable.Resolve(-1508935316);
						context.Reset();
						return;
					}
					context.Status = StringTable.Resolve(-1508945416);
					context.SetActive(false, true);
					context.SetTimer(4);
				}
			}
			else
			{
				unit.MoveTo(context.GetPosition());
			}
		}
	}
}
