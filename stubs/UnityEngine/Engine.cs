// Stand-in for the Unity engine: the frame loop, Time, Debug and SystemInfo.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine;

/// <summary>
/// Not Unity API: the host calls RunFrame once a frame.
/// </summary>
public static class Engine
{
    private static readonly List<MonoBehaviour> Live = new();
    private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();

    public static void RunFrame()
    {
        Time.frameCount++;
        MonoBehaviour[] live = Live.ToArray();
        foreach (MonoBehaviour behaviour in live)
            behaviour.RunStart();
        foreach (MonoBehaviour behaviour in live)
            behaviour.Run("Update");
        foreach (MonoBehaviour behaviour in live)
            behaviour.StepCoroutines();
        foreach (MonoBehaviour behaviour in live)
            behaviour.Run("LateUpdate");
    }

    internal static void Register(MonoBehaviour behaviour) => Live.Add(behaviour);

    internal static void Unregister(MonoBehaviour behaviour) => Live.Remove(behaviour);

    /// <summary>
    /// Calls the parameterless method of that name (any access, on the type or a base below
    /// MonoBehaviour); an exception is logged as one line, like Unity does.
    /// </summary>
    internal static object Invoke(MonoBehaviour behaviour, string name)
    {
        Type type = behaviour.GetType();
        if (!Methods.TryGetValue((type, name), out MethodInfo method))
        {
            for (Type current = type; method == null && current != typeof(MonoBehaviour); current = current.BaseType)
                method = current.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            Methods.Add((type, name), method);
        }

        try
        {
            return method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
        catch (Exception exception)
        {
            LogException(exception);
            return null;
        }
    }

    internal static void LogException(Exception exception) => Console.WriteLine($"{exception.GetType().Name}: {exception.Message}");
}

public static class Time
{
    public static int frameCount { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void LogWarning(object message) => Console.WriteLine(message);
}

public static class SystemInfo
{
    /// <summary>
    /// Settable in the stand-in: the game sets Null on a dedicated server.
    /// </summary>
    public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Vulkan;
}
