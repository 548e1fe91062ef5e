// Stand-in for BepInEx: the loader that starts every plug-in in the plugins folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static void Start(string bepInExRootPath)
    {
        Paths.BepInExRootPath = Path.GetFullPath(bepInExRootPath);
        Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(Paths.BepInExRootPath, "config")).FullName;
        Paths.PluginPath = Directory.CreateDirectory(Path.Combine(Paths.BepInExRootPath, "plugins")).FullName;
        ManualLogSource log = new ManualLogSource("BepInEx");
        GameObject manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        AssemblyLoadContext.Default.Resolving += ResolveFromPlugins;

        foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(file).GetTypes();
            }
            catch (Exception e)
            {
                log.LogError($"Could not load {file}: {e.Message}");
                continue;
            }

            // Plug-ins are added in file and type order with no dependency checks, unlike BepInEx,
            // which sorts them by their BepInDependency attributes and skips those missing a hard
            // dependency.
            foreach (Type type in types.Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(BaseUnityPlugin))))
            {
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null)
                {
                    continue;
                }

                log.LogInfo($"Loading [{info.Name} {info.Version}]");
                try
                {
                    manager.AddComponent(type);
                }
                catch (Exception e)
                {
                    log.LogError($"Error loading [{info.Name} {info.Version}]: {e}");
                }
            }
        }
    }

    private static Assembly ResolveFromPlugins(AssemblyLoadContext context, AssemblyName name)
    {
        string file = Directory.GetFiles(Paths.PluginPath, name.Name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
        return file == null ? null : context.LoadFromAssemblyPath(file);
    }
}
