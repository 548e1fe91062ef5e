// Stand-in for the Unity engine: shaders, materials, textures, meshes and renderers as data (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Shader : Object
{
    private static readonly Dictionary<string, int> PropertyIds = new();
    private static readonly Dictionary<string, Shader> Shaders = new();

    private Shader()
    {
    }

    /// <summary>
    /// True for any shader with a non-empty name, since nothing is drawn; in Unity it reports
    /// whether the shader can run on the current graphics device.
    /// </summary>
    public bool isSupported => !string.IsNullOrEmpty(name);

    public static int PropertyToID(string name) =>
        PropertyIds.TryGetValue(name, out int id) ? id : PropertyIds[name] = PropertyIds.Count + 1;

    /// <summary>
    /// The stand-in has no shader assets: the first lookup of a name makes the shader.
    /// </summary>
    public static Shader Find(string name) =>
        Shaders.TryGetValue(name, out Shader shader) ? shader : Shaders[name] = new Shader { name = name };
}

public class Material : Object
{
    private static readonly int MainTexture = Shader.PropertyToID("_MainTex");
    private readonly Dictionary<int, object> _properties = new();

    public Material(Shader shader)
    {
        this.shader = shader;
    }

    public Shader shader { get; set; }

    public Texture mainTexture
    {
        get => GetTexture(MainTexture);
        set => SetTexture(MainTexture, value);
    }

    public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

    public void SetFloat(int nameID, float value) => _properties[nameID] = value;

    public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

    public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;

    public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

    public Texture GetTexture(int nameID) => Get<Texture>(nameID);

    public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

    /// <summary>
    /// True only once a value has been set for the ID, whereas Unity's HasProperty answers from the
    /// properties the material's shader declares, set or not.
    /// </summary>
    public bool HasProperty(int nameID) => _properties.ContainsKey(nameID);

    private T Get<T>(int nameID) => _properties.TryGetValue(nameID, out object value) && value is T typed ? typed : default;
}

public class Texture : Object
{
}

public class MaterialPropertyBlock
{
    private Dictionary<int, Color> _colors = new();

    public bool isEmpty => _colors.Count == 0;

    public void SetColor(int nameID, Color value) => _colors[nameID] = value;

    public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out Color value) ? value : default;

    public void Clear() => _colors.Clear();

    internal void CopyTo(MaterialPropertyBlock target) => target._colors = new Dictionary<int, Color>(_colors);
}

public class Renderer : Component
{
    private readonly Dictionary<int, MaterialPropertyBlock> _blocks = new();
    private Material[] _materials = Array.Empty<Material>();

    public bool enabled { get; set; } = true;

    /// <summary>
    /// The first material; setting it replaces only the first slot.
    /// </summary>
    public Material sharedMaterial
    {
        get => _materials.Length > 0 ? _materials[0] : null;
        set
        {
            if (_materials.Length == 0)
                _materials = new Material[1];
            _materials[0] = value;
        }
    }

    public Material[] sharedMaterials
    {
        get => (Material[])_materials.Clone();
        set => _materials = (Material[])value.Clone();
    }

    public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
    {
        if (_blocks.TryGetValue(materialIndex, out MaterialPropertyBlock block))
            block.CopyTo(properties);
        else
            properties.Clear();
    }

    public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
    {
        var block = new MaterialPropertyBlock();
        properties.CopyTo(block);
        _blocks[materialIndex] = block;
    }

    internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
    {
        var original = (Renderer)source;
        enabled = original.enabled;
        _materials = original.sharedMaterials;
        foreach (KeyValuePair<int, MaterialPropertyBlock> pair in original._blocks)
            SetPropertyBlock(pair.Value, pair.Key);
    }
}

public class SkinnedMeshRenderer : Renderer
{
    private Transform[] _bones = Array.Empty<Transform>();

    public Mesh sharedMesh { get; set; }

    public Transform rootBone { get; set; }

    public Transform[] bones
    {
        get => (Transform[])_bones.Clone();
        set => _bones = (Transform[])value.Clone();
    }

    public Bounds localBounds { get; set; }

    public bool updateWhenOffscreen { get; set; }

    internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
    {
        base.CopyFrom(source, map);
        var original = (SkinnedMeshRenderer)source;
        sharedMesh = original.sharedMesh;
        rootBone = (Transform)Remap(original.rootBone, map);
        _bones = (Transform[])Remap(original._bones, map);
        localBounds = original.localBounds;
        updateWhenOffscreen = original.updateWhenOffscreen;
    }
}

/// <summary>
/// Mesh data; every array is copied in and out, so stored arrays are never changed in place.
/// </summary>
public class Mesh : Object
{
    private readonly List<int[]> _subMeshes = new() { Array.Empty<int>() };
    private Vector3[] _vertices = Array.Empty<Vector3>();
    private Matrix4x4[] _bindposes = Array.Empty<Matrix4x4>();
    private BoneWeight[] _boneWeights = Array.Empty<BoneWeight>();

    public Vector3[] vertices
    {
        get => (Vector3[])_vertices.Clone();
        set => _vertices = (Vector3[])value.Clone();
    }

    public int subMeshCount
    {
        get => _subMeshes.Count;
        set
        {
            if (value < _subMeshes.Count)
                _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            while (_subMeshes.Count < value)
                _subMeshes.Add(Array.Empty<int>());
        }
    }

    public Matrix4x4[] bindposes
    {
        get => (Matrix4x4[])_bindposes.Clone();
        set => _bindposes = (Matrix4x4[])value.Clone();
    }

    public int bindposeCount => _bindposes.Length;

    public BoneWeight[] boneWeights
    {
        get => (BoneWeight[])_boneWeights.Clone();
        set => _boneWeights = (BoneWeight[])value.Clone();
    }

    /// <summary>
    /// Settable and never checked here, so the array getters work even when it is false; in Unity
    /// it is read-only, and a mesh that is not readable cannot have its data read from script.
    /// </summary>
    public bool isReadable { get; set; } = true;

    public int[] GetTriangles(int submesh) => (int[])_subMeshes[submesh].Clone();

    /// <summary>
    /// Stores any indices as given; Unity checks them against the vertex count and rejects
    /// triangles that point past it.
    /// </summary>
    public void SetTriangles(int[] triangles, int submesh) => _subMeshes[submesh] = (int[])triangles.Clone();

    public void SetTriangles(List<int> triangles, int submesh) => _subMeshes[submesh] = triangles.ToArray();

    internal Mesh Copy()
    {
        var copy = new Mesh
        {
            name = name + "(Clone)",
            _vertices = _vertices,
            _bindposes = _bindposes,
            _boneWeights = _boneWeights,
            isReadable = isReadable
        };
        copy._subMeshes.Clear();
        copy._subMeshes.AddRange(_subMeshes);
        return copy;
    }
}
