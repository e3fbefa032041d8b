/*
 * Tests how the plug-in registers its interior with LethalLevelLoader. It copies the Level1Flow
 * template once, logs a failure and retries later if the template is missing, and re-adds the
 * interior to the round's flow array once the ship is in orbit. It also derives the interior's
 * rarity from the other interiors. A stub RuntimeRegistry in the optional Random Interiors
 * namespace counts Scan calls, so a test can see whether the plug-in invoked it.
 */
using System.Collections;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using LethalLevelLoader;
using UnityEngine;
using Xunit;

namespace SampleAuthor.RandomInteriors {
    /// <summary>The optional Random Interiors registry, found by the plug-in by its type name.</summary>
    public static class RuntimeRegistry {
        internal static int Scans;
        public static void Scan(bool force) { Scans++; }
    }
}

namespace PlatformZero.Tests {
public class RegistrationTests {
    /// <summary>
    /// Counts how many slots in the round's flow array hold the interior's own flow; repairs must
    /// keep this at exactly one.
    /// </summary>
    static int Entries(World world) => world.Round.dungeonFlowTypes.Count(t => t.dungeonFlow == InteriorRegistration.Interior.DungeonFlow);

    [Fact]
    public void BeforeSetupRegistersACopyOfLevel1FlowOnce() {
        var world = new World();
        LethalLevelLoader.Plugin.Setup();
        var interior = InteriorRegistration.Interior;
        Assert.Equal("PlatformZeroFlow", interior.DungeonFlow.name);
        // The interior gets its own copy, while slot 0 keeps the original Level1Flow.
        Assert.NotSame(world.Round.dungeonFlowTypes[0].dungeonFlow, interior.DungeonFlow);
        Assert.Equal("Level1Flow", world.Round.dungeonFlowTypes[0].dungeonFlow.name);
        // Each of the three default tags starts at rarity 150.
        Assert.Equal(new[] { "Vanilla 150", "Custom 150", "Modded 150" }, interior.LevelMatchingProperties.levelTags.Select(t => t.Name + " " + t.Rarity));
        // A second Setup keeps the same interior object and leaves exactly one custom flow listed.
        LethalLevelLoader.Plugin.Setup();
        Assert.Same(interior, InteriorRegistration.Interior);
        Assert.Equal(new[] { interior }, PatchedContent.CustomExtendedDungeonFlows);
    }

    [Fact]
    public void WithoutLevel1FlowTheFailureIsLoggedAndALaterCallRegisters() {
        // No flow is named Level1Flow here, so Setup throws, and the exception is logged instead
        // of stopping the other interiors.
        var world = new World(level1: false);
        int mark = Host.Mark();
        LethalLevelLoader.Plugin.Setup();
        Assert.Null(InteriorRegistration.Interior);
        Assert.Contains("registration failed; preserving other interiors. System.InvalidOperationException: Factory template Level1Flow not found.", Host.Since(mark));
        // Renaming slot 0 supplies the missing template, so the next Setup succeeds.
        world.Round.dungeonFlowTypes[0].dungeonFlow.name = "Level1Flow";
        LethalLevelLoader.Plugin.Setup();
        Assert.NotNull(InteriorRegistration.Interior);
    }

    [Fact]
    public void LobbyRepairAddsTheInteriorOnceWithItsIndexAndVerifies() {
        int scans = SampleAuthor.RandomInteriors.RuntimeRegistry.Scans, mark = Host.Mark();
        var world = new World().Registered();
        var interior = InteriorRegistration.Interior;
        Assert.Contains(interior, PatchedContent.ExtendedDungeonFlows);
        // These lookup dictionaries are not public, so they are read by reflection to prove the
        // interior is indexed by both its flow and its unique name.
        Assert.Same(interior, ((IDictionary)AccessTools.Property(typeof(PatchedContent), "ExtendedDungeonFlowDictionary").GetValue(null))[interior.DungeonFlow]);
        Assert.Same(interior, ((IDictionary)AccessTools.Property(typeof(PatchedContent), "UniqueIdentifiersDictionary").GetValue(null))[interior.UniqueIdentificationName]);
        Assert.Equal(1, Entries(world));
        // The World starts with two flows, so the interior lands in slot 2, and the log reports 3
        // interiors in total.
        Assert.Equal(2, interior.DungeonID);
        Assert.Same(interior.DungeonFlow, world.Round.dungeonFlowTypes[interior.DungeonID].dungeonFlow);
        Assert.Contains("registration VERIFIED: PlatformZeroFlow, global DungeonFlow ID 2, 3 total interiors", Host.Since(mark));
        Assert.True(SampleAuthor.RandomInteriors.RuntimeRegistry.Scans > scans);
        // Running lobby initialisation and EnsureRegistered again must not add a second entry.
        LethalLevelLoader.Plugin.InitializeLobby();
        InteriorRegistration.EnsureRegistered();
        Assert.Equal(1, Entries(world));
        Assert.Single(PatchedContent.ExtendedDungeonFlows, interior);
    }

