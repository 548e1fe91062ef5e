// Stand-in for BepInEx: a bound setting and its value as text.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BepInEx.Configuration;

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        ConfigFile = configFile;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description ?? new ConfigDescription(string.Empty);
    }

    public ConfigFile ConfigFile { get; }

    public ConfigDefinition Definition { get; }

    public ConfigDescription Description { get; }

    public Type SettingType { get; }

    public object DefaultValue { get; }

    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => ToText(BoxedValue);

    /// <summary>
    /// Text that does not convert to the setting's type is ignored.
    /// </summary>
    public void SetSerializedValue(string value)
    {
        object converted;
        try
        {
            converted = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value);
        }
        catch (Exception)
        {
            return;
        }

        BoxedValue = converted;
    }

    /// <summary>
    /// Booleans are written in lower case, as BepInEx writes them.
    /// </summary>
    internal string ToText(object value)
    {
        string text = TypeDescriptor.GetConverter(SettingType).ConvertToInvariantString(value);
        return value is bool ? text.ToLowerInvariant() : text;
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(configFile, definition, typeof(T), defaultValue, description)
    {
        _value = defaultValue;
    }

    /// <summary>
    /// A value that the acceptable values refuse leaves the old value in place.
    /// </summary>
    public T Value
    {
        get => _value;
        set
        {
            if (Description.AcceptableValues?.IsValid(value) != false)
            {
                _value = value;
            }
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }
}
