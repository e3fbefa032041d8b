// The pure rules the jobs rest on: the station plan, the loot budget, the wire protocol, the
// return service and the gallery rolls. No host or scene is needed.
using System;
using System.Linq;
using Xunit;

namespace PlatformZero.Tests;

public class RulesTests {
    /// <summary>
    /// Flattens every room and link field into one string, so two plans can be compared whole.
    /// </summary>
    static string Print(StationPlan plan) =>
        string.Join(";", plan.Rooms.Select(r => $"{r.Kind},{r.CellX},{r.CellZ},{r.X},{r.Z},{r.Width},{r.Depth},{r.Height},{r.Shape},{r.Variant},{r.Ticket},{r.Trap}"))
        + "|" + string.Join(";", plan.Links.Select(l => $"{l.A},{l.B},{l.Width},{l.Style}"));

    [Fact]
    public void PlansReachEveryRoomAndRouteHomeOneHopAtATime() {
        // Covers 300 seeds, negative ones included.
        for (int seed = -50; seed < 250; seed++) {
            var plan = new StationPlan(seed);
            int count = plan.Rooms.Length;
            Assert.InRange(count, 40, 48);
            // Each room has a distinct kind.
            Assert.Equal(count, plan.Rooms.Select(r => r.Kind).Distinct().Count());
            Assert.True(plan.Rooms[0].X == 0 && plan.Rooms[0].Z == 0);
            Assert.Equal(0, plan.Distances[0]);
            // No distance is -1, so every room is reachable from room 0.
            Assert.DoesNotContain(-1, plan.Distances);
            // Linked rooms differ in distance by at most one, as a breadth-first layering
            // requires.
            Assert.All(plan.Links, l => Assert.InRange(Math.Abs(plan.Distances[l.A] - plan.Distances[l.B]), 0, 1));
            for (int room = 0; room < count; room++) {
                // Every room except the start has a linked neighbour exactly one step closer to
                // room 0.
                if (room > 0) Assert.Contains(Enumerable.Range(0, count), n => plan.Connected(room, n) && plan.Distances[n] == plan.Distances[room] - 1);
                var route = plan.ReturnRoute(room);
                Assert.Equal(room, route[0]);
                Assert.Equal(0, route[^1]);
                // A route from a room at distance 3 lists 4 rooms, each one step closer than the
                // last.
                Assert.Equal(plan.Distances[room] + 1, route.Length);
                for (int step = 1; step < route.Length; step++) {
                    Assert.True(plan.Connected(route[step - 1], route[step]));
                    Assert.Equal(plan.Distances[route[step - 1]] - 1, plan.Distances[route[step]]);
                }
            }
            // An index outside 0..count-1 yields an empty route.
            Assert.Empty(plan.ReturnRoute(-1));
            Assert.Empty(plan.ReturnRoute(count));
            // Exactly one room holds each of the tickets 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, plan.Rooms.Where(r => r.Ticket >= 0).Select(r => r.Ticket).OrderBy(t => t));
            // Trap count is max(2, count / 3); for example, 40 rooms give 13 traps and 48 rooms
            // give 16.
            Assert.Equal(Math.Max(2, count / 3), plan.Rooms.Count(r => r.Trap));
        }
    }

    [Fact]
    public void SameSeedGivesSamePlanAndOtherSeedsOthers() {
        var prints = Enumerable.Range(0, 50).Select(seed => Print(new StationPlan(seed))).ToArray();
        for (int seed = 0; seed < 50; seed++) Assert.Equal(prints[seed], Print(new StationPlan(seed)));
        // Fifty seeds must give fifty different plans.
        Assert.Equal(50, prints.Distinct().Count());
    }

    [Fact]
    public void LootTargetSpansBothEndsOf4500To5500() {
        // Across 20000 seeds, both bounds, 4500 and 5500, must actually be reached.
        var targets = Enumerable.Range(0, 20000).Select(LootBudget.Target).ToArray();
        Assert.Equal(4500, targets.Min());
        Assert.Equal(5500, targets.Max());
        Assert.Equal(LootBudget.Target(77), LootBudget.Target(77));
    }

