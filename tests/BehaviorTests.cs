/*
 * Drives state handlers through one Update with a null first argument and checks the Status string
 * left in an ActorContext. Each case builds a fresh zone on a 10 by 10 map, and the guarded case
 * places bot units in zone.Units to take cells.
 */
using Xunit;

public class BehaviorTests
{
    private static Zone MakeZone()
    {
        return new Zone(7u, "zone", "", "", 0, "", 0, 10, false, "", false, false, 0, 0, "", new ZoneMap(10, 10), 0, false, false, false);
    }

    private static ActorContext MakeContext(Zone zone, string status)
    {
        ItemTemplate definition = new ItemTemplate(1u, 0, "", "", "", 1, 2, 0.0, true, false, false, false, false, false, false, false, "", 0, "1");
        return new ActorContext(1u, definition, zone, 3, 3, 0, status);
    }

    private static UnitState AddBot(Zone zone, uint id, int x, int y)
    {
        UnitState bot = new UnitState(id, zone.Id, (int)id);
        bot.Profile = new BotProfile("bot", "", "", "", false, "", 0, 0, 0, 0, null, null);
        bot.PosX = x;
        bot.PosY = y;
        zone.Units.Add(id, bot);
        return bot;
    }

    private static string Run(StateBehavior behavior, string status, int request, bool hasRights)
    {
        ActorContext context = MakeContext(MakeZone(), status);
        behavior.Update(null, context, request, hasRights);
        return context.Status;
    }

    /// <summary>
    /// With three states the status runs 0 to 1 to 2 and back to 0, and a non-numeric status counts
    /// as 0.
    /// </summary>
    [Theory]
    [InlineData("0", "1")]
    [InlineData("1", "2")]
    [InlineData("2", "0")]
    [InlineData("x", "1")]
    public void LimitedCycleStepsThroughItsStates(string status, string next)
    {
        Assert.Equal(next, Run(new LimitedCycleHandler(3), status, 0, true));
    }

    [Fact]
    public void LimitedCycleLeavesStateWithoutRightsOrWithOneState()
    {
        // Without rights, or with one state, the status is left as it was, even when it can't be
        // parsed.
        Assert.Equal("1", Run(new LimitedCycleHandler(3), "1", 0, false));
        Assert.Equal("x", Run(new LimitedCycleHandler(1), "x", 0, true));
    }

    /// <summary>
    /// Request 0 switches to -1 (or from -1 to 0), 1 steps down but not below 0, and 2 steps up
    /// with 99 going back to 0. A bad status with an unknown request gives 0.
    /// </summary>
    [Theory]
    [InlineData("5", 0, "-1")]
    [InlineData("-1", 0, "0")]
    [InlineData("3", 1, "2")]
    [InlineData("0", 1, "0")]
    [InlineData("4", 2, "5")]
    [InlineData("99", 2, "0")]
    [InlineData("abc", 7, "0")]
    public void StepHandlerTogglesAndSteps(string status, int request, string next)
    {
        Assert.Equal(next, Run(new StepHandler(), status, request, true));
    }

    [Fact]
    public void StepHandlerNeedsRights()
    {
        Assert.Equal("4", Run(new StepHandler(), "4", 2, false));
    }

    [Fact]
    public void GuardedCycleRefusesReturnToZeroWhileItsCellsAreTaken()
    {
        Zone zone = MakeZone();
        ActorContext context = MakeContext(zone, "1");
        UnitState bot = AddBot(zone, 20u, 4, 3);
        GuardedCycleHandler handler = new GuardedCycleHandler(2);

        // A bot at (4,3), and then one at (3,3), blocks the return from 1 to 0, and only with the
        // bot at (8,3) does it pass.
        handler.Update(null, context, 0, true);
        Assert.Equal("1", context.Status);

        bot.PosX = 3;
        handler.Update(null, context, 0, true);
        Assert.Equal("1", context.Status);

        bot.PosX = 8;
        handler.Update(null, context, 0, true);
        Assert.Equal("0", context.Status);

        // Moving from 0 to 1 goes ahead even with the bot back on (3,3).
        bot.PosX = 3;
        handler.Update(null, context, 0, true);
        Assert.Equal("1", context.Status);
    }

    [Fact]
    public void GuardedCycleWithOneStateKeepsItsState()
    {
        ActorContext context = MakeContext(MakeZone(), "0");
        context.IsActive = true;

        // A single-state handler clears IsActive but keeps the status.
        new GuardedCycleHandler(1).Update(null, context, 0, true);

        Assert.False(context.IsActive);
        Assert.Equal("0", context.Status);
        Assert.Equal("0", Run(new GuardedCycleHandler(2), "0", 0, false));
    }
}
