/*
 * Advances an object's numeric status one step per authorised update, from 1 up to the highest
 * state and then back to 0, and broadcasts the new value.
 */
using System;


internal sealed class LimitedCycleHandler : StateBehavior
{
    private int maxState;

    public LimitedCycleHandler(int stateCount)
    {
        // stateCount 3 gives maxState 2; zero or negative counts clamp to 0, which makes Update do
        // nothing.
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
        if (this.maxState == 0)
        {
            return;
        }
        int current = 0;
        int next = 0;
        // Unparsable status text counts as 0; with maxState 2 statuses run 0, 1, 2, 0, and any
        // value above 2 also drops to 0.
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
        context.Status = next.ToString();
        context.BroadcastStatus();
    }
}
