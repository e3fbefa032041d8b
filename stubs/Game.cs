// Stand-in for the game the plug-in patches: its global classes (RoundManager, StartOfRound and
// the rest), GameNetcodeStuff's player and the DunGen dungeon generator it ships with. It is a
// plain stand-in, not the game: each singleton is set when its component wakes, the floor methods
// that the plug-in patches are real, never inlined methods, and the scrap spawn rolls its count
// and values as the game's does. Nothing is drawn or networked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DunGen;
using DunGen.Graph;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace DunGen.Graph {
public sealed class DungeonFlow : ScriptableObject { }
}

namespace DunGen {
public sealed class DungeonGenerator { public DungeonFlow DungeonFlow; }
public sealed class RuntimeDungeon : MonoBehaviour { public DungeonGenerator Generator = new(); }
}

namespace GameNetcodeStuff {
public sealed class PlayerControllerB : NetworkBehaviour {
    public ulong actualClientId;
    public bool isPlayerControlled = true, isPlayerDead, isInsideFactory, isInElevator, isInHangarShipRoom;
    /// <summary>
    /// Only the position changes here: withRotation, rot, allowInteractTrigger and enableController
    /// are ignored, whereas the game's method also turns the player to rot when withRotation is
    /// set.
    /// </summary>
    public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0, bool allowInteractTrigger = false, bool enableController = true) {
        transform.position = pos;
        Console.WriteLine("[Game] player " + actualClientId + " teleported to " + pos);
    }
}
}

public sealed class IndoorMapType {
    public DungeonFlow dungeonFlow;
    public float MapTileSize;
    public AudioClip firstTimeAudio;
    public bool restrictBounds;
    public int cullingTileDepth;
    public IndoorMapType(DungeonFlow dungeonFlow, float mapTileSize, AudioClip firstTimeAudio) {
        this.dungeonFlow = dungeonFlow; MapTileSize = mapTileSize; this.firstTimeAudio = firstTimeAudio;
    }
}

public sealed class ItemGroup : ScriptableObject { }

public sealed class Item : ScriptableObject {
    public GameObject spawnPrefab;
    public int minValue, maxValue;
    public List<ItemGroup> spawnPositionTypes = new();
}

public sealed class SpawnableItemWithRarity {
    public Item spawnableItem;
    public int rarity;
}

public sealed class SelectableLevel : ScriptableObject {
    public bool spawnEnemiesAndScrap = true;
    public List<SpawnableItemWithRarity> spawnableScrap = new();
    public int minScrap, maxScrap;
}

public sealed class RandomScrapSpawn : MonoBehaviour {
    public ItemGroup spawnableItems;
    public float itemSpawnRange;
    public bool spawnedItemsCopyPosition;
    public Transform spawnWithParent;
}

public sealed class EnemyVent : MonoBehaviour { public Transform floorNode; }

public class EnemyAI : NetworkBehaviour { public bool isEnemyDead; }

public sealed class InteractEvent : UnityEvent<PlayerControllerB> { }
public sealed class InteractEventFloat : UnityEvent<float> { }

public sealed class InteractTrigger : NetworkBehaviour {
    public bool interactable = true, disableTriggerMesh, oneHandedItemAllowed, twoHandedItemAllowed, holdInteraction, interactCooldown;
    public string hoverTip, disabledHoverTip;
    public Sprite hoverIcon;
    public float cooldownTime;
    public InteractEvent onInteract, onInteractEarly, onInteractEarlyOtherClients, onStopInteract, onCancelAnimation;
    public InteractEventFloat holdingInteractEvent;
    /// <summary>The [E] press: the player's interaction passes the player to onInteract.</summary>
    public void Interact(Transform playerTransform) {
        if (!interactable) return;
        onInteract?.Invoke(playerTransform.GetComponent<PlayerControllerB>());
    }
}

public sealed class EntranceTeleport : NetworkBehaviour {
    public int entranceId;
    public bool isEntranceToBuilding;
    public Transform entrancePoint;
    /// <summary>Takes the local player through to the paired entrance on the other side.</summary>
    public void TeleportPlayer() {
        var other = FindObjectsOfType<EntranceTeleport>().FirstOrDefault(e => e.entranceId == entranceId && e.isEntranceToBuilding != isEntranceToBuilding);
        var player = GameNetworkManager.Instance.localPlayerController;
        if (other == null || player == null) return;
        player.TeleportPlayer(other.entrancePoint.position);
        player.isInsideFactory = isEntranceToBuilding;
    }
}

