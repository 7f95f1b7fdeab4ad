// Stand-in for the mod loader's plug-in side: the BepInPlugin attribute, BaseUnityPlugin, paths,
// the log source and the chain loader's plug-in list, plus a LoadPlugin entry that does the
// loader's part for one plug-in type.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new System.Version(Version);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class MetadataHelper
    {
        public static BepInPlugin GetMetadata(Type pluginType) =>
            (BepInPlugin)Attribute.GetCustomAttribute(pluginType, typeof(BepInPlugin));

        public static BepInPlugin GetMetadata(object plugin) => GetMetadata(plugin.GetType());
    }

    public static class Paths
    {
        // Settable here: the start or a test chooses the folder.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin meta = MetadataHelper.GetMetadata(this);
            Info = Chainloader.PluginInfos.TryGetValue(meta.GUID, out PluginInfo info)
                ? info : new PluginInfo { Metadata = meta, Instance = this };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void Log(LogLevel level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        public static GameObject ManagerObject { get; private set; }

        // Stand-in entry: what the loader does for one plug-in. The info is listed before
        // AddComponent, so the plug-in's constructor and Awake find it; Instance is set after.
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            if (ManagerObject == null) ManagerObject = new GameObject("BepInEx_Manager");
            var info = new PluginInfo { Metadata = MetadataHelper.GetMetadata(pluginType) };
            PluginInfos[info.Metadata.GUID] = info;
            var plugin = (BaseUnityPlugin)ManagerObject.AddComponent(pluginType);
            info.Instance = plugin;
            return plugin;
        }
    }
}
