/// <summary>
/// Lets go of the units tracked by the context. Enter stops the held unit and the target unit,
/// unfreezes both and lets them move. Exit only clears their move flags. Both forget the ids and
/// refresh the zone's units. Update moves the character's unit back to the context while it can
/// move. Once the unit stands at the context or at the hold position with nothing held, Update sets
/// CarryItemId to -1 and records the unit owner's character item id as held.
/// </summary>
internal sealed class ReleaseBehavior : StateBehavior
{
	public ReleaseBehavior()
	{
	}

	public override void Enter(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
		if (context.HeldUnitId != 0u)
		{
			UnitState unit = context.GetZone().GetUnit(context.HeldUnitId);
			if (unit != null)
			{
				unit.ResetMovement(true);
				unit.IsFrozen = false;
				unit.CanMove = true;
			}
			context.HeldUnitId = 0u;
		}
		if (context.TargetUnitId != 0u)
		{
			UnitState targetUnit = context.GetZone().GetUnit(context.TargetUnitId);
			if (targetUnit != null)
			{
				targetUnit.ResetMovement(true);
				targetUnit.IsFrozen = false;
				targetUnit.CanMove = true;
			}
			context.TargetUnitId = 0u;
		}
		context.GetZone().UpdateUnits();
	}

	public override void Exit(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
		if (context.HeldUnitId != 0u)
		{
			UnitState unit = context.GetZone().GetUnit(context.HeldUnitId);
			if (unit != null)
			{
				unit.ClearMoveFlags();
			}
			context.HeldUnitId = 0u;
		}
		if (context.TargetUnitId != 0u)
		{
			UnitState targetUnit = context.GetZone().GetUnit(context.TargetUnitId);
			if (targetUnit != null)
			{
				targetUnit.ClearMoveFlags();
			}
			context.TargetUnitId = 0u;
		}
		context.GetZone().UpdateUnits();
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
		UnitState unit = context.GetZone().GetUnit(session.GetCharacter().ItemId);
		if (unit != null)
		{
			if (unit.GetPosition() == context.GetHoldPosition() || unit.GetPosition() == context.GetPosition())
			{
				if (context.HeldUnitId != 0u)
				{
					return;
				}
				unit.CarryItemId = -1;
				context.HeldUnitId = unit.GetOwner().GetCharacter().ItemId;
			}
			else if (unit.CanMove)
			{
				unit.MoveTo(context.GetPosition());
			}
		}
	}
}
