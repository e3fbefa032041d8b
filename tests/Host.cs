// The tests' host: loads the plug-in once per run as the mod loader does (Harmony patches are
// process-wide), keeps the console as the log, and lays out the game's side of a round for each
// test in a fresh scene.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using DunGen;
using DunGen.Graph;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLevelLoader;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformZero.Tests;

/// <summary>
/// Console output goes into one in-memory writer that is never cleared. Mark records its current
/// length and Since returns everything written after it, so a test asserts only on its own output
/// and marks stay valid across tests.
/// </summary>
static class Host {
    static readonly StringWriter console = new();
    static Host() {
        // The console is redirected before the plug-in loads, so its startup output is captured
        // too.
        Console.SetOut(console);
        Chainloader.LoadPlugin<Plugin>();
        SceneManager.LoadScene("SampleSceneRelay");
    }
    internal static string Log => console.ToString();
    internal static int Mark() => console.GetStringBuilder().Length;
    internal static string Since(int mark) => Log.Substring(mark);
    /// <summary>
    /// Steps in fixed increments until the time is covered; the 1e-4 tolerance stops float drift
    /// from adding a step. For example, Frames(0.3f) with step 0.1 takes three steps even though t
    /// sums to just over 0.3.
    /// </summary>
    internal static void Frames(float seconds, float step = 0.1f) { for (float t = 0; t < seconds - 1e-4f; t += step) Frame.Step(step); }
}

/// <summary>The game as a round begins: a host session, the local player in orbit, a scrap moon.</summary>
sealed class World {
    internal readonly RoundManager Round;
    internal readonly StartOfRound Ship;
    internal readonly NetworkManager Network;
    internal readonly PlayerControllerB Player;
    internal readonly SelectableLevel Moon;
    internal readonly ExtendedLevel Level;

