// Stand-in for BepInEx: a setting's description, allowed values and tags.
using System;

namespace BepInEx.Configuration;

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        // A null description becomes empty text in this stub, unlike BepInEx, which throws
        // ArgumentNullException.
        Description = description ?? string.Empty;
        AcceptableValues = acceptableValues;
        Tags = tags ?? Array.Empty<object>();
    }

    public string Description { get; }

    public AcceptableValueBase AcceptableValues { get; }

    public object[] Tags { get; }
}