public sealed class GameNetworkManager : MonoBehaviour {
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;
    void Awake() { Instance = this; }
}

public sealed class HUDManager : MonoBehaviour {
    public static HUDManager Instance { get; private set; }
    void Awake() { Instance = this; }
    /// <summary>
    /// The tip only goes to the console, and isWarning, useSave and prefsKey are ignored, whereas
    /// the game shows it on the HUD and, with useSave, shows it just once per prefsKey.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1") {
        Console.WriteLine("[HUD] " + headerText + ": " + bodyText);
    }
}

public sealed class SoundManager : MonoBehaviour {
    public static SoundManager Instance { get; private set; }
    public AudioSource musicSource;
    void Awake() { Instance = this; }
}

public sealed class TimeOfDay : MonoBehaviour {
    public static TimeOfDay Instance { get; private set; }
    public int timesFulfilledQuota;
    void Awake() { Instance = this; }
}

public sealed class StartOfRound : NetworkBehaviour {
    public static StartOfRound Instance { get; private set; }
    public bool inShipPhase = true, shipIsLeaving;
    public int randomMapSeed;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    void Awake() { Instance = this; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { Console.WriteLine("[Game] ship ready; map seed " + randomMapSeed); }
}

public sealed class RoundManager : NetworkBehaviour {
    public static RoundManager Instance { get; private set; }
    public IndoorMapType[] dungeonFlowTypes = new IndoorMapType[0];
    public AudioClip[] firstTimeDungeonAudios = new AudioClip[0];
    public SelectableLevel currentLevel;
    public RuntimeDungeon dungeonGenerator;
    public float scrapAmountMultiplier = 1, scrapValueMultiplier = 1;
    public int increasedScrapSpawnRateIndex = -1;
    public List<EnemyAI> SpawnedEnemies = new();
    void Awake() { Instance = this; }

    /// <summary>
    /// The empty body means no enemy ever hears the noise, unlike the game, whose method alerts
    /// enemies within range.
    /// </summary>
    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10, float noiseLoudness = 0.5f, int timesPlayedInSameSpot = 0, bool noiseIsInsideClosedShip = false, int noiseID = 0) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateNewFloor() { Console.WriteLine("[Game] generating a new floor"); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishGeneratingLevel() { Console.WriteLine("[Game] level generated"); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GeneratedFloorPostProcessing() { Console.WriteLine("[Game] floor post-processing"); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLevelObjectVariables() { Console.WriteLine("[Game] level object variables set"); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnMapObjects() { Console.WriteLine("[Game] map objects spawned"); }

    /// <summary>The position of the main entrance, inside or outside.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 FindMainEntrancePosition(bool getTeleportPosition = false, bool getOutsideEntrance = false) {
        var main = FindObjectsOfType<EntranceTeleport>().FirstOrDefault(e => e.entranceId == 0 && e.isEntranceToBuilding == getOutsideEntrance);
        if (main == null) return Vector3.zero;
        return getTeleportPosition ? main.entrancePoint.position : main.transform.position;
    }

    /// <summary>
    /// Rolls the piece count from minScrap up to (not including) maxScrap, times the amount
    /// multiplier, and each piece's value from its item's range, times the value multiplier.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel() {
        var random = new System.Random(StartOfRound.Instance.randomMapSeed + 2);
        var scrap = currentLevel.spawnableScrap.Where(e => e.spawnableItem != null && e.rarity > 0).ToList();
        int count = (int)(random.Next(currentLevel.minScrap, currentLevel.maxScrap) * scrapAmountMultiplier);
        var values = new List<int>();
        for (int i = 0; i < count && scrap.Count > 0; i++) {
            int roll = random.Next(scrap.Sum(e => e.rarity)); var pick = scrap[0];
            foreach (var entry in scrap) { pick = entry; if ((roll -= entry.rarity) < 0) break; }
            values.Add((int)(random.Next(pick.spawnableItem.minValue, pick.spawnableItem.maxValue) * scrapValueMultiplier));
        }
        Console.WriteLine("[Game] spawned " + values.Count + " scrap pieces");
        StartCoroutine(waitForScrapToSpawnToSync(new NetworkObjectReference[values.Count], values.ToArray()));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator waitForScrapToSpawnToSync(NetworkObjectReference[] spawnedScrap, int[] allScrapValue) {
        yield return null;
    }
}
