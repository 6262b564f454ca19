// Stand-in for the BepInEx loader, which cannot be had here: the plugin base class, its attributes, its log
// (written to the console as "[Level:Source] text"), and a chainloader that adds each [BepInPlugin] class found
// in the DLLs of a folder to its own GameObject, after the plugins it depends on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        /// <summary>
        /// Flags is not kept, so in this stub an absent hard dependency does not stop the plugin
        /// from loading, unlike BepInEx, which skips such a plugin.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        public static void LoadPlugins(string pluginDirectory)
        {
            var pending = Directory.GetFiles(pluginDirectory, "*.dll").SelectMany(TypesIn)
                .Where(type => type.GetCustomAttribute<BepInPlugin>() != null).ToList();
            while (pending.Count > 0)
            {
                // A plugin waits while a plugin it depends on is still to be loaded.
                var next = pending.First(type => !type.GetCustomAttributes<BepInDependency>()
                    .Any(dependency => pending.Any(other => other.GetCustomAttribute<BepInPlugin>().GUID == dependency.DependencyGUID)));
                pending.Remove(next);
                var plugin = next.GetCustomAttribute<BepInPlugin>();
                Log.LogInfo($"Loading [{plugin.Name} {plugin.Version}]");
                // Each plugin gets its own GameObject named after its GUID in this stub, whereas
                // BepInEx adds every plugin as a component of one shared manager object.
                new GameObject(plugin.GUID).AddComponent(next);
            }
        }

        private static IEnumerable<Type> TypesIn(string path)
        {
            try
            {
                return Assembly.LoadFrom(path).GetTypes();
            }
            catch (BadImageFormatException)
            {
                return Type.EmptyTypes;
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }
    }
}