    internal World(bool level1 = true) {
        // Reading Host.Log forces Host's static constructor, which loads the plug-in and its
        // scene, to run before this test's scene loads.
        _ = Host.Log;
        SceneManager.LoadScene("Test");
        // Empties LethalLevelLoader's static flow registries, two of them reached by reflection,
        // and the registered interior, so registrations from earlier tests don't carry over.
        PatchedContent.ExtendedDungeonFlows.Clear(); PatchedContent.CustomExtendedDungeonFlows.Clear();
        ((IDictionary)AccessTools.Property(typeof(PatchedContent), "ExtendedDungeonFlowDictionary").GetValue(null)).Clear();
        ((IDictionary)AccessTools.Property(typeof(PatchedContent), "UniqueIdentifiersDictionary").GetValue(null)).Clear();
        InteriorRegistration.Interior = null;
        var game = new GameObject("Systems");
        Network = game.AddComponent<NetworkManager>();
        // Plays the host, listening as server, with client 0 connected.
        Network.IsListening = Network.IsServer = true; Network.ConnectedClientsIds.Add(0);
        Round = game.AddComponent<RoundManager>();
        // level1 chooses the first flow's name; the second flow is always Level2Flow.
        Round.dungeonFlowTypes = new[] { level1 ? "Level1Flow" : "Level4Flow", "Level2Flow" }.Select(name => {
            var flow = ScriptableObject.CreateInstance<DungeonFlow>(); flow.name = name; return new IndoorMapType(flow, 1, null);
        }).ToArray();
        Round.dungeonGenerator = new GameObject("Dungeon").AddComponent<RuntimeDungeon>();
        Ship = game.AddComponent<StartOfRound>();
        // This seed shows up in the build's log line in the floor tests.
        Ship.randomMapSeed = 1977;
        game.AddComponent<TimeOfDay>();
        var hud = new GameObject("HUD");
        hud.AddComponent<HUDManager>();
        hud.AddComponent<TextMeshPro>().font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        Player = new GameObject("Player").AddComponent<PlayerControllerB>();
        game.AddComponent<GameNetworkManager>().localPlayerController = Player;
        Ship.allPlayerScripts = new[] { Player };
        Moon = ScriptableObject.CreateInstance<SelectableLevel>();
        Moon.minScrap = 8; Moon.maxScrap = 12;
        var group = ScriptableObject.CreateInstance<ItemGroup>();
        // Two scrap items as (min value, max value, rarity), sharing one spawn-position group with
        // the scrap spawns below.
        foreach (var (min, max, rarity) in new[] { (48, 80, 30), (28, 44, 60) }) {
            var item = ScriptableObject.CreateInstance<Item>(); item.minValue = min; item.maxValue = max;
            item.spawnPrefab = new GameObject("Scrap prefab"); item.spawnPositionTypes.Add(group);
            Moon.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = item, rarity = rarity });
        }
        Round.currentLevel = Moon;
        Level = ScriptableObject.CreateInstance<ExtendedLevel>(); Level.SelectableLevel = Moon; Level.ContentTags.Add("Vanilla");
        // Four entrances: ids 0 and 1, each with an outside copy at y 0 and an inside copy at y
        // -200, both at x = id × 40. Each entrance point is a child at zero local offset, so it
        // starts at its entrance's position.
        for (int id = 0; id < 2; id++)
            foreach (bool outside in new[] { true, false }) {
                var entrance = new GameObject("Entrance " + id + (outside ? " outside" : " inside")).AddComponent<EntranceTeleport>();
                entrance.entranceId = id; entrance.isEntranceToBuilding = outside;
                entrance.transform.position = new Vector3(id * 40, outside ? 0 : -200, 0);
                entrance.entrancePoint = new GameObject("Entrance point").transform;
                entrance.entrancePoint.SetParent(entrance.transform, false);
            }
        // Three scrap spawns using the items' group and three tagged AI nodes.
        for (int i = 0; i < 3; i++) {
            new GameObject("Scrap spawn " + i).AddComponent<RandomScrapSpawn>().spawnableItems = group;
            new GameObject("AI node " + i).tag = "AINode";
        }
        new GameObject("Vent").AddComponent<EnemyVent>().floorNode = new GameObject("Vent floor node").transform;
    }

    /// <summary>The loader's setup, the ship's first frame and the lobby.</summary>
    internal World Registered() {
        // Loader setup, one frame and lobby initialisation, in that order; it returns this so
        // calls can chain.
        LethalLevelLoader.Plugin.Setup();
        Frame.Step();
        LethalLevelLoader.Plugin.InitializeLobby();
        return this;
    }

    /// <summary>Lands on Platform Zero and builds the station as the game's floor generation does.</summary>
    internal Station Land() {
        Registered();
        // Selects the plug-in's flow and leaves the ship phase before generation, then runs
        // post-processing and one frame. The result is null if nothing was built.
        Round.dungeonGenerator.Generator.DungeonFlow = InteriorRegistration.Interior.DungeonFlow;
        Ship.inShipPhase = false;
        Round.GenerateNewFloor();
        Round.GeneratedFloorPostProcessing();
        Frame.Step();
        return Plugin.Instance.Station;
    }

    /// <summary>
    /// Returns the first trigger found whose name starts with the given text; with several alike,
    /// such as the ticket punches, it picks only one of them.
    /// </summary>
    internal static InteractTrigger Control(string name) => UnityEngine.Object.FindObjectsOfType<InteractTrigger>().First(t => t.name.StartsWith(name));

    /// <summary>The local player walks up to a control, inside the station, and presses [E].</summary>
    internal InteractTrigger Press(string name) {
        var trigger = Control(name);
        // Places the player half a unit above the trigger and marks them inside before
        // interacting.
        Player.transform.position = trigger.transform.position + Vector3.up * 0.5f;
        Player.isInsideFactory = true;
        trigger.Interact(Player.transform);
        return trigger;
    }
}
