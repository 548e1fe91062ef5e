using System;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal abstract class CustomSyncedValueBase
{
    public readonly string Identifier;
    public readonly Type Type;
    /// <summary>
    /// Values with a higher priority are applied first when the server's values arrive.
    /// </summary>
    public readonly int Priority;

    /// <summary>
    /// Stashes the local value while the server's value is in force.
    /// </summary>
    public object? LocalBaseValue;

    /// <summary>
    /// True where this peer is the source of the value: a server, a local game, or no session.
    /// </summary>
    internal bool localIsOwner = true;

    public object? BoxedValue { get; set; }

    protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
    {
        Identifier = identifier;
        Type = type;
        Priority = priority;
        configSync.AddCustomValue(this);
    }
}
