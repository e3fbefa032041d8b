// Stand-in for the BepInEx mod loader: it loads a plug-in by adding its BaseUnityPlugin component
// to a persistent GameObject (so Awake runs) and lists it in Chainloader.PluginInfos, gives the
// plug-in a logger that writes to the console with level and source, and a configuration whose
// entries hold their defaults (kept inside an acceptable range). Nothing is read from or saved to
// disk.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute {
    public string GUID { get; }
    public string Name { get; }
    public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute {
    public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
}

public abstract class BaseUnityPlugin : MonoBehaviour {
    protected ManualLogSource Logger { get; }
    protected ConfigFile Config { get; } = new();
    protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name); }
}

public sealed class PluginInfo { public BaseUnityPlugin Instance { get; internal set; } }
}

namespace BepInEx.Bootstrap {
public static class Chainloader {
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    /// <summary>Loads a plug-in as the loader does: a stand-in member for the host.</summary>
    public static T LoadPlugin<T>() where T : BaseUnityPlugin {
        var host = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(host);
        var plugin = host.AddComponent<T>();
        PluginInfos[typeof(T).GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = plugin };
        return plugin;
    }
}
}

namespace BepInEx.Logging {
public sealed class ManualLogSource {
    public string SourceName { get; }
    public ManualLogSource(string sourceName) { SourceName = sourceName; }
    void Log(string level, object data) { Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}"); }
    public void LogInfo(object data) { Log("Info", data); }
    public void LogWarning(object data) { Log("Warning", data); }
    public void LogError(object data) { Log("Error", data); }
    public void LogDebug(object data) { Log("Debug", data); }
}
}

namespace BepInEx.Configuration {
public abstract class AcceptableValueBase { internal abstract object Clamp(object value); }

public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
    public T MinValue { get; }
    public T MaxValue { get; }
    public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
    internal override object Clamp(object value) => MaxValue.CompareTo(value) < 0 ? MaxValue : MinValue.CompareTo(value) > 0 ? MinValue : value;
}

public sealed class ConfigDescription {
    public AcceptableValueBase AcceptableValues { get; }
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { AcceptableValues = acceptableValues; }
}

public sealed class ConfigEntry<T> {
    readonly ConfigDescription description;
    T value;
    internal ConfigEntry(T defaultValue, ConfigDescription description) { this.description = description; Value = defaultValue; }
    /// <summary>A value outside the acceptable range is brought into it.</summary>
    public T Value {
        get => value;
        set => this.value = description.AcceptableValues == null ? value : (T)description.AcceptableValues.Clamp(value);
    }
}

public sealed class ConfigFile {
    readonly Dictionary<(string, string), object> entries = new();
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) {
        if (!entries.TryGetValue((section, key), out var entry)) entries[(section, key)] = entry = new ConfigEntry<T>(defaultValue, configDescription ?? new ConfigDescription(""));
        return (ConfigEntry<T>)entry;
    }
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));
}
}
