/*
 * Builds one utility room's fixtures, declares Station's caches and runtime state, draws seeded
 * per-room gallery choices, and registers the Platform Zero interior with LethalLevelLoader and
 * the game. Subscribe hooks Register to LethalLevelLoader's before-setup event and
 * EnsureRegistered to lobby initialization, and a StartOfRound.Start prefix also calls
 * EnsureRegistered. Register clones the Level1Flow template once and stores it in Interior. Once
 * the round, ship and loader are ready, EnsureRegistered makes sure the clone appears in the
 * loader's lists and dictionaries and exactly once in RoundManager.dungeonFlowTypes, sets its
 * DungeonID and verifies the result. It then caches the round and array it checked so that later
 * calls do nothing until either reference changes.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using Unity.Netcode;

namespace PlatformZero {
    public sealed partial class Station : MonoBehaviour {
        /// <summary>
        /// Places every piece relative to the room centre (r.X, r.Z) and its width and height. It
        /// builds a slatted wall box near the −X wall at Z+4, a standing fixture near the +X wall
        /// at Z−4, a pipe along Z at height 4.15 with two flanges and a labelled handwheel, a floor
        /// plate, and a row of floor slats.
        /// </summary>
        private void UtilityDetails(StationPlan.Room r, int index) {
            // Sits .42 inside the −X wall; for X=0 and Width=10, x = −5+.42 = −4.58.
            float x = r.X - r.Width / 2f + .42f, z = r.Z + 4f;
            DBox(W(x,2f,z), new Vector3(.18f,1.55f,1.25f), enamel, 0);
            DBox(W(x+.12f,2f,z), new Vector3(.08f,1.35f,1.05f), rust, 0);
            for(int k = 0; k < 7; k++) DBox(W(x+.18f,1.7f+k*.1f,z), new Vector3(.045f,.035f,.72f), dark, 0);
            DBox(W(x+.22f,2.4f,z-.28f), new Vector3(.07f,.16f,.2f), paper, 0);
            // The riser's top is Height−.5, so the pipe follows the ceiling of each room, and the
            // second rod runs from there back to Z−4.
            Rod(W(x,2.8f,z), W(x,r.Height-.5f,z), .075f, rust); Rod(W(x,r.Height-.5f,z), W(x,r.Height-.5f,r.Z-4), .075f, rust);
            for(int k = 0; k < 4; k++) DBox(W(x+.02f,3+k*.6f,z), new Vector3(.12f,.08f,.24f), brass, 0);
            float sx = r.X + r.Width/2f - .62f, sz = r.Z - 4f;
            Rod(W(sx,.65f,sz), W(sx,1.55f,sz), .32f, rust); Rod(W(sx,1.55f,sz), W(sx,1.8f,sz), .08f, brass);
            DBox(W(sx,1.77f,sz), new Vector3(.16f,.045f,.35f), dark, 0); DBox(W(sx-.175f,1.1f,sz), new Vector3(.025f,.26f,.2f), paper, 0);
            Rod(W(sx,1.68f,sz+.18f), W(sx,.8f,sz+.28f), .045f, dark);
            for(int k = 0; k < 2; k++) DBox(W(sx,.86f+k*.48f,sz), new Vector3(.4f,.07f,.37f), dark, 0);
            float vx = r.X + r.Width/2f - .6f; Rod(W(vx,4.15f,r.Z-6), W(vx,4.15f,r.Z+6), .18f, rust);
            // side takes only −1 and +1, which puts one flange at Z−3 and one at Z+3.
            for(int side = -1; side <= 1; side += 2) {
                Rod(W(vx,4.15f,r.Z+side*3-.1f), W(vx,4.15f,r.Z+side*3+.1f), .34f, dark);
                // Four bolts at 90° steps on a .13 circle: k=0 gives offset (0, +.13) in x/y, and
                // k=1 gives (+.13, 0).
                for(int k = 0; k < 4; k++) DBox(W(vx+Mathf.Sin(k*Mathf.PI/2)*.13f,4.15f+Mathf.Cos(k*Mathf.PI/2)*.13f,r.Z+side*3-.13f), Vector3.one*.055f, brass, 0);
            }
            Rod(W(vx,4.15f,r.Z+4), W(vx-.4f,4.15f,r.Z+4), .09f, brass);
            // Each rod joins neighbouring points 45° apart on a .3 circle, and k=7 ends at 2π, so
            // the eight rods close an octagonal wheel rim.
            for(int k = 0; k < 8; k++) {
                float a = k*Mathf.PI/4, b = (k+1)*Mathf.PI/4;
                Rod(W(vx-.42f,4.15f+Mathf.Sin(a)*.3f,r.Z+4+Mathf.Cos(a)*.3f), W(vx-.42f,4.15f+Mathf.Sin(b)*.3f,r.Z+4+Mathf.Cos(b)*.3f), .045f, rust);
            }
            // index is zero-based, so index 0 is shown as "01".
            Label("P0 / ISOLATION VALVE " + (index + 1).ToString("00"), W(vx-.21f,3.5f,r.Z+4), -90f, 1.1f, Color.white);
            float px = r.X - 3.5f, pz = r.Z - 6f;
            DBox(W(px,.028f,pz), new Vector3(1.2f,.02f,1.4f), dark, 0);
            DBox(W(px,.041f,pz), new Vector3(1.08f,.018f,1.28f), rust, 0);
            // Four studs at the plate's corners, at x ±.47 and z ±.57 from its centre.
            for(int a = -1; a <= 1; a += 2) for(int b = -1; b <= 1; b += 2) DBox(W(px+a*.47f,.057f,pz+b*.57f), new Vector3(.055f,.018f,.055f), brass, 0);
            DBox(W(px,.059f,pz), new Vector3(.3f,.016f,.08f), dark, 0);
            // Even k goes to −.24 and odd k to +.24, so the slats zig-zag while stepping back .55
            // from Z−2. The last argument depends on Variant; Variant 3 gives 0.
            for(int k = 0; k < 5; k++) DBox(W(r.X + (k%2==0?-.24f:.24f),.045f,r.Z-2-k*.55f), new Vector3(.13f,.014f,.3f), dark, r.Variant*4-12);
        }

        private readonly Dictionary<string, Mesh[]> authoredProps = new Dictionary<string, Mesh[]>();
        private readonly List<Texture2D> detailTextures = new List<Texture2D>();
        private readonly List<Mesh> detailMeshes = new List<Mesh>();
        /// <summary>
        /// Vector3 keys hash and compare component by component exactly, so sizes that differ by
        /// any rounding error get separate meshes.
        /// </summary>
        private readonly Dictionary<Vector3, Mesh> surfaceMeshes = new Dictionary<Vector3, Mesh>();
        /// <summary>
        /// Keeps one CombineInstance list per material, which is the input shape Mesh.CombineMeshes
        /// takes.
        /// </summary>
        private readonly Dictionary<Material, List<CombineInstance>> detailBatches = new Dictionary<Material, List<CombineInstance>>();
        private readonly Dictionary<int, InteractTrigger> inspectionControls = new Dictionary<int, InteractTrigger>();
        private readonly Dictionary<int, TextMeshPro> inspectionLabels = new Dictionary<int, TextMeshPro>();
        private readonly Dictionary<int, float> inspectionReadyAt = new Dictionary<int, float>();
        private readonly Dictionary<int, Bulkhead> bulkheads = new Dictionary<int, Bulkhead>();
        private readonly ReturnServiceState returnService = new ReturnServiceState();
        private readonly List<TextMeshPro> serviceLabels = new List<TextMeshPro>();
        private readonly List<GameObject> routeMarkers = new List<GameObject>();
        /// <summary>
        /// Starts as an empty array rather than null, so it can be read before a route is assigned.
        /// </summary>
        private int[] serviceRoute = new int[0];

        /// <summary>
        /// Static, so every Station shares this point 600 units below the world origin.
        /// </summary>
        internal static readonly Vector3 Origin = new Vector3(0, -600, 0);
        private readonly List<Material> materials = new List<Material>();
        private readonly List<AudioClip> clips = new List<AudioClip>();
        private readonly List<System.Action> restores = new List<System.Action>();
        private readonly List<Light> lights = new List<Light>();
        private readonly List<Vector3> loot = new List<Vector3>();
        private readonly Dictionary<int, Vector3> buttons = new Dictionary<int, Vector3>();
        private readonly Dictionary<int, float> cooldowns = new Dictionary<int, float>();
        private readonly Dictionary<ulong, float> detained = new Dictionary<ulong, float>();
        private readonly HashSet<int> tickets = new HashSet<int>();
        private readonly List<Vector3> exitArrivals = new List<Vector3>();
        private float trainStarted = -100f; private int lastEvent = -1;
        private readonly List<MovingDecoration> movingDecorations = new List<MovingDecoration>();

        /// <summary>
        /// A class rather than a struct, so changes made through a bulkheads lookup update the
        /// stored record in place.
        /// </summary>
        private sealed class Bulkhead { internal Transform Panel; internal Collider Collider; internal Vector3 Center; internal Quaternion Rotation; internal float Width, Fraction, NextUse; internal bool Open; }

        /// <summary>
        /// Holds the base Position and Rotation next to the Transform, so an animated offset can be
        /// applied to a fixed starting pose.
        /// </summary>
        private sealed class MovingDecoration { internal Transform Transform; internal Vector3 Position, Axis; internal Quaternion Rotation; internal float Speed, Bob, Phase; }

        /// <summary>
        /// Static and read-only, so all Station instances share one pool of sign texts.
        /// </summary>
        private static readonly string[] SurrealNotices = new[] {
            "THE TENANT IS STILL UPSTAIRS",
            "THE ECLIPSE IS LOOKING BACK",
            "NO DIVING INTO THE CEILING",
            "YOU HAVE ALREADY CLIMBED THESE",
            "PLEASE SPEAK INTO THE DARK",
            "THE TREES REMEMBER YOUR VOICE",
            "TIME SERVED IS NOT TIME LEFT",
            "LEAVE YOUR WEIGHT AT THE DOOR",
            "YOUR DESK IS AT THE END",
            "DO NOT JOIN THE CHOIR",
            "FEED ONLY AFTER THE GLASS BLINKS",
            "YOUR CALL IS COMING FROM INSIDE",
            "THE PORTRAITS ARE YOUR PREDECESSORS",
            "THE LAST DANCE HAS NO PARTNER",
            "KEEP THE STARS ASLEEP",
            "SUNRISE HAS BEEN CANCELLED",
            "ALL COMPLAINTS HAVE BEEN RELEASED",
            "THE COMPANY FINDS YOU REPLACEABLE",
            "ALL FLOORS ARE THE SAME FLOOR",
            "PLEASE DO NOT TOUCH THE KEYS",
            "THIS MOON WAS NOT ON THE MANIFEST",
            "BELIEF IS NOT A VALID TICKET",
            "PLEASE RETURN THE SMALL PEOPLE",
            "THERE IS ALWAYS ONE MORE DOOR",
            "DECLARE ALL REFLECTIONS",
            "DO NOT TOUCH THE GLASS ROOTS",
            "PLEASE RETURN TOMORROWS FILES",
            "PRECIPITATION IS COMPANY PROPERTY",
            "APPLAUSE IS STRICTLY PROHIBITED",
            "YOUR REMAINING HOURS ARE ON DEPOSIT",
            "THIS IS NOT YOUR NIGHT SKY",
            "REMOVE ALL PERSONAL GRAVITY",
            "DO NOT BURN AFTER READING",
            "EVERY EXHIBIT MISSED THE LAST TRAIN",
            "EXCHANGE ONLY UNOPENED STORMS",
            "YOUR GUESTS HAVE ALREADY LEFT",
            "STAND BEHIND THE OTHER YELLOW LINE",
            "PLEASE WAIT FOR YOUR VOICE TO RETURN",
            "THIS IS NOT THE STATIONS ONLY HEART",
            "DEVELOP ONLY IN THE ABSENCE OF MEMORY",
            "TRACK ENDS / JOURNEY CONTINUES",
            "INTEREST ACCRUES WHILE YOU SLEEP",
            "DO NOT WAKE THE RESERVE PASSENGERS",
            "REPEAT UNTIL EVERYONE HAS LEFT"
        };
    }

    /// <summary>
    /// Derives room choices from the seed and room index. The room is multiplied unchecked, which
    /// wraps instead of throwing on overflow, and each method XORs the product with its own
    /// constant, so the two choices use different salts for the same room.
    /// </summary>
    internal static class GalleryPlan {
        /// <summary>
        /// True when the draw is 0 out of 1000 possible values, which is a one-in-a-thousand
        /// chance.
        /// </summary>
        internal static bool IsMasterpiece(int seed, int room) { return StationPlan.CreateRandom(seed, 0x41525400u ^ unchecked((uint)(room * -1640531527))).Next(1000) == 0; }
        internal static int Photograph(int seed, int room) {
            System.Random random = StationPlan.CreateRandom(seed, 0x50484F00u ^ unchecked((uint)(room * -1640531527)));
            // A first draw below 55 returns a second draw of 0 or 1; for example 30 leads to that
            // second draw, while 80 returns −1.
            return random.Next(100) < 55 ? random.Next(2) : -1;
        }
    }

    /// <summary>
    /// Counts every StartOfRound.Start call in StartupCalls, which appears in the readiness log,
    /// and tries registration before Start runs.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(StartOfRound), "Start")]
    internal static class RegisterAtLobbyStart {
        /// <summary>
        /// Priority First makes this prefix run ahead of Start prefixes with lower priority.
        /// </summary>
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.First)]
        static void Prefix() { ++InteriorRegistration.StartupCalls; Plugin.Log.LogInfo("P0 DIAGNOSTIC StartOfRound.Start hook entered."); InteriorRegistration.EnsureRegistered(); }
    }

    internal static class InteriorRegistration {
        /// <summary>
        /// Stays null until Register succeeds, and Register skips all work once it is set.
        /// </summary>
        internal static LethalLevelLoader.ExtendedDungeonFlow Interior;
        /// <summary>
        /// The last RoundManager and dungeonFlowTypes array that passed every check.
        /// reportedFailure keeps repeated failures to a single error log until the next success.
        /// </summary>
        private static RoundManager verifiedRound; private static IndoorMapType[] verifiedArray; private static bool reportedFailure;
        /// <summary>
        /// The last readiness snapshot that was logged, used to suppress repeats of an unchanged
        /// state.
        /// </summary>
        private static string lastReadiness;
        internal static int StartupCalls, PollCalls;

        /// <summary>
        /// The fallback search with true also finds a RoundManager on an inactive object.
        /// </summary>
        internal static RoundManager FindRound() => RoundManager.Instance != null ? RoundManager.Instance : Object.FindObjectOfType<RoundManager>(true);

        private static void ReportReadiness(RoundManager round) {
            StartOfRound start = StartOfRound.Instance;
            string current = "round=" + (round == null ? "missing" : round.GetInstanceID().ToString())
                + "; globalFlows=" + (round == null || round.dungeonFlowTypes == null ? -1 : round.dungeonFlowTypes.Length)
                + "; ship=" + (start == null ? "missing" : start.GetInstanceID().ToString())
                + "; inShipPhase=" + (start != null && start.inShipPhase)
                + "; loaderFlows=" + LethalLevelLoader.PatchedContent.ExtendedDungeonFlows.Count;
            // Logs only when the snapshot text changes, so repeated calls while nothing has
            // changed stay quiet.
            if (current != lastReadiness) { lastReadiness = current; Plugin.Log.LogInfo("P0 DIAGNOSTIC readiness: " + current + "; startupCalls=" + StartupCalls + "; pollCalls=" + PollCalls); }
        }

        internal static void EnsureRegistered() {
            RoundManager round = FindRound();
            ReportReadiness(round);
            if (round == null || round.dungeonFlowTypes == null || StartOfRound.Instance == null) return;
            // Compares references, so if something else reassigns dungeonFlowTypes, registration
            // is checked again.
            if (round == verifiedRound && round.dungeonFlowTypes == verifiedArray) return;
            // Waits until the loader has flows and the ship is in its orbit phase.
            if (LethalLevelLoader.PatchedContent.ExtendedDungeonFlows.Count == 0 || !StartOfRound.Instance.inShipPhase) return;
            // Defensive fallback only. Normal registration uses LethalLevelLoader's public pre-setup events.
            try {
                Register();
                if (Interior == null) return;
                // If the interior is missing from the loader's list, it is marked Custom and
                // initialized through reflection before it is added, so it enters the list already
                // set up.
                if (!LethalLevelLoader.PatchedContent.ExtendedDungeonFlows.Contains(Interior)) {
                    HarmonyLib.AccessTools.Property(typeof(LethalLevelLoader.ExtendedContent), "ContentType").SetValue(Interior, LethalLevelLoader.ContentType.Custom, null);
                    HarmonyLib.AccessTools.Method(typeof(LethalLevelLoader.ExtendedDungeonFlow), "Initialize").Invoke(Interior, null);
                    LethalLevelLoader.PatchedContent.ExtendedDungeonFlows.Add(Interior);
                }
                var extendedFlows = (Dictionary<DunGen.Graph.DungeonFlow, LethalLevelLoader.ExtendedDungeonFlow>)HarmonyLib.AccessTools.Property(typeof(LethalLevelLoader.PatchedContent), "ExtendedDungeonFlowDictionary").GetValue(null, null);
                var uniqueIds = (Dictionary<string, LethalLevelLoader.ExtendedContent>)HarmonyLib.AccessTools.Property(typeof(LethalLevelLoader.PatchedContent), "UniqueIdentifiersDictionary").GetValue(null, null);
                // Indexer assignment overwrites any existing key instead of throwing on a
                // duplicate.
                extendedFlows[Interior.DungeonFlow] = Interior; uniqueIds[Interior.UniqueIdentificationName] = Interior;
                // Reuses an existing slot if one is found; otherwise the new entry is appended, so
                // 5 existing flows give the id 5.
                int id = System.Array.FindIndex(round.dungeonFlowTypes, t => t != null && t.dungeonFlow == Interior.DungeonFlow);
                if (id < 0) {
                    id = round.dungeonFlowTypes.Length;
                    var indoor = new IndoorMapType(Interior.DungeonFlow, Interior.MapTileSize, Interior.FirstTimeDungeonAudio) {
                        restrictBounds = Interior.RestrictBounds, cullingTileDepth = Interior.CullingTileDepth
                    };
                    // Concat builds a new array, so the reference changes, and verifiedArray is
                    // taken later from this new array.
                    round.dungeonFlowTypes = round.dungeonFlowTypes.Concat(new[] { indoor }).ToArray();
                    if (Interior.FirstTimeDungeonAudio != null && !round.firstTimeDungeonAudios.Contains(Interior.FirstTimeDungeonAudio)) round.firstTimeDungeonAudios = round.firstTimeDungeonAudios.Concat(new[] { Interior.FirstTimeDungeonAudio }).ToArray();
                }
                HarmonyLib.AccessTools.Property(typeof(LethalLevelLoader.ExtendedDungeonFlow), "DungeonID").SetValue(Interior, id, null);
                // Anything other than exactly one match throws, and the catch below logs it.
                if (round.dungeonFlowTypes.Count(t => t != null && t.dungeonFlow == Interior.DungeonFlow) != 1) throw new System.InvalidOperationException("Duplicate PlatformZeroFlow entries detected.");
                // The cache is set only after the duplicate check passes, so a failed attempt is
                // retried on the next call.
                verifiedRound = round; verifiedArray = round.dungeonFlowTypes; reportedFailure = false;
                VerifyRegistry();
                // Searches every loaded assembly for the type by name. If it is absent, scan stays
                // null and no refresh is attempted, and a failing Scan produces only a warning.
                System.Type runtimeRegistry = System.AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("SampleAuthor.RandomInteriors.RuntimeRegistry", false)).FirstOrDefault(t => t != null);
                System.Reflection.MethodInfo scan = runtimeRegistry == null ? null : HarmonyLib.AccessTools.Method(runtimeRegistry, "Scan", new[] { typeof(bool) });
                if (scan != null) { try { scan.Invoke(null, new object[] { true }); } catch (System.Exception e) { Plugin.Log.LogWarning("Platform Zero is registered, but immediate Random Interiors refresh failed: " + e.Message); } }
            } catch (System.Exception error) { if (!reportedFailure) Plugin.Log.LogError("Platform Zero direct registry repair FAILED: " + error); reportedFailure = true; }
        }

        /// <summary>
        /// Unsubscribe removes the same two method groups, so the two methods must stay paired.
        /// </summary>
        internal static void Subscribe() {
            LethalLevelLoader.Plugin.onBeforeSetup += Register;
            LethalLevelLoader.Plugin.onLobbyInitialized += EnsureRegistered;
            Plugin.Log.LogInfo("Platform Zero registration listeners attached to LLL before-setup and lobby-initialized events.");
        }
        internal static void Unsubscribe() { LethalLevelLoader.Plugin.onBeforeSetup -= Register; LethalLevelLoader.Plugin.onLobbyInitialized -= EnsureRegistered; }

        /// <summary>
        /// Only logs the result and changes nothing, so it is safe to call for diagnostics.
        /// </summary>
        internal static void VerifyRegistry() {
            RoundManager round = FindRound();
            if (Interior == null || round == null || round.dungeonFlowTypes == null) { Plugin.Log.LogError("Platform Zero registration verification FAILED: no registered interior or RoundManager. Save this log; rerolling seeds cannot fix a missing registration."); return; }
            int matches = round.dungeonFlowTypes.Count(t => t != null && t.dungeonFlow == Interior.DungeonFlow), id = System.Array.FindIndex(round.dungeonFlowTypes, t => t != null && t.dungeonFlow == Interior.DungeonFlow);
            // Passing requires both exactly one entry in the game array and presence in the
            // loader's custom flow list.
            if (matches != 1 || !LethalLevelLoader.PatchedContent.CustomExtendedDungeonFlows.Contains(Interior)) { Plugin.Log.LogError("Platform Zero registration verification FAILED: global matches=" + matches + "; custom registry=" + LethalLevelLoader.PatchedContent.CustomExtendedDungeonFlows.Contains(Interior) + "."); return; }
            Plugin.Log.LogInfo("Platform Zero registration VERIFIED: PlatformZeroFlow, global DungeonFlow ID " + id + ", " + round.dungeonFlowTypes.Length + " total interiors. Entry is present in the live game registry.");
        }

        /// <summary>Register Platform Zero as a freestanding LLL Custom Dungeon Flow.</summary>
        internal static void Register() {
            // If an attempt fails, Interior stays null and the next call tries again.
            if (Interior != null) return;
            try {
                RoundManager round = FindRound();
                if (round == null || round.dungeonFlowTypes == null) throw new System.InvalidOperationException("RoundManager flow templates are unavailable.");
                // Needs the Level1Flow template found by name; without it, registration fails
                // through the catch and other interiors are left alone.
                IndoorMapType template = round.dungeonFlowTypes.FirstOrDefault(t => t != null && t.dungeonFlow != null && t.dungeonFlow.name == "Level1Flow") ?? throw new System.InvalidOperationException("Factory template Level1Flow not found.");
                // The flow is copied with Instantiate, so the renaming below does not touch the
                // template's flow.
                DunGen.Graph.DungeonFlow baseFlow = template.dungeonFlow, flow = Object.Instantiate(baseFlow);
                flow.name = "PlatformZeroFlow";
                var extended = ScriptableObject.CreateInstance<LethalLevelLoader.ExtendedDungeonFlow>();
                extended.name = "PlatformZeroExtendedDungeonFlow"; extended.DungeonFlow = flow; extended.DungeonName = "Platform Zero";
                extended.FirstTimeDungeonAudio = template.firstTimeAudio; extended.MapTileSize = template.MapTileSize;
                extended.IsDynamicOutOfBoundsTriggerEnabled = false; extended.IsDynamicDungeonSizeRestrictionEnabled = true;
                extended.DynamicDungeonSizeMinMax = new UnityEngine.Vector2(1f, 1f); extended.DynamicDungeonSizeLerpRate = 1f;
                extended.LevelMatchingProperties = LethalLevelLoader.LevelMatchingProperties.Create(extended);
                // The same weight of 150 is applied to the Vanilla, Custom and Modded tags.
                extended.LevelMatchingProperties.levelTags.Add(new LethalLevelLoader.StringWithRarity("Vanilla", 150));
                extended.LevelMatchingProperties.levelTags.Add(new LethalLevelLoader.StringWithRarity("Custom", 150));
                extended.LevelMatchingProperties.levelTags.Add(new LethalLevelLoader.StringWithRarity("Modded", 150));
                // Interior is assigned only after RegisterExtendedDungeonFlow returns, so an
                // exception there leaves it null.
                LethalLevelLoader.PatchedContent.RegisterExtendedDungeonFlow(extended); Interior = extended;
                Plugin.Log.LogInfo("Registered PlatformZeroFlow with LethalLevelLoader; global interior randomizers can discover it.");
            } catch (System.Exception e) { Plugin.Log.LogError("Platform Zero registration failed; preserving other interiors. " + e); }
        }
        /// <summary>
        /// Dereferences round without a null check, so callers must pass a live RoundManager. The
        /// result is true only on a scrap-spawning level whose generator uses the cloned flow.
        /// </summary>
        internal static bool Selected(RoundManager round) => Interior != null && round.currentLevel != null && round.currentLevel.spawnEnemiesAndScrap && round.dungeonGenerator != null && round.dungeonGenerator.Generator.DungeonFlow == Interior.DungeonFlow;
    }
}