    [Fact]
    public void PieceCountClampsThenScalesWithProgressionAndFallsBackOnBadMeans() {
        // 5000 / 35.2 is 142.04, giving 142 pieces with no progression.
        Assert.Equal(142, LootBudget.PieceCount(5000, 35.2, 0));
        // A budget of 5000 / 1000 = 5 is raised to the floor of 40, and 5000 / 1 is cut to the
        // ceiling of 180.
        Assert.Equal(40, LootBudget.PieceCount(5000, 1000, 0));
        Assert.Equal(180, LootBudget.PieceCount(5000, 1, 0));
        // Five quotas scale by 1.25, so 40 becomes 50 and 180 becomes 225; twelve quotas scale no
        // further.
        Assert.Equal(50, LootBudget.PieceCount(5000, 1000, 5));
        Assert.Equal(225, LootBudget.PieceCount(5000, 1, 5));
        Assert.Equal(225, LootBudget.PieceCount(5000, 1, 12));
        // 5000 / 50 = 100, scaled by 1.1 for two quotas, gives 110.
        Assert.Equal(110, LootBudget.PieceCount(5000, 50, 2));
        // Any mean that is not finite or is below 1 gives the fallback of 100.
        foreach (double mean in new[] { double.NaN, double.PositiveInfinity, double.NegativeInfinity, 0.99, 0, -40 })
            Assert.Equal(100, LootBudget.PieceCount(5000, mean, -1));
    }

    [Fact]
    public void ExpectedValueWeighsTruncatedRollMeansAndSkipsUnusableItems() {
        Assert.Equal(14, LootBudget.ExpectedValue([10], [20], [1], 1), 9);
        Assert.Equal(5.3, LootBudget.ExpectedValue([10], [20], [1], 0.4), 9);
        Assert.Equal(29.5, LootBudget.ExpectedValue([30], [30], [4], 1), 9);
        double mixed = (63 * 30 + 35 * 60) / 90.0;
        Assert.Equal(mixed, LootBudget.ExpectedValue([48, 28], [80, 44], [30, 60], 1), 9);
        // Items with a zero or negative weight are skipped, so the extra items do not change the
        // mixed result.
        Assert.Equal(mixed, LootBudget.ExpectedValue([48, 1000, 28, 500], [80, 2000, 44, 100], [30, 0, 60, 5], 1), 9);
        Assert.Equal(mixed, LootBudget.ExpectedValue([48, 28, 900], [80, 44, 990], [30, 60, -7], 1), 9);
        // Mismatched array lengths, a null array, or a zero total weight all return the fallback
        // of 50.
        Assert.Equal(50, LootBudget.ExpectedValue([10, 20], [20], [1, 1], 1));
        Assert.Equal(50, LootBudget.ExpectedValue([10], [20], [1, 1], 1));
        Assert.Equal(50, LootBudget.ExpectedValue(null, [20], [1], 1));
        Assert.Equal(50, LootBudget.ExpectedValue([10], [20], [0], 1));
        // A single item whose range is 1 to 1 also returns 50.
        Assert.Equal(50, LootBudget.ExpectedValue([1], [1], [1], 1));
    }

    [Fact]
    public void FairWeightAveragesPositivesRoundingAwayAndLootFactorClamps() {
        // With no positive weights, the result is the default 150.
        Assert.Equal(150, StationPlan.FairWeight([]));
        Assert.Equal(150, StationPlan.FairWeight([0, -5]));
        // Only positive weights count: 1 and 2 average 1.5, which rounds away to 2; 2 and 3 give
        // 2.5, which rounds to 3.
        Assert.Equal(2, StationPlan.FairWeight([1, 2]));
        Assert.Equal(3, StationPlan.FairWeight([2, 3, 0, -100]));
        // 601 / 3 is 200.33, giving 200.
        Assert.Equal(200, StationPlan.FairWeight([100, 200, 301]));
        Assert.Equal(1, StationPlan.FairWeight([1, 1, -9]));
        // The loot factor is 1 for zero or negative quotas, 1.1 at two quotas, and reaches its cap
        // of 1.25 by five.
        foreach (var (quotas, factor) in new[] { (-3, 1f), (0, 1f), (2, 1.1f), (5, 1.25f), (40, 1.25f) })
            Assert.Equal(factor, StationPlan.LootFactor(quotas), 5);
    }

