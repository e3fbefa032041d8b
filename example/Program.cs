// The start: plays the host's part around the plug-in. The mod loader loads it, a scene loads, the
// loader sets up and the lobby opens, then the game plays one round on Platform Zero: the floor is
// generated, the local player presses the station's controls, minutes of frames pass, the player
// leaves and the next floor tears the station down. What it prints is the plug-in's log and the
// stand-ins' console.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using DunGen;
using DunGen.Graph;
using GameNetcodeStuff;
using LethalLevelLoader;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

int seed = args.Length > 0 ? int.Parse(args[0]) : new System.Random().Next(1, 100000000);
Chainloader.LoadPlugin<PlatformZero.Plugin>();
SceneManager.LoadScene("SampleSceneRelay");

// What the game has when a round begins.
var game = new GameObject("Systems");
var network = game.AddComponent<NetworkManager>();
network.IsListening = network.IsServer = true; network.ConnectedClientsIds.Add(0);
var round = game.AddComponent<RoundManager>();
round.dungeonFlowTypes = new[] { "Level1Flow", "Level2Flow", "Level3Flow" }.Select(name => {
    var flow = ScriptableObject.CreateInstance<DungeonFlow>(); flow.name = name; return new IndoorMapType(flow, 1, null);
}).ToArray();
round.dungeonGenerator = new GameObject("Dungeon").AddComponent<RuntimeDungeon>();
var ship = game.AddComponent<StartOfRound>();
ship.randomMapSeed = seed;
game.AddComponent<TimeOfDay>().timesFulfilledQuota = 1;
game.AddComponent<SoundManager>().musicSource = game.AddComponent<AudioSource>();
var hud = new GameObject("HUD");
hud.AddComponent<HUDManager>();
hud.AddComponent<TextMeshPro>().font = ScriptableObject.CreateInstance<TMP_FontAsset>();
var player = new GameObject("Player").AddComponent<PlayerControllerB>();
game.AddComponent<GameNetworkManager>().localPlayerController = player;
ship.allPlayerScripts = new[] { player };
var moon = ScriptableObject.CreateInstance<SelectableLevel>(); moon.name = "Experimentation";
moon.minScrap = 8; moon.maxScrap = 12;
var general = ScriptableObject.CreateInstance<ItemGroup>();
foreach (var (name, min, max, rarity) in new[] { ("Brass bell", 48, 80, 30), ("Cash register", 80, 160, 10), ("Tea kettle", 28, 44, 60) }) {
    var item = ScriptableObject.CreateInstance<Item>(); item.name = name; item.minValue = min; item.maxValue = max;
    item.spawnPrefab = new GameObject(name); item.spawnPositionTypes.Add(general);
    moon.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = item, rarity = rarity });
}
round.currentLevel = moon;
for (int id = 0; id < 2; id++)
    foreach (bool outside in new[] { true, false }) {
        var entrance = new GameObject((outside ? "Outside " : "Inside ") + (id == 0 ? "main entrance" : "fire exit")).AddComponent<EntranceTeleport>();
        entrance.entranceId = id; entrance.isEntranceToBuilding = outside;
        entrance.transform.position = new Vector3(id * 40, outside ? 0 : -200, 0);
        entrance.entrancePoint = new GameObject("Entrance point").transform;
        entrance.entrancePoint.SetParent(entrance.transform, false);
    }
for (int i = 0; i < 6; i++) {
    new GameObject("Scrap spawn").AddComponent<RandomScrapSpawn>().spawnableItems = general;
    new GameObject("AI node").tag = "AINode";
}
new GameObject("Vent").AddComponent<EnemyVent>().floorNode = new GameObject("Vent floor node").transform;

// The loader's setup, the ship's first frame and the lobby; then the interiors' weights for this moon.
LethalLevelLoader.Plugin.Setup();
foreach (var flow in PatchedContent.ExtendedDungeonFlows) flow.LevelMatchingProperties.levelTags.Add(new StringWithRarity("Vanilla", 100 + 50 * flow.DungeonID));
Frame.Step();
LethalLevelLoader.Plugin.InitializeLobby();
var level = ScriptableObject.CreateInstance<ExtendedLevel>(); level.SelectableLevel = moon; level.ContentTags.Add("Vanilla");
foreach (var entry in DungeonManager.GetValidExtendedDungeonFlows(level, false))
    Console.WriteLine("[Example] interior weight on " + moon.name + ": " + entry.extendedDungeonFlow.DungeonName + " = " + entry.rarity);

// Landing: the loader's roll picked Platform Zero, and the game generates the floor.
round.dungeonGenerator.Generator.DungeonFlow = PatchedContent.CustomExtendedDungeonFlows.First(f => f.DungeonName == "Platform Zero").DungeonFlow;
ship.inShipPhase = false;
round.GenerateNewFloor();
round.FinishGeneratingLevel();
round.GeneratedFloorPostProcessing();
round.SetLevelObjectVariables();
round.SpawnScrapInLevel();
round.SpawnMapObjects();
Console.WriteLine("[Example] main entrance inside: " + round.FindMainEntrancePosition(true, false));
Frame.Step();

// The local player walks to the station's controls and presses each one; the station's signs show
// what each press did.
string Sign(string start) => UnityEngine.Object.FindObjectsOfType<TextMeshPro>().First(t => t.text.StartsWith(start)).text.Replace("\n", " / ");
void Press(string control, string sign = null) {
    var trigger = UnityEngine.Object.FindObjectsOfType<InteractTrigger>().Last(t => t.name.StartsWith(control));
    player.transform.position = trigger.transform.position + Vector3.up * 0.5f;
    player.isInsideFactory = true;
    Console.WriteLine("[Example] pressing " + trigger.name);
    trigger.Interact(player.transform);
    for (int i = 0; i < 30; i++) Frame.Step(0.1f);
    if (sign != null) Console.WriteLine("[Example] sign: " + Sign(sign));
}
Press("Return Service callbox", "RETURN SERVICE");
Press("Old ticket punch", "RETURN SERVICE");
Press("Transit bulkhead");
Press("Inspection request button", "RESETTING");
for (int i = 0; i < 150; i++) Frame.Step(0.1f);

// Some minutes inside the station, so that the server's events come; the departure board shows them.
player.transform.position = round.FindMainEntrancePosition(true, false);
var board = UnityEngine.Object.FindObjectsOfType<TextMeshPro>().First(t => t.text.StartsWith("PLATFORM 0\n"));
for (int i = 0, shown = 0; i < 2400; i++, Frame.Step(0.1f))
    if (board.text.GetHashCode() != shown) { shown = board.text.GetHashCode(); Console.WriteLine("[Example] departure board at " + Time.time.ToString("F0") + " s: " + board.text.Replace("\n", " / ")); }

// The player leaves through a genuine exit, and the next floor tears the station down.
Press("Genuine exit 0");
Console.WriteLine("[Example] player outside: " + !player.isInsideFactory + " at " + player.transform.position);
ship.inShipPhase = true;
round.GenerateNewFloor();
Console.WriteLine("[Example] station torn down: " + (UnityEngine.Object.FindObjectOfType<PlatformZero.Station>() == null) + "; main entrance inside back at " + round.FindMainEntrancePosition(true, false));
