/// <summary>
/// Brings the character's unit to the context and then holds it there. Update acts only while
/// Status differs from the held value, the definition has at least one requirement and no unit is
/// held yet. Out of range it moves the unit toward the context. In range it records the unit as
/// held, stops it, turns it to face the context, calls SetTimer(2) and deactivates the context.
/// Enter and Exit both reset Status and let a held unit move again.
/// </summary>
internal sealed class FollowBehavior : StateBehavior
{
	public FollowBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
		if (context.HeldUnitId > 0u)
		{
			UnitState unit = context.GetZone().GetUnit(context.HeldUnitId);
			if (unit != null)
			{
				unit.CanMove = true;
			}
		}
	}

	public override void Exit(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
		if (context.HeldUnitId > 0u)
		{
			UnitState unit = context.GetZone().GetUnit(context.HeldUnitId);
			if (unit != null)
			{
				unit.CanMove = true;
			}
		}
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
		if (context.Status != StringTable.Resolve(-1508944557) && context.GetDefinition().Requirements.Count >= 1 && context.HeldUnitId == 0u)
		{
			UnitState unit = context.GetZone().GetUnit(session.GetCharacter().ItemId);
			if (unit == null)
			{
				return;
			}
			if (!context.GetZone().IsInRange(unit.PosX, unit.PosY, context.X, context.Y))
			{
				unit.MoveTo(context.GetPosition());
				return;
			}
			context.HeldUnitId = session.GetCharacter().ItemId;
			unit.CanMove = false;
			unit.ResetMovement(true);
			unit.SetRotation(DirectionHelper.GetDirection(unit.PosX, unit.PosY, context.X, context.Y));
			context.SetTimer(2);
			context.Status = StringTable.Resolve(-1508944557);
			context.SetActive(false, true);
		}
	}
}
