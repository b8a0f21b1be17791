// Stand-in for BepInEx 5: what PeakMoreEmotes uses of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
public sealed class BepInPlugin : Attribute
{ public string GUID, Name; public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; } }
public sealed class PluginInfo { public string Location; }
public static class Paths { public static string ConfigPath; }
public class BaseUnityPlugin : MonoBehaviour
{
    public readonly PluginInfo Info; public readonly ConfigFile Config; protected readonly ManualLogSource Logger;
    protected BaseUnityPlugin()
    {
        BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
        Info = Chainloader.PluginInfos[meta.GUID];
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        Logger = new ManualLogSource(meta.Name);
    }
}
}
namespace BepInEx.Bootstrap {
public static class Chainloader { public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>(); }
}
namespace BepInEx.Configuration {
public sealed class ConfigEntry<T> { public T Value; }
public sealed class ConfigFile
{
    readonly Dictionary<string, string> values = new Dictionary<string, string>();
    public ConfigFile(string path)
    {
        string section = "";
        if (File.Exists(path)) foreach (string line in File.ReadAllLines(path)) {
            string[] pair = line.Split('=');
            if (line.StartsWith("[")) section = line.Trim('[', ']');
            else if (pair.Length == 2) values[section + "." + pair[0].Trim()] = pair[1].Trim();
        }
    }
    /// <summary>
    /// The description is dropped here, while BepInEx keeps it with the entry.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    { string v; return new ConfigEntry<T> { Value = values.TryGetValue(section + "." + key, out v) ? (T)Convert.ChangeType(v, typeof(T)) : defaultValue }; }
}
}
namespace BepInEx.Logging {
public sealed class ManualLogSource
{
    readonly string name;
    public ManualLogSource(string name) { this.name = name; }
    /// <summary>
    /// Writes straight to the console, while BepInEx hands each message to its log listeners.
    /// </summary>
    public void LogInfo(object data) { Console.WriteLine("[Info   :" + name + "] " + data); }
    public void LogError(object data) { Console.WriteLine("[Error  :" + name + "] " + data); }
}
}
