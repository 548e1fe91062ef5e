// Stand-in for BepInEx: the folders that the loader sets up.
namespace BepInEx;

public static class Paths
{
    public static string BepInExRootPath { get; internal set; }

    public static string ConfigPath { get; internal set; }

    public static string PluginPath { get; internal set; }
}
