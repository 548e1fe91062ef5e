using System.Diagnostics.CodeAnalysis;
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
    public abstract ConfigEntryBase BaseConfig { get; }

    /// <summary>
    /// If true, this synced setting forces its value on all clients.
    /// If false, this synced setting follows the server value if present, but otherwise uses the local value. 
    /// </summary>
    public bool SynchronizedConfig = true;

    /// <summary>
    /// Stashes a client's locally chosen value while the server's value is being applied temporarily.
    /// </summary>
    public object? LocalBaseValue;

    protected OwnConfigEntryBase()
    {
    }
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
    public readonly ConfigEntry<T> SourceConfig;

    public SyncedConfigEntry(ConfigEntry<T> sourceConfig) { this.SourceConfig = sourceConfig; }

    public override ConfigEntryBase BaseConfig => SourceConfig;

    public T Value { get => SourceConfig.Value; set => SourceConfig.Value = value; }

    /// <summary>
    /// A non-null LocalBaseValue means a server value is in force, so the local choice is stashed
    /// instead of overwriting it. A stashed null reads the same as none.
    /// </summary>
    public void AssignLocalValue(T value)
    {
        if (LocalBaseValue == null)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
    public T Value
    {
        get => (T)BoxedValue;
        set => BoxedValue = value;
    }

    /// <summary>
    /// The value defaults to T's default; the ! only silences nullable warnings.
    /// </summary>
    public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!, int priority = 0) :
        base(configSync, identifier, typeof(T), priority)
    {
        Value = value;
    }

    /// <summary>
    /// When localIsOwner is true the value is set directly; otherwise only LocalBaseValue takes it.
    /// </summary>
    public void AssignLocalValue(T value)
    {
        if (localIsOwner)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}
