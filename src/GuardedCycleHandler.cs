using System;
using System.Collections.Generic;


/// <summary>
/// Like the limited cycle, but returning to state 0 is refused while the object's own cell or any
/// cell of its footprint fails the IsOccupied check.
/// </summary>
internal sealed class GuardedCycleHandler : StateBehavior
{
    private int maxState;

    public GuardedCycleHandler(int stateCount)
    {
        this.maxState = stateCount - 1;
        if (this.maxState < 0)
        {
            this.maxState = 0;
        }
    }

    public override void Enter(Session session, ActorContext context)
    {
    }

    public override void Exit(Session session, ActorContext context)
    {
    }

    public override void Update(Session session, ActorContext context, int request, bool hasRights)
    {
        if (!hasRights)
        {
            return;
        }
        // A single-state object calls SetActive and keeps its state.
        if (this.maxState == 0)
        {
            context.SetActive(false, true);
            return;
        }
        int current = 0;
        int next = 0;
        try
        {
            current = int.Parse(context.Status);
        }
        catch (Exception)
        {
        }
        if (current <= 0)
        {
            next = 1;
        }
        else if (current >= this.maxState)
        {
            next = 0;
        }
        else
        {
            next = current + 1;
        }
        // Only the move back to 0 is guarded; moving up between states never checks the cells.
        if (next == 0)
        {
            if (context.GetZone().IsOccupied(context.X, context.Y))
            {
                return;
            }
            Dictionary<int, Point3> dictionary = context.GetZone().GetFootprintCells(context.GetDefinition().Length, context.GetDefinition().Width, context.X, context.Y, context.Rotation);
            // A null footprint counts as empty, so only the object's own cell is checked.
            if (dictionary == null)
            {
                dictionary = new Dictionary<int, Point3>();
            }
            foreach (Point3 point in dictionary.Values)
            {
                if (context.GetZone().IsOccupied(point.GetX(), point.GetY()))
                {
                    return;
                }
            }
        }
        context.Status = next.ToString();
        context.BroadcastStatus();
        // MarkAllForUpdate runs only after a change was accepted and saved.
        context.GetZone().MarkAllForUpdate();
    }
}
