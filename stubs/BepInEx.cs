// Stand-in for BepInEx: the plug-in base class, its attributes, its log and the chainloader that starts plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        /// <summary>
        /// The flags argument is dropped here, whereas BepInEx keeps it in the attribute's Flags
        /// property.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);
        void Log(string level, object data) => Console.WriteLine($"[{level} : {SourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Adds each [BepInPlugin] class of the assembly to a new kept GameObject, so that its Awake runs.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            // Dependencies play no part here. The BepInEx chainloader loads a plug-in's
            // dependencies first and skips a plug-in whose hard dependency is missing.
            foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var holder = new GameObject(type.FullName);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                plugins.Add((BaseUnityPlugin)holder.AddComponent(type));
            }
            return plugins;
        }
    }
}
