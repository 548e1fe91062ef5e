// Stand-in for BepInEx: a plug-in's config file with its bound settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
    /// <summary>
    /// Values read from the file that no Bind has claimed yet; Save writes them back.
    /// </summary>
    private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        if (File.Exists(ConfigFilePath))
        {
            Read();
        }
        else if (saveOnInit)
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>
    /// No check that TomlTypeConverter can convert T, unlike BepInEx, which throws
    /// ArgumentException for an unsupported type.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        ConfigDefinition definition = new ConfigDefinition(section, key);
        if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
        {
            // Throws InvalidCastException when the setting was bound with another type, like BepInEx.
            return (ConfigEntry<T>)existing;
        }

        ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
        _entries[definition] = entry;
        if (_orphans.Remove(definition, out string text))
        {
            entry.SetSerializedValue(text);
        }

        // Saves on every new Bind; BepInEx saves here only while SaveOnConfigSet is true, its
        // default.
        Save();
        return entry;
    }

    public bool Remove(ConfigDefinition key) => _entries.Remove(key) | _orphans.Remove(key);

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        using StreamWriter writer = new StreamWriter(ConfigFilePath, false);
        var sections = _entries.Keys.Concat(_orphans.Keys).GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal);
        foreach (IGrouping<string, ConfigDefinition> section in sections)
        {
            writer.WriteLine($"[{section.Key}]");
            writer.WriteLine();
            foreach (ConfigDefinition definition in section.OrderBy(d => d.Key, StringComparer.Ordinal))
            {
                if (_entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    WriteDescription(writer, entry);
                }

                writer.WriteLine($"{definition.Key} = {entry?.GetSerializedValue() ?? _orphans[definition]}");
                writer.WriteLine();
            }
        }
    }

    private static void WriteDescription(StreamWriter writer, ConfigEntryBase entry)
    {
        ConfigDescription description = entry.Description;
        if (description.Description.Length > 0)
        {
            foreach (string line in description.Description.Split('\n'))
            {
                writer.WriteLine("## " + line);
            }
        }

        writer.WriteLine("# Setting type: " + entry.SettingType.Name);
        writer.WriteLine("# Default value: " + entry.ToText(entry.DefaultValue));
        if (description.AcceptableValues != null)
        {
            writer.WriteLine(description.AcceptableValues.ToDescriptionString());
        }
    }

    /// <summary>
    /// Only a line that begins with '#' is a comment, so values such as #8C6345 survive.
    /// </summary>
    private void Read()
    {
        string section = string.Empty;
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            if (line.StartsWith('#'))
            {
                continue;
            }

            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line.Substring(1, line.Length - 2);
                continue;
            }

            int split = line.IndexOf('=');
            if (split >= 0)
            {
                _orphans[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
        }
    }
}
