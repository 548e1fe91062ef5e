// Stand-in for the Unity engine: the base object (name, Destroy, null semantics, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    private static int _nextId;
    private readonly int _id = ++_nextId;

    public virtual string name { get; set; } = string.Empty;

    internal bool IsDestroyed { get; set; }

    public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, default);

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, default);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        Clone(original, null, position, rotation);

    /// <summary>
    /// Immediate: OnDestroy runs, then the object (a GameObject with its children and components) is null.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj != null)
            obj.DestroyNow();
    }

    /// <summary>
    /// The stand-in loads no scenes, so nothing is ever unloaded.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    public static bool operator ==(Object x, Object y) =>
        x is null || x.IsDestroyed ? y is null || y.IsDestroyed : ReferenceEquals(x, y);

    public static bool operator !=(Object x, Object y) => !(x == y);

    public static implicit operator bool(Object exists) => exists != null;

    public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;

    public override int GetHashCode() => _id;

    internal virtual void DestroyNow() => IsDestroyed = true;

    /// <summary>
    /// Points references into the copied hierarchy at their copies; arrays and List&lt;T&gt; are copied.
    /// </summary>
    internal static object Remap(object value, Dictionary<Object, Object> map)
    {
        if (value is Object obj)
            return map.TryGetValue(obj, out Object copy) ? copy : obj;
        if (value is Array array)
        {
            var copy = (Array)array.Clone();
            for (int index = 0; index < copy.Length; index++)
                copy.SetValue(Remap(array.GetValue(index), map), index);
            return copy;
        }

        if (value is IList list && value.GetType() is { IsGenericType: true } type && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var copy = (IList)Activator.CreateInstance(type);
            foreach (object item in list)
                copy.Add(Remap(item, map));
            return copy;
        }

        return value;
    }

    private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
    {
        Object source = original;
        if (source is Mesh mesh)
            return (T)(Object)mesh.Copy();

        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        // An original that is neither a Mesh, a GameObject nor a Component, such as a Material or
        // Texture, fails the cast here with an InvalidCastException, whereas Unity's Instantiate
        // copies such assets.
        GameObject sourceObject = source as GameObject ?? ((Component)source).gameObject;
        GameObject root = sourceObject.CloneTree(map);
        root.name = sourceObject.name + "(Clone)";
        foreach (KeyValuePair<Object, Object> pair in map)
            (pair.Value as Component)?.CopyFrom((Component)pair.Key, map);

        root.transform.AttachTo(parent);
        if (position.HasValue)
        {
            root.transform.position = position.Value;
            root.transform.rotation = rotation;
        }

        root.Awaken();
        return (T)map[source];
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}
