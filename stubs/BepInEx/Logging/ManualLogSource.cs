// Stand-in for BepInEx: a named log that writes one console line per message.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    private readonly string _sourceName;

    public ManualLogSource(string sourceName)
    {
        _sourceName = sourceName;
    }

    public void LogInfo(object data) => Write("Info", data);

    public void LogWarning(object data) => Write("Warning", data);

    public void LogError(object data) => Write("Error", data);

    /// <summary>
    /// Console.Out flushes each line, so a parent process reading the output sees it at once.
    /// </summary>
    private void Write(string level, object data) => Console.Out.WriteLine($"[{level}:{_sourceName}] {data}");
}
