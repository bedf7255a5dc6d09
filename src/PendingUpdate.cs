/// <summary>
/// Records a unit, target id and amount, and Apply marks the owner's character dirty, stores the
/// amount as LastSeenId and enters the target zone, skipping null units and bots.
/// </summary>
sealed class PendingUpdate
{
    UnitState unit;
    uint targetId;
    uint amount;
    public PendingUpdate(UnitState unit, uint targetId, uint amount)
    {
        this.unit = unit;
        this.targetId = targetId;
        this.amount = amount;
    }
    public void Apply()
    {
        if (unit == null || unit.IsBot())
            return;
        unit.GetOwner().GetCharacter().IsDirty = true;
        unit.GetOwner().GetCharacter().LastSeenId = amount;
        unit.GetOwner().GetHandler().EnterZone(targetId, string.Empty);
    }
}
