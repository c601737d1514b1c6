// Stand-in for the plugin loader (BepInEx): paths, the plugin attribute and base class, logging
// and the loader entry.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public static class Paths
    {
        public static string GameRootPath = Directory.GetCurrentDirectory();
        public static string ConfigPath => Directory.CreateDirectory(Path.Combine(GameRootPath, "BepInEx", "config")).FullName;
        public static string PluginPath => Path.Combine(GameRootPath, "BepInEx", "plugins");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public class PluginInfo
    {
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public readonly PluginInfo Info;
        public readonly ManualLogSource Logger;
        public readonly ConfigFile Config;

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Assembly asm = GetType().Assembly;
            // Location is built here from the plugins folder and the assembly name, not taken from
            // where the assembly was actually loaded, as BepInEx does.
            Info = new PluginInfo { Location = Path.Combine(Paths.PluginPath, asm.GetName().Name, Path.GetFileName(asm.Location)) };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
    }

    // Stand-in only: loads the plugin once a process onto a GameObject kept with DontDestroyOnLoad.
    public static class Chainloader
    {
        private static BaseUnityPlugin loaded;

        public static BaseUnityPlugin Load(Type pluginType)
        {
            if (loaded is not null) return loaded;
            var meta = pluginType.GetCustomAttribute<BepInPlugin>();
            System.Console.WriteLine($"[Info   :   BepInEx] Loading [{meta.Name} {meta.Version}]");
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return loaded = (BaseUnityPlugin)manager.AddComponent(pluginType);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public readonly string SourceName;
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        /// <summary>
        /// Writes straight to the console, while BepInEx passes log events to its listeners.
        /// </summary>
        private void Log(string level, object data) => System.Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}