    [Fact]
    public void RepairWaitsForOrbitThenTheRuntimeTickAndStartRepairAgain() {
        var world = new World();
        // Outside the ship phase, the repair is held back and the flow array is not touched.
        world.Ship.inShipPhase = false;
        world.Registered();
        LethalLevelLoader.Plugin.InitializeLobby();
        Assert.Equal(0, Entries(world));
        Assert.DoesNotContain(InteriorRegistration.Interior, PatchedContent.ExtendedDungeonFlows);
        world.Ship.inShipPhase = true;
        // Once the ship is in orbit, a little over a second of frames lets the runtime tick
        // perform the deferred repair.
        Host.Frames(1.1f);
        Assert.Equal(1, Entries(world));
        // A replaced flow array is repaired again, once, by StartOfRound.Start.
        world.Round.dungeonFlowTypes = world.Round.dungeonFlowTypes.Take(2).ToArray();
        AccessTools.Method(typeof(StartOfRound), "Start").Invoke(world.Ship, null);
        AccessTools.Method(typeof(StartOfRound), "Start").Invoke(world.Ship, null);
        Assert.Equal(1, Entries(world));
        Assert.Equal(3, world.Round.dungeonFlowTypes.Length);
    }

    /// <summary>
    /// Reads the rarity that LethalLevelLoader gives the interior for the test level.
    /// </summary>
    static int Weight(World world) => DungeonManager.GetValidExtendedDungeonFlows(world.Level, false).Single(e => e.extendedDungeonFlow == InteriorRegistration.Interior).rarity;

    [Fact]
    public void FairWeightIsTheRoundedAverageOfTheOtherInteriors() {
        var world = new World().Registered();
        // With the other flows at 100 and 301, the average is 200.5, which rounds away from zero
        // to 201.
        PatchedContent.ExtendedDungeonFlows[0].LevelMatchingProperties.levelTags.Add(new StringWithRarity("Vanilla", 100));
        PatchedContent.ExtendedDungeonFlows[1].LevelMatchingProperties.levelTags.Add(new StringWithRarity("Vanilla", 301));
        Assert.Equal(201, Weight(world));
        // A moon whose tags leave the interior out gets it added at the same weight.
        foreach (var flow in PatchedContent.ExtendedDungeonFlows.Take(2)) flow.LevelMatchingProperties.levelTags.Add(new StringWithRarity("Far moon", flow.LevelMatchingProperties.levelTags[0].Rarity));
        world.Level.ContentTags[0] = "Far moon";
        Assert.Equal(201, Weight(world));
    }

    [Fact]
    public void FairWeightLeavesTheListAloneForRandomInteriorsTheSettingOrAMoonWithoutScrap() {
        var world = new World().Registered();
        PatchedContent.ExtendedDungeonFlows[0].LevelMatchingProperties.levelTags.Add(new StringWithRarity("Vanilla", 100));
        // Registering a plug-in under the Random Interiors GUID makes the weight fall back to the
        // default 150.
        Chainloader.PluginInfos["SampleAuthor.RandomInteriors"] = new BepInEx.PluginInfo();
        try { Assert.Equal(150, Weight(world)); } finally { Chainloader.PluginInfos.Remove("SampleAuthor.RandomInteriors"); }
        Plugin.Instance.AdaptiveWeight.Value = false;
        try { Assert.Equal(150, Weight(world)); } finally { Plugin.Instance.AdaptiveWeight.Value = true; }
        // A moon that spawns no scrap also keeps the default 150.
        world.Moon.spawnEnemiesAndScrap = false;
        Assert.Equal(150, Weight(world));
        world.Moon.spawnEnemiesAndScrap = true;
        // Only flow 0 carries a Vanilla tag here, so the average of the other interiors is just
        // 100.
        Assert.Equal(100, Weight(world));
    }
}
}
