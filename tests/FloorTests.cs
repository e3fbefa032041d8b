/*
 * Exercises the station floor's lifecycle against the game's round flow. Each test builds a World
 * and lands or registers it, then runs the game's floor generation steps. It then checks the
 * station through log text taken after a Host mark, through navigation mesh sampling and through
 * the Plugin.Instance.Station reference. The tests cover a normal build, builds that must not
 * happen, a failed build that rolls back, GenerateNewFloor undoing the build, main-entrance
 * lookups while the station stands, and scrap spawning with and without abundant scrap.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace PlatformZero.Tests;

public class FloorTests {
    /// <summary>
    /// Selects exactly one EntranceTeleport by id and by its isEntranceToBuilding flag, so passing
    /// false picks the inside copy; Single throws when the scene holds none or several, so a
    /// destroyed entrance fails the test right here.
    /// </summary>
    static EntranceTeleport Entrance(int id, bool outside) => UnityEngine.Object.FindObjectsOfType<EntranceTeleport>().Single(e => e.entranceId == id && e.isEntranceToBuilding == outside);
    /// <summary>
    /// A point counts as on the station when the navigation mesh has a point within 0.3 units of it
    /// and that point's height is within 0.05 of Station.Origin.y; a point sampled on a surface at
    /// any other height fails.
    /// </summary>
    static bool OnStation(Vector3 point) => NavMesh.SamplePosition(point, out var hit, 0.3f, NavMesh.AllAreas) && Math.Abs(hit.position.y - Station.Origin.y) < 0.05f;

    [Fact]
    public void PostProcessingBuildsTheSeededStationOnceAndStocksIt() {
        // The mark is taken before the World exists, so the slice covers construction,
        // registration and the whole build.
        int mark = Host.Mark();
        var world = new World();
        var station = world.Land();
        Assert.NotNull(station);
        // The plan is rebuilt from the landed station's seed; the log assertion below requires it
        // to report the same room count as the build.
        var plan = new StationPlan(station.Seed);
        Assert.InRange(plan.Rooms.Length, 40, 48);
        string log = Host.Since(mark);
        Assert.Contains($"Station layout: {plan.Rooms.Length} rooms", log);
        // 1977 is the Ship.randomMapSeed that World sets.
        Assert.Contains("Platform Zero generated; seed 1977. Navigation and exit checks passed.", log);
        // The main inside entrance's point must have been moved exactly onto the station's arrival
        // point.
        Assert.Equal(station.MainArrival, Entrance(0, false).entrancePoint.position);
        Assert.True(OnStation(Entrance(1, false).entrancePoint.position));
        // Every scrap spawn, AI node and the vent floor node must have been moved onto the
        // station's floor.
        Assert.All(UnityEngine.Object.FindObjectsOfType<RandomScrapSpawn>(), s => Assert.True(OnStation(s.transform.position)));
        Assert.All(GameObject.FindGameObjectsWithTag("AINode"), n => Assert.True(OnStation(n.transform.position)));
        Assert.True(OnStation(UnityEngine.Object.FindObjectOfType<EnemyVent>().floorNode.position));
        // Running the game's later level steps after the build must neither replace the station
        // nor add a second one.
        world.Round.SetLevelObjectVariables();
        world.Round.FinishGeneratingLevel();
        Assert.Same(station, Plugin.Instance.Station);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Station>());
    }

    [Fact]
    public void EachRoomsNoticeBoardHangsItsPagesOnTheRoomSide() {
        var station = new World().Land();
        // Gathers world-space vertices of every mesh using the aged-paper material; only the
        // transform's position is added, so vertices are taken as unrotated and unscaled.
        var paper = UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Where(r => r.sharedMaterial.name == "P0 Aged paper")
            .SelectMany(r => r.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => r.transform.position + v)).ToArray();
        foreach (var room in new StationPlan(station.Seed).Rooms) {
            // Expected board point from the room rectangle, e.g. X=10, Width=8, Z=30 gives an
            // offset of (13.57, 2.5, 23.5) from Station.Origin.
            var board = Station.Origin + new Vector3(room.X + room.Width * .5f - .43f, 2.5f, room.Z - 6.5f);
            // Pages belong to this board when they fall in a box of ±0.3 in x, ±0.6 in y and ±0.8
            // in z around the point.
            var pages = paper.Where(p => Math.Abs(p.x - board.x) < .3f && Math.Abs(p.y - board.y) < .6f && Math.Abs(p.z - board.z) < .8f).ToArray();
            Assert.NotEmpty(pages);
            // Every page vertex must lie at a smaller x than the board point, which the test name
            // calls the room side.
            Assert.All(pages, p => Assert.True(p.x < board.x));
        }
    }

    [Fact]
    public void NothingIsBuiltOnAMoonWithoutScrapOrForAnotherInterior() {
        // Registered only sets up the loader; no floor has been generated yet.
        var world = new World().Registered();
        // First pass uses the plug-in's flow on a moon with spawning off; the second uses the
        // game's first flow with spawning on. Neither may build.
        world.Round.dungeonGenerator.Generator.DungeonFlow = InteriorRegistration.Interior.DungeonFlow;
        world.Moon.spawnEnemiesAndScrap = false;
        world.Round.GeneratedFloorPostProcessing();
        world.Moon.spawnEnemiesAndScrap = true;
        world.Round.dungeonGenerator.Generator.DungeonFlow = world.Round.dungeonFlowTypes[0].dungeonFlow;
        world.Round.GeneratedFloorPostProcessing();
        Assert.True(Plugin.Instance.Station == null);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Station>());
    }

    [Fact]
    public void AFailedBuildUndoesItsMovesAndLeavesTheGamesInterior() {
        var world = new World().Registered();
        // Keeps the transform itself, not just a copy of its position, so the rollback can be
        // checked on the same object.
        var main = Entrance(0, false).entrancePoint; var before = main.position;
        // With the second inside entrance's point gone, the build throws a NullReferenceException
        // partway through, as the log assertion expects.
        Entrance(1, false).entrancePoint = null;
        int mark = Host.Mark();
        world.Round.dungeonGenerator.Generator.DungeonFlow = InteriorRegistration.Interior.DungeonFlow;
        world.Round.GeneratedFloorPostProcessing();
        Assert.Contains("Platform Zero generation failed; leaving the original interior available. System.NullReferenceException", Host.Since(mark));
        // The main entrance point was moved before the failure; its restored position shows the
        // moves were undone.
        Assert.Equal(before, main.position);
        Assert.True(Plugin.Instance.Station == null);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Station>());
        // The flow set above is still in place, so the next post-processing runs the build again
        // and fails earlier with no main entrance to find.
        UnityEngine.Object.Destroy(Entrance(0, false).gameObject);
        mark = Host.Mark();
        world.Round.GeneratedFloorPostProcessing();
        Assert.Contains("InvalidOperationException: No original main entrance found.", Host.Since(mark));
    }

    [Fact]
    public void GenerateNewFloorRestoresEverythingMovedAndRemovesTheStation() {
        var world = new World();
        // Snapshot of every transform the build may move, taken before landing: scrap spawns, AI
        // nodes, all four entrance points and the vent floor node.
        Transform[] moved = UnityEngine.Object.FindObjectsOfType<RandomScrapSpawn>().Select(s => s.transform)
            .Concat(GameObject.FindGameObjectsWithTag("AINode").Select(n => n.transform))
            .Concat(UnityEngine.Object.FindObjectsOfType<EntranceTeleport>().Select(e => e.entrancePoint))
            .Append(UnityEngine.Object.FindObjectOfType<EnemyVent>().floorNode).ToArray();
        var before = moved.Select(t => (t.position, t.rotation)).ToArray();
        var arrival = world.Land().MainArrival;
        // World creates three scrap spawns, so Take(3) covers them all; after landing each has
        // spawnedItemsCopyPosition set.
        Assert.All(UnityEngine.Object.FindObjectsOfType<RandomScrapSpawn>().Take(3), s => Assert.True(s.spawnedItemsCopyPosition));
        world.Round.GenerateNewFloor();
        Assert.Equal(before, moved.Select(t => (t.position, t.rotation)).ToArray());
        Assert.All(UnityEngine.Object.FindObjectsOfType<RandomScrapSpawn>(), s => Assert.False(s.spawnedItemsCopyPosition));
        Assert.True(Plugin.Instance.Station == null);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Station>());
        // With the station gone, no navigation mesh lies within 2 units of the former arrival
        // point.
        Assert.False(NavMesh.SamplePosition(arrival, out _, 2, NavMesh.AllAreas));
    }

    [Fact]
    public void TheMainEntranceIsTheStationsArrivalAndMapObjectsAreSkippedWhileItStands() {
        var world = new World();
        int mark = Host.Mark();
        // Before landing, the game's own map-object spawning runs and logs; while the station
        // stands it must not.
        world.Round.SpawnMapObjects();
        Assert.Contains("[Game] map objects spawned", Host.Since(mark));
        var station = world.Land();
        mark = Host.Mark();
        world.Round.SpawnMapObjects();
        Assert.DoesNotContain("map objects spawned", Host.Since(mark));
        // The second argument picks the outside entrance when true; inside, the lookup answers
        // with the station's arrival until the floor is regenerated.
        Assert.Equal(station.MainArrival, world.Round.FindMainEntrancePosition(false, false));
        Assert.Equal(Entrance(0, true).transform.position, world.Round.FindMainEntrancePosition(false, true));
        world.Round.GenerateNewFloor();
        Assert.Equal(Entrance(0, false).transform.position, world.Round.FindMainEntrancePosition(false, false));
    }

    [Fact]
    public void AbundantScrapRequestsTheTargetCountRestoresTheLevelAndReportsOnce() {
        var world = new World();
        // Set before landing; it appears as quotas=2 in the abundant-scrap log line.
        UnityEngine.Object.FindObjectOfType<TimeOfDay>().timesFulfilledQuota = 2;
        var station = world.Land();
        int mark = Host.Mark();
        // Spawning twice checks that the request repeats while the initial-scrap report appears
        // only once.
        world.Round.SpawnScrapInLevel();
        world.Round.SpawnScrapInLevel();
        string log = Host.Since(mark);
        // Expected value is computed from World's two items: values 48–80 and 28–44, rarities 30
        // and 60.
        double expected = LootBudget.ExpectedValue(new[] { 48, 28 }, new[] { 80, 44 }, new[] { 30, 60 }, 1);
        // The piece count is derived with the same helpers from the station's seed and 2 fulfilled
        // quotas, not written as a literal.
        int count = LootBudget.PieceCount(LootBudget.Target(station.Seed), expected, 2);
        Assert.Contains($"abundant scrap: requesting {count} pieces; estimated normal value={expected:F1}; quotas=2.", log);
        Assert.Contains($"[Game] spawned {count} scrap pieces", log);
        Assert.Single(log.Split('\n'), l => l.Contains("Platform Zero initial scrap: " + count + " normal-value pieces"));
        // After spawning, the moon's 8–12 scrap range and a multiplier of 1 must be back as World
        // set them.
        Assert.Equal((8, 12, 1f), (world.Moon.minScrap, world.Moon.maxScrap, world.Round.scrapAmountMultiplier));
    }

    [Fact]
    public void WithoutAbundantScrapTheMultiplierCarriesTheProgressionAndSpawningErrorsStillRestore() {
        var world = new World();
        UnityEngine.Object.FindObjectOfType<TimeOfDay>().timesFulfilledQuota = 2;
        world.Land();
        // These values are set after landing, so they are the ones that must come back after the
        // failing spawn below.
        world.Moon.minScrap = 10; world.Moon.maxScrap = 11; world.Round.scrapAmountMultiplier = 2;
        Plugin.Instance.AbundantScrap.Value = false;
        try {
            int mark = Host.Mark();
            world.Round.SpawnScrapInLevel();
            // The expected 22 equals the maxScrap of 11 times the multiplier of 2 set above.
            Assert.Contains("[Game] spawned 22 scrap pieces", Host.Since(mark));
            Assert.Equal(2f, world.Round.scrapAmountMultiplier);
        } finally { Plugin.Instance.AbundantScrap.Value = true; }
        // With every item's maxValue at 0, the abundant path throws ArgumentOutOfRangeException;
        // the next assertion checks that the range and multiplier are still restored after the
        // throw.
        world.Moon.spawnableScrap.ForEach(e => e.spawnableItem.maxValue = 0);
        Assert.Throws<ArgumentOutOfRangeException>(world.Round.SpawnScrapInLevel);
        Assert.Equal((10, 11, 2f), (world.Moon.minScrap, world.Moon.maxScrap, world.Round.scrapAmountMultiplier));
    }
}