    [Fact]
    public void ProtocolReadsOnlyTheRequestAndEventLayouts() {
        // An 8-byte request carries only seed and id, so kind and player read back as 0.
        var request = Protocol.Request(-7, 41);
        Assert.Equal(8, request.Length);
        Assert.True(Protocol.Read(request, out int seed, out int kind, out int id, out ulong player));
        Assert.Equal((-7, 0, 41, 0ul), (seed, kind, id, player));
        // A 20-byte event carries all four fields, and the extreme values survive the round trip.
        var message = Protocol.Event(int.MaxValue, 3, -2, ulong.MaxValue - 5);
        Assert.Equal(20, message.Length);
        Assert.True(Protocol.Read(message, out seed, out kind, out id, out player));
        Assert.Equal((int.MaxValue, 3, -2, ulong.MaxValue - 5), (seed, kind, id, player));
        // Any other length is rejected, and all outputs are reset to zero.
        foreach (int length in new[] { 0, 4, 7, 9, 12, 16, 19, 21, 28 }) {
            Assert.False(Protocol.Read(Enumerable.Repeat((byte)1, length).ToArray(), out seed, out kind, out id, out player));
            Assert.Equal((0, 0, 0, 0ul), (seed, kind, id, player));
        }
        Assert.False(Protocol.Read(null, out _, out _, out _, out _));
    }

    [Fact]
    public void ReturnServiceSpendsChargesExpiresAndWaitsForRecharge() {
        // A new state has 3 charges, and a room must lie in 0..count-1 before a service can start.
        var state = new ReturnServiceState();
        Assert.False(state.Start(-1, 40, 0));
        Assert.False(state.Start(40, 40, 0));
        Assert.Equal(3, state.Charges);
        Assert.True(state.Start(39, 40, 100));
        // Starting at time 100 spends one charge, expires at 160 and is ready again at 190.
        Assert.Equal((2, 39, 160.0, 190.0), (state.Charges, state.ActiveRoom, state.Expires, state.ReadyAt));
        // A second start fails while one is active and before the ready time.
        Assert.False(state.Start(5, 40, 101));
        Assert.False(state.Expired(159.9));
        // Expiry counts from the exact expiry time onward, and a stopped service never reports
        // expired.
        Assert.True(state.Expired(160));
        state.Stop();
        Assert.False(state.Expired(500));
        Assert.False(state.Start(5, 40, 189.9));
        // The ready time is inclusive: 189.9 fails and 190 succeeds.
        Assert.True(state.Start(5, 40, 190));
        state.Stop();
        Assert.True(state.Start(0, 40, 280));
        state.Stop();
        Assert.Equal(0, state.Charges);
        // With no charges left, Start fails at any time.
        Assert.False(state.Start(0, 40, 1000));
    }

    [Fact]
    public void RedeemCountsEachReturnTicketOnceUpToThreeCharges() {
        var state = new ReturnServiceState { Charges = 0 };
        // Only tickets 100 to 102 count, and 100 counts once even when repeated.
        foreach (int ticket in new[] { 99, 103, 0, -100, 100, 100 }) state.Redeem(ticket);
        Assert.Equal(1, state.Charges);
        state.Charges = 2;
        state.Redeem(101);
        // Charges stop at 3.
        state.Redeem(102);
        Assert.Equal(3, state.Charges);
        state.Charges = 0;
        // Tickets already redeemed by this state count for nothing after the charges are reset.
        foreach (int ticket in new[] { 100, 101, 102 }) state.Redeem(ticket);
        Assert.Equal(0, state.Charges);
    }

    [Fact]
    public void GalleryRollsRepeatPerRoomWithAboutHalfPicturedAndRareMasterpieces() {
        int rolls = 0, pictures = 0, ones = 0, masterpieces = 0;
        // 200 seeds times 1000 rooms give 200000 rolls; -1 means no photograph.
        for (int seed = -100; seed < 100; seed++)
            for (int room = 0; room < 1000; room++) {
                int photograph = GalleryPlan.Photograph(seed, room);
                Assert.Equal(photograph, GalleryPlan.Photograph(seed, room));
                Assert.InRange(photograph, -1, 1);
                bool masterpiece = GalleryPlan.IsMasterpiece(seed, room);
                Assert.Equal(masterpiece, GalleryPlan.IsMasterpiece(seed, room));
                rolls++; if (photograph >= 0) pictures++; if (photograph == 1) ones++; if (masterpiece) masterpieces++;
            }
        // About 55% of rooms get a photograph, split roughly evenly between 0 and 1.
        Assert.InRange(pictures / (double)rolls, 0.53, 0.57);
        Assert.InRange(ones / (double)pictures, 0.47, 0.53);
        // Between 140 and 260 masterpieces in 200000 rolls, about one in a thousand.
        Assert.InRange(masterpieces, 140, 260);
    }
}
