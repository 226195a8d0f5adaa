// Stand-in for BepInEx: the plug-in base class, its attribute, the log source and HarmonyX's extra Harmony members.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    // Filled on first use, so everything is ready in the plug-in's Awake (which runs inside AddComponent).
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        private ManualLogSource _logger;
        private ConfigFile _config;
        private PluginInfo _info;

        private BepInPlugin Metadata => GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType().FullName} has no [BepInPlugin] attribute");

        protected ManualLogSource Logger => _logger ??= new ManualLogSource(Metadata.Name);
        public ConfigFile Config => _config ??= new ConfigFile(Path.GetFullPath(Path.Combine("BepInEx", "config", Metadata.GUID + ".cfg")));
        public PluginInfo Info => _info ??= new PluginInfo { Location = GetType().Assembly.Location };
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace HarmonyLib
{
    // HarmonyX (as BepInEx ships it) has these; Lib.Harmony does not.
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
