// Stand-in for BepInEx: the values a setting accepts.
using System;
using System.Linq;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    public abstract bool IsValid(object value);

    /// <summary>
    /// The comment line that the config file shows above the setting.
    /// </summary>
    public abstract string ToDescriptionString();
}

public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
{
    public AcceptableValueList(params T[] acceptableValues)
    {
        AcceptableValues = acceptableValues;
    }

    public T[] AcceptableValues { get; }

    public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));

    public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
}
