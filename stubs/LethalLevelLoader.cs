// Small working replacement for the LethalLevelLoader library, which cannot be had here: its setup
// raises onBeforeSetup and wraps the game's interiors as vanilla ExtendedDungeonFlows, custom flows
// registered with it join its custom content, the lobby raises onLobbyInitialized, and
// DungeonManager answers the interiors whose level tags match a moon's tags, with their rarity.
// Only the members that the plug-in and the example use are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DunGen.Graph;
using UnityEngine;

namespace LethalLevelLoader {
public static class Plugin {
    public static event Action onBeforeSetup;
    public static event Action onLobbyInitialized;
    /// <summary>The loader's setup, run once the game's content is loaded.</summary>
    public static void Setup() {
        onBeforeSetup?.Invoke();
        AssetBundleLoader.CreateVanillaExtendedDungeonFlows();
    }
    /// <summary>Raised when the lobby is up.</summary>
    public static void InitializeLobby() { onLobbyInitialized?.Invoke(); }
}

public enum ContentType { Vanilla, Custom, Any }

public class ExtendedContent : ScriptableObject {
    public ContentType ContentType { get; internal set; }
    public string UniqueIdentificationName { get; internal set; }
}

public sealed class StringWithRarity {
    public string Name;
    public int Rarity;
    public StringWithRarity(string name, int rarity) { Name = name; Rarity = rarity; }
}

public sealed class LevelMatchingProperties : ScriptableObject {
    public List<StringWithRarity> levelTags = new();
    public static LevelMatchingProperties Create(ExtendedContent extendedContent) {
        var properties = CreateInstance<LevelMatchingProperties>(); properties.name = extendedContent.name + "LevelMatchingProperties";
        return properties;
    }
}

public sealed class ExtendedDungeonFlow : ExtendedContent {
    public DungeonFlow DungeonFlow;
    public string DungeonName;
    public AudioClip FirstTimeDungeonAudio;
    public float MapTileSize = 1;
    public bool RestrictBounds;
    public int CullingTileDepth = -1;
    public bool IsDynamicOutOfBoundsTriggerEnabled, IsDynamicDungeonSizeRestrictionEnabled;
    public Vector2 DynamicDungeonSizeMinMax = new(1, 1);
    public float DynamicDungeonSizeLerpRate = 1;
    public LevelMatchingProperties LevelMatchingProperties;
    public int DungeonID { get; internal set; } = -1;
    internal void Initialize() {
        if (LevelMatchingProperties == null) LevelMatchingProperties = LevelMatchingProperties.Create(this);
        UniqueIdentificationName = ContentType.ToString().ToLowerInvariant() + "." + (DungeonName ?? DungeonFlow.name);
    }
}

public sealed class ExtendedDungeonFlowWithRarity {
    public ExtendedDungeonFlow extendedDungeonFlow;
    public int rarity;
    public ExtendedDungeonFlowWithRarity(ExtendedDungeonFlow extendedDungeonFlow, int rarity) { this.extendedDungeonFlow = extendedDungeonFlow; this.rarity = rarity; }
}

public sealed class ExtendedLevel : ExtendedContent {
    public SelectableLevel SelectableLevel;
    public List<string> ContentTags = new();
}

public static class PatchedContent {
    public static List<ExtendedDungeonFlow> ExtendedDungeonFlows { get; } = new();
    public static List<ExtendedDungeonFlow> CustomExtendedDungeonFlows { get; } = new();
    internal static Dictionary<DungeonFlow, ExtendedDungeonFlow> ExtendedDungeonFlowDictionary { get; } = new();
    internal static Dictionary<string, ExtendedContent> UniqueIdentifiersDictionary { get; } = new();
    /// <summary>Takes a custom interior into the loader's custom content.</summary>
    public static void RegisterExtendedDungeonFlow(ExtendedDungeonFlow extendedDungeonFlow) {
        extendedDungeonFlow.ContentType = ContentType.Custom;
        if (!CustomExtendedDungeonFlows.Contains(extendedDungeonFlow)) CustomExtendedDungeonFlows.Add(extendedDungeonFlow);
    }
}

public static class AssetBundleLoader {
    /// <summary>Wraps each of the game's interiors as a vanilla flow, with its index as DungeonID.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void CreateVanillaExtendedDungeonFlows() {
        var types = RoundManager.Instance.dungeonFlowTypes;
        for (int i = 0; i < types.Length; i++) {
            if (types[i].dungeonFlow == null || PatchedContent.ExtendedDungeonFlowDictionary.ContainsKey(types[i].dungeonFlow)) continue;
            var flow = ScriptableObject.CreateInstance<ExtendedDungeonFlow>();
            flow.name = types[i].dungeonFlow.name; flow.DungeonFlow = types[i].dungeonFlow; flow.DungeonName = types[i].dungeonFlow.name;
            flow.MapTileSize = types[i].MapTileSize; flow.FirstTimeDungeonAudio = types[i].firstTimeAudio; flow.DungeonID = i;
            flow.ContentType = ContentType.Vanilla; flow.Initialize();
            PatchedContent.ExtendedDungeonFlows.Add(flow);
            PatchedContent.ExtendedDungeonFlowDictionary[flow.DungeonFlow] = flow;
            PatchedContent.UniqueIdentifiersDictionary[flow.UniqueIdentificationName] = flow;
        }
    }
}

public static class DungeonManager {
    /// <summary>Each interior with a level tag among the level's tags, at the highest matching rarity.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<ExtendedDungeonFlowWithRarity> GetValidExtendedDungeonFlows(ExtendedLevel extendedLevel, bool debugResults) {
        var result = new List<ExtendedDungeonFlowWithRarity>();
        foreach (var flow in PatchedContent.ExtendedDungeonFlows) {
            var matches = flow.LevelMatchingProperties == null ? new List<int>() : flow.LevelMatchingProperties.levelTags.Where(t => extendedLevel.ContentTags.Contains(t.Name)).Select(t => t.Rarity).ToList();
            if (matches.Count > 0) result.Add(new ExtendedDungeonFlowWithRarity(flow, matches.Max()));
        }
        if (debugResults) foreach (var entry in result) Console.WriteLine("[LethalLevelLoader] " + entry.extendedDungeonFlow.DungeonName + ": " + entry.rarity);
        return result;
    }
}
}
