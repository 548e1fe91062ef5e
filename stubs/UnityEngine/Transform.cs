// Stand-in for the Unity engine: Transform, the hierarchy with position, rotation and scale composed through parents.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    private readonly List<Transform> _children = new();
    private Transform _parent;

    internal Transform()
    {
    }

    public Transform parent
    {
        get => _parent;
        set => SetParent(value, true);
    }

    public int childCount => _children.Count;

    public Vector3 localPosition { get; set; }

    public Quaternion localRotation { get; set; } = Quaternion.identity;

    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position
    {
        get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent is null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    /// <summary>
    /// Multiplies the scales axis by axis and ignores rotation, so under a rotated parent with
    /// non-uniform scale it differs from Unity's lossyScale.
    /// </summary>
    public Vector3 lossyScale => _parent is null ? localScale : Scale(_parent.lossyScale, localScale);

    public Vector3 up => rotation * Vector3.up;

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        Vector3 worldScale = lossyScale;
        AttachTo(parent);
        if (worldPositionStays)
        {
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
        }

        gameObject.Awaken();
    }

    /// <summary>
    /// Finds a direct child by name; "a/b" walks a path of children.
    /// </summary>
    public Transform Find(string name)
    {
        Transform current = this;
        foreach (string part in name.Split('/'))
        {
            current = current._children.Find(child => child.name == part);
            if (current is null)
                return null;
        }

        return current;
    }

    public Transform GetChild(int index) => _children[index];

    public Vector3 TransformPoint(Vector3 position)
    {
        Vector3 point = localPosition + localRotation * Scale(localScale, position);
        return _parent is null ? point : _parent.TransformPoint(point);
    }

    public Vector3 InverseTransformPoint(Vector3 position)
    {
        Vector3 point = _parent is null ? position : _parent.InverseTransformPoint(position);
        return Unscale(Quaternion.Inverse(localRotation) * (point - localPosition));
    }

    public Vector3 TransformVector(Vector3 vector)
    {
        Vector3 result = localRotation * Scale(localScale, vector);
        return _parent is null ? result : _parent.TransformVector(result);
    }

    public Vector3 InverseTransformVector(Vector3 vector)
    {
        Vector3 result = _parent is null ? vector : _parent.InverseTransformVector(vector);
        return Unscale(Quaternion.Inverse(localRotation) * result);
    }

    /// <summary>
    /// Moves this transform under parent keeping its local values, without Awake.
    /// </summary>
    internal void AttachTo(Transform parent)
    {
        _parent?._children.Remove(this);
        _parent = parent;
        parent?._children.Add(this);
    }

    internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
    {
        var original = (Transform)source;
        localPosition = original.localPosition;
        localRotation = original.localRotation;
        localScale = original.localScale;
    }

    private static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    private Vector3 Unscale(Vector3 vector) => new(vector.x / localScale.x, vector.y / localScale.y, vector.z / localScale.z);
}
