/// <summary>
/// Moves the character's unit onto the context. When the unit is already there or cannot move, it
/// checks whether the zone reports the target area clear within Range. If so and nothing is held,
/// it records the unit as held, blocks its movement, cancels a walk heading elsewhere, freezes it,
/// sends it to the hold position and calls SetTimer(3). Enter and Exit both reset Status, stop a
/// held unit, clear its move flags and forget its id.
/// </summary>
internal sealed class PickUpBehavior : StateBehavior
{
	public PickUpBehavior()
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
				unit.ClearMoveFlags();
			}
			context.HeldUnitId = 0u;
		}
	}

	public override void Exit(Session session, ActorContext context)
	{
		context.Status = StringTable.Resolve(-1508935316);
		if (context.HeldUnitId != 0u)
		{
			UnitState unit = context.GetZone().GetUnit(context.HeldUnitId);
			if (unit != null)
			{
				unit.ResetMovement(true);
				unit.ClearMoveFlags();
			}
			context.HeldUnitId = 0u;
		}
	}

	public override void Update(Session session, ActorContext context, int value, bool valid)
	{
		UnitState unit = context.GetZone().GetUnit(session.GetCharacter().ItemId);
		if (unit == null)
		{
			return;
		}
		if (unit.GetPosition() != context.GetPosition() && unit.CanMove)
		{
			unit.MoveTo(context.GetPosition());
		}
		else if (context.GetZone().IsClearOfUnits(context.GetTarget().X, context.GetTarget().Y, context.Range, true))
		{
			if (context.HeldUnitId == 0u)
			{
				context.HeldUnitId = unit.UnitId;
				unit.CanMove = false;
				if (unit.IsWalking && (unit.GoalX != context.GetPosition().X || unit.GoalY != context.GetPosition().Y))
				{
					unit.ResetMovement(true);
				}
				unit.IsFrozen = true;
				unit.MoveTo(context.GetHoldPosition());
				context.SetTimer(3);
			}
		}
	}
}
