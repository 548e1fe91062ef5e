// Stand-in for BepInEx: the section and key that name a setting.
using System;

namespace BepInEx.Configuration;

public class ConfigDefinition : IEquatable<ConfigDefinition>
{
    /// <summary>
    /// Unlike BepInEx, which throws on invalid characters, nothing is checked here.
    /// </summary>
    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public string Section { get; }

    public string Key { get; }

    public bool Equals(ConfigDefinition other) =>
        other != null && string.Equals(Section, other.Section, StringComparison.Ordinal)
        && string.Equals(Key, other.Key, StringComparison.Ordinal);

    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

    public override int GetHashCode() => HashCode.Combine(Section, Key);
}
