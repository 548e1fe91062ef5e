/*
 * Forces a server's BepInEx config values onto its clients and gates clients by mod version,
 * through Harmony patches on ZNet. Every ConfigSync joins the static ConfigSyncs list, and the
 * patches walk that list. At ZNet.Awake each instance registers its version RPC on a server or its
 * values RPC on a client. On a new connection a client sends its CurrentVersion, and in
 * RPC_PeerInfo the server either refuses the peer or sends it one package of all values. The
 * client applies those values after stashing its own, and on RemovePeer it puts its own values
 * back. Instances must exist before ZNet.Awake, since only that patch registers their RPCs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace ServerSync;

/// <summary>
/// Forces the server's values of the added entries onto every client while it is connected, and
/// turns away clients without this mod or with a version below MinimumRequiredVersion.
/// </summary>
[PublicAPI]
internal sealed class ConfigSync
{
    /// <summary>
    /// Filled only by the constructor. The patches walk it in order of construction, so the first
    /// instance that refuses a client names the reason.
    /// </summary>
    internal static readonly List<ConfigSync> ConfigSyncs = new();

    public readonly string Name;
    public string? DisplayName;
    public string? CurrentVersion;
    /// <summary>
    /// The server falls back to CurrentVersion when this is null. The client compares the server's
    /// version against it with no fallback, so null there skips that check.
    /// </summary>
    public string? MinimumRequiredVersion;
    /// <summary>
    /// When false, CheckClientVersion lets every client in, with or without this mod.
    /// </summary>
    public bool ModRequired;
    /// <summary>
    /// Read-only marking needs both this and the entry's SynchronizedConfig, and it is set each
    /// time a server value is applied.
    /// </summary>
    public bool IsLocked;

    /// <summary>
    /// True once this peer's values are final: at once on a server or local game, on a client once
    /// the server's values have arrived.
    /// </summary>
    public bool InitialSyncDone { get; private set; }

    /// <summary>
    /// Both lists go into one package and are applied in list order.
    /// </summary>
    private readonly List<OwnConfigEntryBase> _configEntries = new();
    private readonly List<CustomSyncedValueBase> _customValues = new();
    /// <summary>
    /// On a server, the version each connecting client reported.
    /// </summary>
    private readonly Dictionary<long, string> _clientVersions = new();
    /// <summary>
    /// On a client, the server's values by entry, kept for entries added after the sync.
    /// </summary>
    private readonly Dictionary<string, string> _serverValues = new(StringComparer.Ordinal);

    public ConfigSync(string name)
    {
        Name = name;
        ConfigSyncs.Add(this);
    }

    /// <summary>
    /// With Name "Tools" these are "Tools VersionCheck" and "Tools ConfigSync". Server and client
    /// must use the same Name for the RPCs to meet.
    /// </summary>
    private string VersionCheckRpc => Name + " VersionCheck";
    private string ConfigRpc => Name + " ConfigSync";

    public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
    {
        SyncedConfigEntry<T> syncedEntry = new(configEntry);
        _configEntries.Add(syncedEntry);
        // An entry added after the server's values arrived still takes the server value from the
        // kept copy.
        if (_serverValues.TryGetValue(EntryKey(syncedEntry), out string value))
        {
            ApplyServerValue(syncedEntry, value);
        }

        return syncedEntry;
    }

    internal void AddCustomValue(CustomSyncedValueBase customValue)
    {
        _customValues.Add(customValue);
        // Comparing right to left sorts by descending Priority: priorities 1, 5, 3 give 5, 3, 1,
        // the order in which values are sent and applied. List.Sort is unstable, so equal
        // priorities need not keep their order of addition.
        _customValues.Sort((left, right) => right.Priority.CompareTo(left.Priority));
        if (_serverValues.TryGetValue(CustomKey(customValue), out string value))
        {
            ApplyServerValue(customValue, value);
        }
    }

    /// <summary>
    /// Section "General" and key "Speed" give "General\nSpeed". A custom value "recipes" gives
    /// "\nrecipes", which can only match an entry whose section is empty.
    /// </summary>
    private static string EntryKey(OwnConfigEntryBase entry) =>
        entry.BaseConfig.Definition.Section + "\n" + entry.BaseConfig.Definition.Key;

    private static string CustomKey(CustomSyncedValueBase customValue) => "\n" + customValue.Identifier;

    internal void Start(bool isServer)
    {
        if (isServer)
        {
            // A server's values are its own, so there is nothing to wait for.
            InitialSyncDone = true;
            ZRoutedRpc.instance.Register(VersionCheckRpc, ReceiveClientVersion);
        }
        else
        {
            ZRoutedRpc.instance.Register(ConfigRpc, ReceiveServerValues);
        }
    }

    internal void ReceiveClientVersion(long sender, ZPackage package)
    {
        // Keyed by peer uid. A later report from the same peer replaces the earlier one, and
        // nothing here removes entries.
        _clientVersions[sender] = package.ReadString();
    }

    internal void SendVersion(long server)
    {
        // A null CurrentVersion is sent as empty, which IsBelow counts as below any set minimum.
        ZPackage package = new();
        package.Write(CurrentVersion ?? string.Empty);
        ZRoutedRpc.instance.InvokeRoutedRPC(server, VersionCheckRpc, package);
    }

    /// <summary>
    /// Returns why the client must be turned away, or null.
    /// </summary>
    internal string? CheckClientVersion(long client)
    {
        if (!ModRequired)
        {
            return null;
        }

        // With MinimumRequiredVersion null and CurrentVersion "1.4.0", clients need at least
        // 1.4.0.
        string required = MinimumRequiredVersion ?? CurrentVersion ?? "0";
        // A client without this mod never sent the version RPC, so it has no entry and is refused.
        if (!_clientVersions.TryGetValue(client, out string clientVersion))
        {
            return $"{DisplayName ?? Name} is not installed; this server requires version {required} or newer.";
        }

        return IsBelow(clientVersion, required)
            ? $"{DisplayName ?? Name} {clientVersion} is too old; this server requires version {required} or newer."
            : null;
    }

    /// <summary>
    /// With no minimum, nothing is below it; otherwise a version that does not parse counts as
    /// below. Version ranks unset parts lower, so "1.2" is below "1.2.0".
    /// </summary>
    private static bool IsBelow(string version, string? minimum)
    {
        return !string.IsNullOrEmpty(minimum) &&
               (!Version.TryParse(version, out Version parsed) || parsed < Version.Parse(minimum));
    }

    internal void SendValues(long client)
    {
        ZRoutedRpc.instance.InvokeRoutedRPC(client, ConfigRpc, CreateValuesPackage());
    }

    /// <summary>
    /// Layout: version string, int count, then count key/value string pairs, read back in the same
    /// order by ReceiveServerValues. Every entry is sent, whatever its SynchronizedConfig.
    /// </summary>
    internal ZPackage CreateValuesPackage()
    {
        ZPackage package = new();
        package.Write(CurrentVersion ?? string.Empty);
        package.Write(_configEntries.Count + _customValues.Count);
        foreach (OwnConfigEntryBase entry in _configEntries)
        {
            package.Write(EntryKey(entry));
            package.Write(entry.BaseConfig.GetSerializedValue());
        }

        // Custom values travel as the invariant string of their type's TypeConverter, and a null
        // result becomes empty. The same converter parses the string back on the client.
        foreach (CustomSyncedValueBase customValue in _customValues)
        {
            package.Write(CustomKey(customValue));
            package.Write(TypeDescriptor.GetConverter(customValue.Type).ConvertToInvariantString(customValue.BoxedValue) ?? string.Empty);
        }

        return package;
    }

    internal void ReceiveServerValues(long sender, ZPackage package)
    {
        string serverVersion = package.ReadString();
        // Only MinimumRequiredVersion counts here, not CurrentVersion, so a null or empty value
        // accepts any server.
        if (IsBelow(serverVersion, MinimumRequiredVersion))
        {
            string reason = $"{DisplayName ?? Name} {serverVersion} on the server is too old; this client requires version {MinimumRequiredVersion} or newer.";
            Debug.LogWarning(reason);
            // Returning before the values are read leaves InitialSyncDone false and the local
            // values in place.
            ZNet.instance.Disconnect(ZNet.instance.GetPeer(sender), reason);
            return;
        }

        int count = package.ReadInt();
        for (int index = 0; index < count; index++)
        {
            // C# evaluates the indexer argument before the right-hand side, so the key is read
            // before its value, matching the write order. Keys from earlier packages stay until
            // RestoreLocalValues clears them.
            _serverValues[package.ReadString()] = package.ReadString();
        }

        foreach (OwnConfigEntryBase entry in _configEntries)
        {
            if (_serverValues.TryGetValue(EntryKey(entry), out string value))
            {
                ApplyServerValue(entry, value);
            }
        }

        foreach (CustomSyncedValueBase customValue in _customValues)
        {
            if (_serverValues.TryGetValue(CustomKey(customValue), out string value))
            {
                ApplyServerValue(customValue, value);
            }
        }

        // Set only after every known entry and custom value holds the server's value.
        InitialSyncDone = true;
        Debug.Log($"Received the server's configuration for {DisplayName ?? Name} ({count} values).");
    }

    private void ApplyServerValue(OwnConfigEntryBase entry, string value)
    {
        // The local choice is stashed once, before the first server value replaces it.
        entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
        // SetSerializedValue parses the text the server produced with GetSerializedValue.
        entry.BaseConfig.SetSerializedValue(value);
        SetReadOnly(entry, IsLocked && entry.SynchronizedConfig);
    }

    private static void ApplyServerValue(CustomSyncedValueBase customValue, string value)
    {
        // ??= keeps the first stash, so a second package cannot overwrite the local value with an
        // earlier server value.
        customValue.LocalBaseValue ??= customValue.BoxedValue;
        // RestoreLocalValues selects custom values by this flag.
        customValue.localIsOwner = false;
        customValue.BoxedValue = TypeDescriptor.GetConverter(customValue.Type).ConvertFromInvariantString(value);
    }

    private static void SetReadOnly(OwnConfigEntryBase entry, bool readOnly)
    {
        // Every ConfigurationManagerAttributes tag is updated; an entry without one is left as it
        // is.
        foreach (ConfigurationManagerAttributes attributes in entry.BaseConfig.Description.Tags.OfType<ConfigurationManagerAttributes>())
        {
            attributes.ReadOnly = readOnly;
        }
    }

    /// <summary>
    /// Runs when a client leaves its server: every stashed local value comes back.
    /// </summary>
    internal void RestoreLocalValues()
    {
        // Only entries that received a server value carry a stash. Clearing it lets a later server
        // stash afresh.
        foreach (OwnConfigEntryBase entry in _configEntries.Where(entry => entry.LocalBaseValue != null))
        {
            entry.BaseConfig.BoxedValue = entry.LocalBaseValue;
            entry.LocalBaseValue = null;
            SetReadOnly(entry, false);
        }

        foreach (CustomSyncedValueBase customValue in _customValues.Where(customValue => !customValue.localIsOwner))
        {
            customValue.BoxedValue = customValue.LocalBaseValue;
            customValue.LocalBaseValue = null;
            customValue.localIsOwner = true;
        }

        // Clearing keeps a later connection, or entries added after leaving, from taking this
        // server's values.
        _serverValues.Clear();
        InitialSyncDone = false;
        Debug.Log($"Restored the local configuration for {DisplayName ?? Name}.");
    }
}

[HarmonyPatch(typeof(ZNet), "Awake")]
internal static class StartConfigSyncPatch
{
    private static void Postfix(ZNet __instance)
    {
        foreach (ConfigSync configSync in ConfigSync.ConfigSyncs)
        {
            // IsServer picks which of the two RPCs each instance registers.
            configSync.Start(__instance.IsServer());
        }
    }
}

[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
internal static class SendConfigSyncVersionPatch
{
    /// <summary>
    /// A client reports its version before its peer info, so the server has it when it decides.
    /// </summary>
    private static void Postfix(ZNet __instance, ZNetPeer peer)
    {
        // Only a client reports its versions; the server stores them through ReceiveClientVersion.
        if (__instance.IsServer())
        {
            return;
        }

        foreach (ConfigSync configSync in ConfigSync.ConfigSyncs)
        {
            configSync.SendVersion(peer.m_uid);
        }
    }
}

[HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
internal static class CheckConfigSyncVersionPatch
{
    /// <summary>
    /// Returns false to turn the client away when any mod refuses it; otherwise the server's values
    /// are sent before the client is accepted.
    /// </summary>
    private static bool Prefix(ZNet __instance, ZNetPeer peer)
    {
        // Returning true lets the original RPC_PeerInfo run, so on a client nothing is checked.
        if (!__instance.IsServer())
        {
            return true;
        }

        foreach (ConfigSync configSync in ConfigSync.ConfigSyncs)
        {
            string? reason = configSync.CheckClientVersion(peer.m_uid);
            if (reason != null)
            {
                Debug.LogWarning($"Turning away peer {peer.m_uid}: {reason}");
                __instance.Disconnect(peer, reason);
                // False skips the original RPC_PeerInfo, so the client is never accepted and later
                // instances are not asked.
                return false;
            }
        }

        // Values go out only after every instance has accepted the client, and before the original
        // method runs.
        foreach (ConfigSync configSync in ConfigSync.ConfigSyncs)
        {
            configSync.SendValues(peer.m_uid);
        }

        return true;
    }
}

[HarmonyPatch(typeof(ZNet), "RemovePeer")]
internal static class RestoreConfigSyncPatch
{
    private static void Postfix(ZNet __instance)
    {
        // Only a client restores, and on a client every removed peer restores every instance.
        if (__instance.IsServer())
        {
            return;
        }

        foreach (ConfigSync configSync in ConfigSync.ConfigSyncs)
        {
            configSync.RestoreLocalValues();
        }
    }
}
