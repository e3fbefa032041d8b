/*
 * Registers a plugin that binds its settings, applies Harmony patches and attaches one persistent
 * runtime object on the first scene load. That object's per-frame tick re-checks interior
 * registration once a second and rebinds named network messages whenever the NetworkManager or its
 * messaging manager changes. RoundManager patches clear the station when a floor begins and build
 * it later in generation; while a station exists, generic map objects are skipped and the inside
 * main entrance resolves to the station's arrival point. Scrap spawning is retuned to reach a
 * seeded credit target, and the original level counts and multiplier are restored afterwards.
 * Clients send 8-byte requests to the server, which applies each event and relays it to the others
 * as 20 bytes; both message kinds carry the station seed so that messages about another floor are
 * dropped.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using DunGen;
using LethalLevelLoader;
using Unity.AI.Navigation;
using Unity.Netcode;
using Unity.Collections;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace PlatformZero {
[BepInPlugin(Id, "Platform Zero", Version)]
[BepInDependency("imabatby.lethallevelloader", "1.7.13")]
public sealed class Plugin : BaseUnityPlugin {
    public const string Id = "local.platformzero";
    public const string Version = "0.11.0";
    /// <summary>
    /// Shared runtime state, created in Awake before the patches are installed, so every patch and
    /// the driver can read it.
    /// </summary>
    internal static RuntimeState Instance;
    internal static ManualLogSource Log;

    private void Awake() {
        Instance = new RuntimeState();
        Log = Logger;
        Instance.AdaptiveWeight = Config.Bind("Selection", "Adaptive fair weight", true,
        "Without Random Interiors, give Platform Zero the average positive weight of the other eligible interiors on each moon. Disable to use LethalLevelLoader manual weights/exclusions. Random Interiors always keeps control when installed.");
        Instance.ProgressionLoot = Config.Bind("Loot", "Progression bonus", true,
        "Host setting: +5% scrap count per completed quota, capped at +25%, on Platform Zero only. Extra pieces retain normal values, so total value also rises.");
        Instance.AbundantScrap = Config.Bind("Loot", "Abundant normal-value scrap", true,
        "Host setting: estimate enough normal-value scrap pieces for about 5000 credits before progression. Changes quantity only; 40-180 base pieces, up to 225 with progression. Native value rolls remain untouched. Disable to use the moon/mod count.");
        Instance.AmbientVolume = Config.Bind("Audio", "Ambient soundtrack volume", 0.16f,
        new ConfigDescription("Local ambient music volume inside Platform Zero. Set to 0 to mute. Fades out outside the station; master game audio still applies.",
        new AcceptableValueRange<float>(0f, 0.5f)));
        // Id doubles as the Harmony owner id, which the patch count on the next diagnostic line
        // filters on.
        var patches = new Harmony(Id);
        patches.PatchAll(typeof(Plugin).Assembly);
        InteriorRegistration.Subscribe();
        Logger.LogInfo("P0 DIAGNOSTIC assemblies: plugin=" + typeof(Plugin).Assembly.Location +
            "; loader=" + typeof(LethalLevelLoader.Plugin).Assembly.Location +
            "; game=" + typeof(RoundManager).Assembly.Location);
        // Counts only patched methods whose patch info lists this plugin's Id among its owners, so
        // other mods' patches are excluded.
        var owned = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m)?.Owners.Contains(Id) == true);
        Logger.LogInfo("P0 DIAGNOSTIC installed Harmony patches=" + owned +
            "; enabled=" + enabled + "; active=" + gameObject.activeInHierarchy);
        // The handler runs on every scene load, but AttachRuntime creates a driver only when none
        // exists.
        SceneManager.sceneLoaded += AttachRuntime;
        Logger.LogInfo("Platform Zero " + Version + ": 40-48 rooms, surreal chambers, registered interior selection and abundant normal-value scrap near 5000 credits. All players need this version.");
    }

    private static void AttachRuntime(Scene scene, LoadSceneMode mode) {
        // Current is cleared in RuntimeDriver.OnDestroy, so if the host object is ever destroyed,
        // the next scene load builds a new one.
        if (RuntimeDriver.Current != null) return;
        var host = new GameObject("Platform Zero Runtime");
        // Keeps the driver, and therefore the per-frame Tick, alive across scene changes.
        DontDestroyOnLoad(host);
        host.AddComponent<RuntimeDriver>();
        Log.LogInfo("Platform Zero persistent runtime attached: " + scene.name);
    }
}

/// <summary>
/// Per-frame pump: Awake records itself as Current, and Update forwards to RuntimeState.Tick.
/// </summary>
public sealed class RuntimeDriver : MonoBehaviour {
    internal static RuntimeDriver Current;
    void Awake() { Current = this; }
    void Update() { Plugin.Instance.Tick(); }
    void OnDestroy() { if (Current == this) Current = null; }
}

internal sealed class RuntimeState {
    internal Station Station;
    internal ConfigEntry<bool> AdaptiveWeight;
    internal ConfigEntry<bool> ProgressionLoot;
    internal ConfigEntry<bool> AbundantScrap;
    internal ConfigEntry<float> AmbientVolume;
    NetworkManager network;
    CustomMessagingManager messaging;
    const string RequestMessage = "local.platformzero.request.v11";
    const string EventMessage = "local.platformzero.event.v11";
    /// <summary>
    /// Next unscaled time at which registration is polled again.
    /// </summary>
    float nextRegistrationCheck;

    internal void Tick() {
        // Unscaled time keeps the one-second poll running even while the time scale is zero.
        if (Time.unscaledTime >= nextRegistrationCheck) {
            nextRegistrationCheck = Time.unscaledTime + 1f;
            InteriorRegistration.PollCalls++;
            InteriorRegistration.EnsureRegistered();
        }
        // Runs every frame so that handlers follow host or client restarts without waiting for the
        // one-second poll.
        BindMessaging();
    }

    void BindMessaging() {
        var current = NetworkManager.Singleton;
        // A manager that is not listening counts as null, which unbinds the handlers when the
        // session stops.
        var manager = current != null && current.IsListening ? current.CustomMessagingManager : null;
        // Rebinds only when either reference changed; the old handlers are removed first so a name
        // is never registered twice on the old manager.
        if (current != network || !ReferenceEquals(manager, messaging)) {
            Unregister();
            network = current;
            messaging = manager;
            if (messaging != null) {
                messaging.RegisterNamedMessageHandler(RequestMessage, ReceiveRequest);
                messaging.RegisterNamedMessageHandler(EventMessage, ReceiveEvent);
                Plugin.Log.LogInfo("Station interaction messages bound for client " + network.LocalClientId);
            }
        }
    }

    void Unregister() {
        if (messaging != null) {
            messaging.UnregisterNamedMessageHandler(RequestMessage);
            messaging.UnregisterNamedMessageHandler(EventMessage);
        }
        messaging = null; network = null;
    }

    internal void Clear() {
        if (Station != null) { Station.Restore(); UnityEngine.Object.Destroy(Station.gameObject); }
        Station = null;
    }

    /// <summary>
    /// Both build hooks call this, and the Station check makes the later call return early, so one
    /// station is built per floor. On an exception, the partial station is restored and destroyed
    /// and Station stays null, so the game continues with its own interior.
    /// </summary>
    internal void Build(RoundManager round) {
        if (Station != null || !InteriorRegistration.Selected(round)) return;
        var host = new GameObject("Platform Zero — Last Service");
        var station = host.AddComponent<Station>();
        try {
            station.Build(round);
            Station = station;
            Plugin.Log.LogInfo("Platform Zero generated; seed " + station.Seed + ". Navigation and exit checks passed.");
        } catch (Exception error) {
            station.Restore();
            UnityEngine.Object.Destroy(host);
            Plugin.Log.LogError("Platform Zero generation failed; leaving the original interior available. " + error);
        }
    }

    internal void Request(int id) {
        BindMessaging();
        if (Station == null || messaging == null) return;
        // The host handles its own requests directly; a remote client serializes seed and id as 8
        // bytes and sends them only to the server.
        if (network.IsServer) Station.HandleRequest(network.LocalClientId, id);
        else using (var writer = new FastBufferWriter(8, Allocator.Temp))
            {
                writer.WriteBytesSafe(Protocol.Request(Station.Seed, id));
                messaging.SendNamedMessage(RequestMessage, NetworkManager.ServerClientId, writer,
                    NetworkDelivery.ReliableSequenced);
                Plugin.Log.LogDebug("Station request sent: client=" + network.LocalClientId + "; id=" + id + "; seed=" + Station.Seed);
            }
    }

    void ReceiveRequest(ulong sender, FastBufferReader reader) {
        // Only the server acts, and only when exactly 8 unread bytes remain, the size
        // Protocol.Request produces.
        if (network == null || !network.IsServer || Station == null ||
            reader.Length - reader.Position != 8) return;
        byte[] data = new byte[8];
        reader.ReadBytesSafe(ref data, 8);
        // A seed mismatch means the request was made against a different generated station, so it
        // is ignored.
        if (Protocol.Read(data, out int seed, out int _, out int id, out ulong _) && seed == Station.Seed)
        {
            Plugin.Log.LogDebug("Station request received: client=" + sender + "; id=" + id);
            Station.HandleRequest(sender, id);
        }
    }

    /// <summary>
    /// Server only: applies the event locally first, then sends the same 20-byte payload to each
    /// connected client other than itself.
    /// </summary>
    internal void Broadcast(int kind, int id, ulong player) {
        BindMessaging();
        if (network == null || !network.IsServer || Station == null) return;
        Station.Apply(kind, id, player);
        using (var writer = new FastBufferWriter(20, Allocator.Temp))
        {
            writer.WriteBytesSafe(Protocol.Event(Station.Seed, kind, id, player));
            foreach (var client in network.ConnectedClientsIds)
                if (client != network.LocalClientId)
                    network.CustomMessagingManager.SendNamedMessage(EventMessage,
                        client, writer, NetworkDelivery.ReliableSequenced);
        }
    }

    void ReceiveEvent(ulong sender, FastBufferReader reader) {
        // Events are accepted only from the server's client id and only at the 20-byte event size.
        if (sender != NetworkManager.ServerClientId || Station == null || reader.Length - reader.Position != 20) return;
        byte[] data = new byte[20];
        reader.ReadBytesSafe(ref data, 20);
        if (Protocol.Read(data, out int seed, out int kind, out int id, out ulong player) && seed == Station.Seed) {
            Station.Apply(kind, id, player);
        }
    }
}

[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.GenerateNewFloor))]
internal static class BeginFloor {
    /// <summary>
    /// Clearing before each new floor restores and removes the previous station before anything
    /// else is generated.
    /// </summary>
    static void Prefix() { Plugin.Instance.Clear(); }
}
[HarmonyPatch(typeof(RoundManager), "GeneratedFloorPostProcessing")]
internal static class BeforeScrap {
    static void Prefix(RoundManager __instance) { Plugin.Instance.Build(__instance); }
}
[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.SetLevelObjectVariables))]
internal static class ClientFloor {
    static void Prefix(RoundManager __instance) { Plugin.Instance.Build(__instance); }
}
[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.SpawnMapObjects))]
internal static class MapObjects {
    // Fully replace a station's generic map-objects branch.
    static bool Prefix() { return Plugin.Instance.Station == null; }
}

[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.FindMainEntrancePosition))]
internal static class MainEntrancePosition {
    static void Postfix(bool getOutsideEntrance, ref Vector3 __result) {
        // Only the inside entrance is redirected; calls asking for the outside entrance keep the
        // game's result.
        if (!getOutsideEntrance && Plugin.Instance.Station != null) __result = Plugin.Instance.Station.MainArrival;
    }
}

[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.waitForScrapToSpawnToSync))]
internal static class StationLootValue {
    // Keep the game's sampled monetary value exactly as generated for every
    // piece; only the initial totals are reported.
    [HarmonyPriority(Priority.Last)]
    static void Prefix(RoundManager __instance, NetworkObjectReference[] __0, int[] __1) {
        var station = Plugin.Instance == null ? null : Plugin.Instance.Station;
        if (!__instance.IsServer || station == null || station.LootReported || __1 == null) return;
        station.LootReported = true;
        Plugin.Log.LogInfo("Platform Zero initial scrap: " + __1.Length +
            " normal-value pieces; total=" + __1.Sum(v => (long)v) +
            "; range=" + (__1.Length == 0 ? "empty" : __1.Min() + "-" + __1.Max()) +
            ". No item values rescaled.");
    }
}

[HarmonyPatch(typeof(RoundManager), nameof(RoundManager.SpawnScrapInLevel))]
internal static class ProgressionLoot {
    /// <summary>
    /// Snapshot of the values the prefix overwrites, handed to Finalizer through __state.
    /// </summary>
    internal sealed class State { internal float Previous; internal int Minimum; internal int Maximum; internal SelectableLevel Level; internal bool Changed; }
    [HarmonyPriority(Priority.Last)]
    static void Prefix(RoundManager __instance, out State __state) {
        __state = new State();
        var plugin = Plugin.Instance;
        // On early returns Changed stays false, so Finalizer leaves everything untouched.
        if (!__instance.IsServer || plugin == null || plugin.Station == null ||
            __instance.currentLevel == null) return;
        int quota = plugin.ProgressionLoot.Value && TimeOfDay.Instance != null
            ? TimeOfDay.Instance.timesFulfilledQuota : 0;
        __state.Previous = __instance.scrapAmountMultiplier;
        __state.Level = __instance.currentLevel;
        __state.Minimum = __state.Level.minScrap;
        __state.Maximum = __state.Level.maxScrap;
        // Set before branching, so both the abundant and the multiplier path are undone in
        // Finalizer.
        __state.Changed = true;
        if (plugin.AbundantScrap.Value) {
            var eligible = __state.Level.spawnableScrap.Where(e =>
                e != null && e.spawnableItem != null && e.spawnableItem.spawnPrefab != null).ToArray();
            var weights = eligible.Select(e => Math.Max(0, e.rarity)).ToArray();
            // The entry whose index in the level's list matches increasedScrapSpawnRateIndex is
            // weighted 100 in place of its own rarity.
            for (int i = 0; i < eligible.Length; i++)
                if (__state.Level.spawnableScrap.IndexOf(eligible[i]) == __instance.increasedScrapSpawnRateIndex)
                    weights[i] = 100;
            double expected = LootBudget.ExpectedValue(
                eligible.Select(e => e.spawnableItem.minValue).ToArray(),
                eligible.Select(e => e.spawnableItem.maxValue).ToArray(),
                weights, __instance.scrapValueMultiplier);
            int count = LootBudget.PieceCount(LootBudget.Target(plugin.Station.Seed), expected, quota);
            // A one-wide range starting at count, with the amount multiplier reset to 1, so the
            // computed count is not scaled again.
            __state.Level.minScrap = count;
            __state.Level.maxScrap = count + 1;
            __instance.scrapAmountMultiplier = 1f;
            Plugin.Log.LogInfo("Platform Zero abundant scrap: requesting " + count +
                " pieces; estimated normal value=" + expected.ToString("F1") +
                "; quotas=" + quota + ". Native value rolls preserved.");
        } else {
            __instance.scrapAmountMultiplier *= StationPlan.LootFactor(quota);
        }
    }
    /// <summary>
    /// Runs even when SpawnScrapInLevel throws; it restores the level's min/max and the multiplier,
    /// and returning __exception lets the original exception propagate.
    /// </summary>
    static Exception Finalizer(RoundManager __instance, State __state, Exception __exception) {
        if (__state != null && __state.Changed) {
            __instance.scrapAmountMultiplier = __state.Previous;
            if (__state.Level != null) {
                __state.Level.minScrap = __state.Minimum;
                __state.Level.maxScrap = __state.Maximum;
            }
        }
        return __exception;
    }
}

internal static class LootBudget {
    /// <summary>
    /// Seeded from the station seed, so every run of the same seed targets the same credit total,
    /// from 4500 to 5500 inclusive.
    /// </summary>
    internal static int Target(int seed) { return StationPlan.CreateRandom(seed, 1280266068u).Next(4500, 5501); }
    /// <summary>
    /// Divides the target by the expected value per piece, clamps to 40–180, applies LootFactor and
    /// caps at 225. Example: target 5000 with expected 50 gives 100; expected 20 gives 250, clamped
    /// to 180; expected 200 gives 25, raised to 40.
    /// </summary>
    internal static int PieceCount(int target, double expectedValue, int completedQuotas) {
        // Invalid or sub-1 estimates fall back to 50 credits per piece.
        if (double.IsNaN(expectedValue) || double.IsInfinity(expectedValue) || expectedValue < 1) expectedValue = 50;
        double baseCount = Math.Max(40, Math.Min(180, Math.Round(target / expectedValue)));
        return Math.Min(225, (int)Math.Round(baseCount * StationPlan.LootFactor(completedQuotas)));
    }
    /// <summary>
    /// Returns a rarity-weighted mean of per-item values; mismatched arrays, zero total weight or a
    /// result below 1 give 50.
    /// </summary>
    internal static double ExpectedValue(int[] minimums, int[] maximums, int[] weights, double multiplier) {
        if (minimums == null || maximums == null || weights == null ||
            minimums.Length != maximums.Length || minimums.Length != weights.Length) return 50;
        double sum = 0, total = 0;
        for (int i = 0; i < weights.Length; i++) {
            if (weights[i] <= 0 || maximums[i] < minimums[i]) continue;
            // Mean of a uniform roll over minValue..(maxValue - 1), or minValue
            // for an equal range, scaled by scrapValueMultiplier.
            double raw = ((double)minimums[i] + maximums[i] - (maximums[i] > minimums[i] ? 1 : 0)) * 0.5;
            // Example: min 10, max 30 gives raw (10 + 30 − 1) / 2 = 19.5; with multiplier 0.4 the
            // scaled value is 19.5 × 0.4 − 0.5 = 7.3, clamped at zero.
            double rounded = Math.Max(0, raw * multiplier - 0.5);
            sum += rounded * weights[i]; total += weights[i];
        }
        double value = total > 0 ? sum / total : 50;
        return double.IsNaN(value) || double.IsInfinity(value) || value < 1 ? 50 : value;
    }
}

internal static class Protocol {
    /// <summary>
    /// BinaryWriter writes little-endian Int32 values, so a request is exactly 8 bytes: seed, then
    /// id.
    /// </summary>
    public static byte[] Request(int seed, int id) {
        using (var stream = new MemoryStream()) using (var writer = new BinaryWriter(stream))
        { writer.Write(seed); writer.Write(id); return stream.ToArray(); }
    }
    /// <summary>
    /// An event is 20 bytes: seed, kind and id as Int32, then player as UInt64.
    /// </summary>
    public static byte[] Event(int seed, int kind, int id, ulong player) {
        using (var stream = new MemoryStream()) using (var writer = new BinaryWriter(stream))
        { writer.Write(seed); writer.Write(kind); writer.Write(id); writer.Write(player); return stream.ToArray(); }
    }
    /// <summary>
    /// The payload length selects the layout: 8 bytes reads seed and id, leaving kind and player
    /// zero; 20 bytes reads all four fields. Any other length returns false.
    /// </summary>
    public static bool Read(byte[] data, out int seed, out int kind, out int id, out ulong player) {
        seed = kind = id = 0; player = 0;
        if (data == null || data.Length != 8 && data.Length != 20) return false;
        using (var reader = new BinaryReader(new MemoryStream(data))) {
            seed = reader.ReadInt32();
            if (data.Length == 20) kind = reader.ReadInt32();
            id = reader.ReadInt32();
            if (data.Length == 20) player = reader.ReadUInt64();
        }
        return true;
    }
}

/// <summary>
/// Tracks a timed return service: up to 3 charges, each start active for 60 seconds, with the next
/// start allowed 90 seconds after the last one.
/// </summary>
internal sealed class ReturnServiceState {
    internal const int Duration = 60;
    internal const int RechargeDelay = 90;
    internal const int MaximumCharges = 3;
    internal int Charges = MaximumCharges;
    internal double Expires = 0;
    internal double ReadyAt = 0;
    internal int ActiveRoom = -1;
    readonly HashSet<int> redeemed = new HashSet<int>();

    /// <summary>
    /// Requires that no room is active, at least one charge remains and the recharge delay has
    /// passed.
    /// </summary>
    internal bool CanStart(double now) { return ActiveRoom < 0 && Charges > 0 && now >= ReadyAt; }
    /// <summary>
    /// Example: a start at now = 10 uses a charge, sets Expires to 70 and ReadyAt to 100, and
    /// records the room as active.
    /// </summary>
    internal bool Start(int room, int roomCount, double now) {
        if (room < 0 || room >= roomCount || !CanStart(now)) return false;
        Charges = Math.Max(0, Charges - 1); ActiveRoom = room;
        Expires = now + Duration; ReadyAt = now + RechargeDelay;
        return true;
    }
    /// <summary>
    /// Same state change as Start but with no room or readiness checks, for applying a start that
    /// was already accepted.
    /// </summary>
    internal void AcceptStart(int room, double now) {
        Charges = Math.Max(0, Charges - 1); ActiveRoom = room;
        Expires = now + Duration; ReadyAt = now + RechargeDelay;
    }
    /// <summary>
    /// False while no room is active, whatever the time.
    /// </summary>
    internal bool Expired(double now) { return ActiveRoom >= 0 && now >= Expires; }
    internal void Stop() { ActiveRoom = -1; }
    /// <summary>
    /// Only tickets 100–102 count, each at most once, since the set rejects a repeat; every
    /// accepted ticket adds a charge up to the maximum of 3.
    /// </summary>
    internal void Redeem(int ticket) {
        if (ticket >= 100 && ticket <= 102 && redeemed.Add(ticket)) Charges = Math.Min(MaximumCharges, Charges + 1);
    }
}

internal static class Soundscape {
    internal const int SampleRate = 22050;
    internal const int Seconds = 48;
    internal static float[] Create() {
        // One long mono melody with a drone, fading in and out at the loop seam.
        int count = SampleRate * Seconds; var samples = new float[count];
        // A fixed seed makes the noise, and therefore the whole clip, identical on every call.
        var random = new System.Random(1977); double noise = 0;
        double[] notes = {220.0, 207.65, 174.61, 155.56, 164.81, 146.83, 207.65, 110.0};
        for (int i = 0; i < count; i++) {
            double time = i / (double)SampleRate;
            // Linear gain over the first and last 3 seconds, and 1 in between.
            double loop = Math.Min(1, Math.Min(time / 3, (Seconds - time) / 3));
            double swell = 0.65 + 0.35 * Math.Sin(time * Math.PI / 12);
            double drone = 0.14 * Math.Sin(time * 55 * Math.PI * 2) +
                0.075 * Math.Sin(time * 55.31 * Math.PI * 2) + 0.035 * Math.Sin(time * 82.41 * Math.PI * 2);
            // Each of the 8 notes lasts 6 seconds, covering all 48; Min(7) keeps the index in
            // range.
            double local = time % 6, frequency = notes[(int)Math.Min(7, time / 6)];
            // Rises linearly over the first 1/12 second of each note, then decays exponentially.
            double envelope = Math.Min(1, local * 12) * Math.Exp(-local * 1.3);
            // A single clean electronic lead with a quiet octave harmonic.
            double lead = (Math.Sin(time * frequency * Math.PI * 2) + 0.22 * Math.Sin(time * frequency * 2.013 * Math.PI * 2)) * 0.10 * envelope;
            // One-pole low-pass of uniform noise, giving a soft hiss rather than white noise.
            noise = noise * 0.985 + 0.015 * (random.NextDouble() * 2 - 1);
            samples[i] = (float)((drone * swell + lead + noise * 0.2) * loop);
        }
        // Zeroing both ends makes the loop seam start and end at silence.
        samples[0] = samples[samples.Length - 1] = 0;
        return samples;
    }
}
} // namespace PlatformZero
