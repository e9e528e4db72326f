// Stand-in for BepInEx's chain loader and for the game engine, neither of which a registry serves:
// Load creates the plug-ins of the given assemblies and calls their Awake, as the two do in a game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx.Bootstrap
{
    public class PluginInfo
    {
        /// <summary>
        /// Null for a plug-in that was found but did not start.
        /// </summary>
        public BaseUnityPlugin Instance { get; set; }
    }

    public static class Chainloader
    {
        static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Loads every plug-in class of the assemblies, each after the plug-ins that it depends on.
        /// One whose dependency is neither loaded nor in PluginInfos is skipped.
        /// </summary>
        public static void Load(params Assembly[] assemblies)
        {
            var plugins = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            var visited = new HashSet<string>();
            foreach (var guid in plugins.Keys)
                Load(guid, plugins, visited);
        }

        static void Load(string guid, Dictionary<string, Type> plugins, HashSet<string> visited)
        {
            if (!visited.Add(guid)) return;
            var type = plugins[guid];
            var dependencies = type.GetCustomAttributes<BepInDependency>().Select(d => d.DependencyGUID).ToList();
            foreach (var dep in dependencies.Where(plugins.ContainsKey))
                Load(dep, plugins, visited);
            var missing = dependencies.FirstOrDefault(d => !PluginInfos.ContainsKey(d));
            if (missing != null)
            {
                Log.LogWarning("Skipping " + guid + ": dependency " + missing + " is missing");
                return;
            }
            var plugin = (BaseUnityPlugin)Activator.CreateInstance(type);
            PluginInfos[guid] = new PluginInfo { Instance = plugin };
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(plugin, null);
        }
    }
}
