/*
 * Checks startup, random helpers, quota picking, direction mapping, buff expiry and the in-memory
 * inventory and guild structures. Only the first case goes through App.Start, and the rest build
 * their objects directly.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class RuleTests
{
    [Fact]
    public void StartReadsTheSettingsBesideTheProgramThenStopsAtStringTable()
    {
        // Start throws partway, after settings and logging are in place but before the database
        // pool exists.
        Assert.Throws<ArgumentNullException>(() => App.Start());
        Assert.Equal("5000", App.GetSettingsManager().Values["connection.check.interval"]);
        Assert.NotNull(App.GetLoggingService());
        Assert.Null(App.GetDbPoolService());
    }

    [Fact]
    public void RandomRangeIncludesBothEnds()
    {
        // App.RandomInt includes its upper bound while DefaultRandom.Next excludes it, and 2000
        // draws make missing any of 0, 1 and 2 very unlikely.
        HashSet<int> seen = new HashSet<int>();
        SampleRandom random = new DefaultRandom();
        for (int i = 0; i < 2000; i++)
        {
            int value = App.RandomInt(0, 2);
            Assert.InRange(value, 0, 2);
            seen.Add(value);
            Assert.InRange(random.Next(0, 2), 0, 1);
        }
        Assert.Equal(3, seen.Count);
    }

    [Fact]
    public void PickRandomSkipsEntriesAtTheirLimit()
    {
        ItemPool pool = new ItemPool();
        Assert.Null(pool.PickRandom());

        // 'full' sits at its limit with 3 and 3, while 'unlimited', with 50 against 0, is still
        // always picked, so a limit of 0 never blocks.
        QuotaCounter full = new QuotaCounter(1u, "full", "a", 3, 3);
        QuotaCounter unlimited = new QuotaCounter(2u, "unlimited", "b", 50, 0);
        pool.Items.Add(full);
        pool.Items.Add(unlimited);
        for (int i = 0; i < 50; i++)
        {
            Assert.Same(unlimited, pool.PickRandom());
        }
        pool.Items.Remove(unlimited);
        // With only the full entry left, PickRandom returns null as it does for an empty pool.
        Assert.Null(pool.PickRandom());
    }

    /// <summary>
    /// Directions go 0 to 7 round from (0,-1) via (1,0), (0,1) and (-1,0), and the same point gives
    /// 0.
    /// </summary>
    [Theory]
    [InlineData(0, -1, 0)]
    [InlineData(1, -1, 1)]
    [InlineData(1, 0, 2)]
    [InlineData(1, 1, 3)]
    [InlineData(0, 1, 4)]
    [InlineData(-1, 1, 5)]
    [InlineData(-1, 0, 6)]
    [InlineData(-1, -1, 7)]
    [InlineData(0, 0, 0)]
    public void DirectionOfTheSecondPointFromTheFirst(int dx, int dy, int direction)
    {
        Assert.Equal(direction, DirectionHelper.GetDirection(5, 5, 5 + dx, 5 + dy));
    }

    [Fact]
    public void TimedBuffExpiresAtNow()
    {
        int now = (int)App.GetTimestamp();
        // A buff ending exactly now already counts as expired.
        Assert.False(new TimedBuff("a", 1, now).IsActive());
        Assert.True(new TimedBuff("a", 1, now + 600).IsActive());
    }

    [Fact]
    public void InventoryListKeepsEntriesInMemory()
    {
        InventoryList list = new InventoryList(3u);
        list.AddEntry("Badge", 0, false);
        list.AddEntry("Star", 5, false);
        // Names match without regard to case, so 'badge' adds no second entry and 'BADGE' sets
        // Badge's value.
        list.AddEntry("badge", 9, false);
        list.SetValue("BADGE", 2);

        Assert.Equal(2, list.CountEntries());
        Assert.Equal(2, list.Find("badge").Value);
        Assert.Null(list.Find("moon"));
        // CountActive counts non-zero values: Badge and Star, then only Badge once Star is 0.
        Assert.Equal(2, list.CountActive());
        list.SetValue("star", 0);
        Assert.Equal(1, list.CountActive());
        Assert.Equal(new byte[] { 67, 101, 0x4A, (byte)'B', (byte)'a', (byte)'d', (byte)'g', (byte)'e', 2, (byte)'S', (byte)'t', (byte)'a', (byte)'r', 2, 0x49, 0x4A, (byte)'B', (byte)'a', (byte)'d', (byte)'g', (byte)'e', 2, 1 }, list.BuildPacket().ToBytes());
    }

    [Fact]
    public void GuildDirectoryCountsMembersPerGuild()
    {
        GuildDirectory directory = new GuildDirectory();
        directory.Guilds.Add(1u, new Guild(1u, "G"));
        directory.Members.Add(10u, new NameRecord(10u, "a", "p", 1u));
        directory.Members.Add(11u, new NameRecord(11u, "b", "p", 2u));
        directory.Members.Add(12u, new NameRecord(12u, "c", "p", 1u));

        // Only members 10 and 12 point at guild 1.
        Assert.Equal(2, directory.CountMembers(1u));
        Assert.Equal(new byte[] { 72, 71, 0x49, 0x49, (byte)'G', 2, 0x4A, 1 }, directory.BuildGuildListPacket().ToBytes());
    }
}
