/*
 * Gives the skeleton body a chest-armor overlay. Create maps each player body bone to the matching
 * skeleton bone and keeps the submesh 0 triangles that touch a spine-weighted vertex. It then
 * places a hidden renderer beside the skeleton body. ApplyArmor takes a chest item hash and hides
 * the overlay. It shows it again only for a listed or ArmorTunic prefab whose armor material has a
 * chest texture. The material is made on the first such call and destroyed with the component.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using StringComparer = System.StringComparer;

namespace SummonNPC;

/// <summary>
/// A SkinnedMeshRenderer that reuses the player's own skinned mesh (filtered to
/// torso-heavy triangles), bone-mapped onto the skeleton's bones, with its own
/// material driven by the equipped chest armor's _ChestTex/_ChestBumpMap.
/// </summary>
internal sealed class SkeletonChestOverlay : MonoBehaviour
{
    /// <summary>
    /// Ordinal, case-sensitive names; ApplyArmor also accepts any name starting with ArmorTunic.
    /// </summary>
    private static readonly HashSet<string> OverlayChestPrefabs = new(StringComparer.Ordinal)
    {
        "ArmorBronzeChest",
        "ArmorLeatherChest",
        "ArmorPaddedCuirass",
        "ArmorRagsChest",
        "ArmorTrollLeatherChest",
        "ArmorDress1",
        "ArmorDress2",
        "ArmorDress3",
        "ArmorDress4",
        "ArmorDress5",
        "ArmorDress6",
        "ArmorDress7",
        "ArmorDress8",
        "ArmorDress9",
        "ArmorDress10"
    };

    private static readonly int ChestTexture = Shader.PropertyToID("_ChestTex");
    private static readonly int ChestBump = Shader.PropertyToID("_ChestBumpMap");

    [SerializeField] private Shader _shader; // skeleton's own material shader, reused with our own property set

    private Material _material;

    internal static SkeletonChestOverlay Create(VisEquipment player, VisEquipment skeleton)
    {
        // A null player yields null here, so the check returns before player is dereferenced;
        // skeleton is dereferenced directly.
        SkinnedMeshRenderer playerBody = player?.m_bodyModel;
        SkinnedMeshRenderer skeletonBody = skeleton.m_bodyModel;
        if (playerBody == null || skeletonBody == null)
        {
            SummonNpcPlugin.LogSource.LogWarning("Cannot create skeleton chest overlay: body data is unavailable.");
            return null;
        }

        if (player == null || player.m_models == null || player.m_models.Length == 0 || player.m_models[0].m_mesh == null)
        {
            SummonNpcPlugin.LogSource.LogWarning("Cannot create skeleton chest overlay: body data is unavailable.");
            return null;
        }

        Mesh source = player.m_models[0].m_mesh;
        Transform[] playerBones = playerBody.bones;
        // The mesh must be readable for boneWeights and GetTriangles. The bone count must equal
        // the bind-pose count so the weights' bone indices line up with the array built below.
        if (!source.isReadable || source.subMeshCount == 0 || playerBones.Length != source.bindposeCount)
        {
            SummonNpcPlugin.LogSource.LogWarning("Cannot create skeleton chest overlay: player mesh is incompatible.");
            return null;
        }

        // bones[i] is the skeleton bone standing in for player bone i, which keeps the copied
        // mesh's indices and bind poses valid. spineBones[i] marks names containing 'spine',
        // ignoring case.
        var bones = new Transform[playerBones.Length];
        var spineBones = new bool[playerBones.Length];
        for (int index = 0; index < playerBones.Length; index++)
        {
            Transform bone = RegisterSummonNpcPatch.FindMatchingBone(playerBody.rootBone, skeletonBody.rootBone, playerBones[index]);
            if (bone == null)
            {
                SummonNpcPlugin.LogSource.LogWarning(
                    $"Cannot create skeleton chest overlay: player bone '{playerBones[index]?.name}' is missing.");
                return null;
            }

            bones[index] = bone;
            spineBones[index] = playerBones[index].name.IndexOf("spine", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        BoneWeight[] weights = source.boneWeights;
        // Only submesh 0 is filtered; the other submeshes are dropped when the copy is cut to one
        // submesh.
        int[] indices = source.GetTriangles(0);
        var triangles = new List<int>();

        // The + 2 guard ignores a trailing partial triple. A triangle is kept if any one vertex is
        // torso-weighted, so triangles straddling the torso edge stay whole.
        for (int index = 0; index + 2 < indices.Length; index += 3)
        {
            int vertexA = indices[index];
            int vertexB = indices[index + 1];
            int vertexC = indices[index + 2];
            if (IsTorsoVertex(vertexA, weights, spineBones) ||
                IsTorsoVertex(vertexB, weights, spineBones) ||
                IsTorsoVertex(vertexC, weights, spineBones))
            {
                triangles.Add(vertexA);
                triangles.Add(vertexB);
                triangles.Add(vertexC);
            }
        }

        if (triangles.Count == 0)
        {
            SummonNpcPlugin.LogSource.LogWarning("Cannot create skeleton chest overlay: no torso triangles were found.");
            return null;
        }

        // The copy keeps every vertex, weight and bind pose of the player mesh; only its index
        // data is replaced.
        Mesh mesh = Instantiate(source);
        mesh.name = "SummonNPC_ChestOverlay";
        mesh.subMeshCount = 1;
        mesh.SetTriangles(triangles, 0);

        var overlay = new GameObject("SummonNPC_ChestOverlay");
        Transform output = overlay.transform;
        // Matching the skeleton body's parent and local transform puts the overlay in the same
        // space.
        output.SetParent(skeletonBody.transform.parent, false);
        output.localPosition = skeletonBody.transform.localPosition;
        output.localRotation = skeletonBody.transform.localRotation;
        output.localScale = skeletonBody.transform.localScale;

        var renderer = overlay.AddComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = mesh;
        renderer.rootBone = skeletonBody.rootBone;
        renderer.bones = bones;
        renderer.localBounds = playerBody.localBounds;
        renderer.updateWhenOffscreen = true;
        // The overlay starts hidden; only ApplyArmor turns it on.
        renderer.enabled = false;

        if (SummonNpcPlugin.DebugLogging.Value)
        {
            SummonNpcPlugin.LogSource.LogInfo($"Created skeleton chest overlay with {triangles.Count / 3} torso triangles.");
        }

        // Reuse the skeleton's shader so the overlay matches its skinned material,
        // while textures are set once the armor is known.
        var component = overlay.AddComponent<SkeletonChestOverlay>();
        // Without a shared material the shader stays null, and ApplyArmor then warns and keeps the
        // overlay hidden.
        component._shader = skeletonBody.sharedMaterial != null ? skeletonBody.sharedMaterial.shader : null;
        return component;
    }

    private static bool IsTorsoVertex(int index, BoneWeight[] weights, bool[] spineBones)
    {
        if (index < 0 || index >= weights.Length)
        {
            return false;
        }

        BoneWeight weight = weights[index];
        float torso = BoneContribution(weight.boneIndex0, weight.weight0, spineBones) +
                      BoneContribution(weight.boneIndex1, weight.weight1, spineBones) +
                      BoneContribution(weight.boneIndex2, weight.weight2, spineBones) +
                      BoneContribution(weight.boneIndex3, weight.weight3, spineBones);
        // Sums the influences that fall on spine bones. Example: 0.6 on an arm and 0.4 on a spine
        // bone gives 0.4, which counts as torso; 0.8 and 0.2 gives 0.2, which does not.
        return torso >= 0.25f;
    }

    private static float BoneContribution(int index, float weight, bool[] spineBones)
    {
        // Out-of-range bone indices count as 0 instead of throwing.
        return index >= 0 && index < spineBones.Length && spineBones[index] ? weight : 0f;
    }

    /// <summary>
    /// Because the renderer is hidden first, every early return leaves the overlay hidden. This
    /// happens for hash 0, an unknown or unlisted prefab, a missing texture or shader, and when
    /// there is no graphics device.
    /// </summary>
    internal void ApplyArmor(int hash)
    {
        var renderer = GetComponent<SkinnedMeshRenderer>();
        renderer.enabled = false;
        if (hash == 0)
        {
            return;
        }

        GameObject prefab = ObjectDB.instance?.GetItemPrefab(hash);
        if (prefab == null)
        {
            SummonNpcPlugin.LogSource.LogWarning($"Cannot apply skeleton chest overlay: missing armor hash {hash}.");
            return;
        }

        if (!OverlayChestPrefabs.Contains(prefab.name) && !prefab.name.StartsWith("ArmorTunic", System.StringComparison.Ordinal))
        {
            return;
        }

        Material armorMaterial = prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_armorMaterial;
        Texture texture = armorMaterial != null && armorMaterial.HasProperty(ChestTexture)
            ? armorMaterial.GetTexture(ChestTexture)
            : null;
        if (texture == null)
        {
            SummonNpcPlugin.LogSource.LogWarning($"Cannot apply skeleton chest overlay: '{prefab.name}' has no chest texture.");
            return;
        }

        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
        {
            return;
        }

        // Owned by this overlay and destroyed with it.
        if (_material == null)
        {
            // The shader is checked only until the material exists; after that, each call just
            // swaps textures.
            if (_shader == null || !_shader.isSupported)
            {
                SummonNpcPlugin.LogSource.LogWarning("Cannot apply skeleton chest overlay: the skeleton shader is unavailable.");
                return;
            }

            _material = new Material(_shader);
            _material.SetFloat("_Cutoff", 0.3f);
            renderer.sharedMaterial = _material;
        }

        _material.mainTexture = texture;
        // When the armor lacks _ChestBumpMap, _BumpMap is set to null, so a previous chest's bump
        // map does not linger.
        _material.SetTexture("_BumpMap", armorMaterial != null && armorMaterial.HasProperty(ChestBump)
            ? armorMaterial.GetTexture(ChestBump)
            : null);
        renderer.enabled = true;
        if (SummonNpcPlugin.DebugLogging.Value)
        {
            SummonNpcPlugin.LogSource.LogInfo($"Applied skeleton chest overlay for '{prefab.name}'.");
        }
    }

    private void OnDestroy()
    {
        if (_material != null)
        {
            Destroy(_material);
        }
    }
}
