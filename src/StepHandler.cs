/*
 * Updates an object's numeric status by request code when the caller has rights, then broadcasts
 * it; unparsable status text counts as 0.
 */
using System;

internal sealed class StepHandler : StateBehavior
{
    public StepHandler()
    {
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
        int current = 0;
        try
        {
            current = int.Parse(context.Status);
        }
        catch (Exception)
        {
        }
        // Request 0 toggles between -1 and 0: any negative status becomes 0 and any status of 0 or
        // more becomes -1, so 5 goes to -1.
        if (request == 0)
        {
            if (current <= -1)
            {
                current = 0;
            }
            else if (current >= 0)
            {
                current = -1;
            }
        }
        else if (request >= 1)
        {
            // Request 1 steps down without going below 0, and request 2 steps up and wraps from 99
            // to 0; any other code rebroadcasts the status unchanged.
            if (request == 1)
            {
                current--;
                if (current < 0)
                {
                    current = 0;
                }
            }
            else if (request == 2)
            {
                current++;
                if (current >= 100)
                {
                    current = 0;
                }
            }
        }
        context.Status = current.ToString();
        context.BroadcastStatus();
    }
}
