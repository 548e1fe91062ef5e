using System.Collections.Generic;
using UnityEngine;

namespace SummonNPC;

/// <summary>
/// Applies a world-space offset in a body's own coordinate space to a skinned
/// renderer's actual deforming bones.
/// </summary>
internal sealed class SkeletonHelmetBoneOffset : MonoBehaviour
{
    private readonly Dictionary<Transform, Transform> _boneProxies = new();
    private Transform _reference;
    private Vector3 _localOffset;

    /// <summary>
    /// Stores the offset in the reference's space, so each frame it turns and scales with the
    /// reference.
    /// </summary>
    internal void Initialize(Transform reference, Vector3 worldOffset)
    {
        _reference = reference;
        _localOffset = reference.InverseTransformVector(worldOffset);

        foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            Transform[] bones = renderer.bones;
            for (int index = 0; index < bones.Length; index++)
            {
                Transform bone = bones[index];
                if (bone == null)
                {
                    continue;
                }

                // Give each helmet a child proxy of the shared bone and bind that
                // proxy instead; LateUpdate anchors it after its parent moves,
                // without stacking offsets or moving the shared bone itself.
                if (!_boneProxies.TryGetValue(bone, out Transform helmetBone))
                {
                    var proxy = new GameObject("SummonNPC_HelmetBoneOffset");
                    helmetBone = proxy.transform;
                    helmetBone.SetParent(bone, false);
                    helmetBone.position = bone.position + worldOffset;
                    _boneProxies.Add(bone, helmetBone);
                }

                bones[index] = helmetBone;
            }

            // The bones getter returns a copy, so the edited array must be assigned back.
            renderer.bones = bones;
        }

        if (_boneProxies.Count == 0)
        {
            SummonNpcPlugin.LogSource.LogWarning("Could not find skinned helmet bones; skeleton helmet fit was not adjusted.");
        }
    }

    /// <summary>
    /// Runs after animation has posed the bones, so proxies follow the current pose and the offset
    /// never stacks.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 worldOffset = _reference.TransformVector(_localOffset);
        foreach (KeyValuePair<Transform, Transform> boneProxy in _boneProxies)
        {
            if (boneProxy.Key != null && boneProxy.Value != null)
            {
                boneProxy.Value.position = boneProxy.Key.position + worldOffset;
            }
        }
    }

    /// <summary>
    /// Proxies are children of shared bones, not of this object, so they must be destroyed
    /// explicitly.
    /// </summary>
    private void OnDestroy()
    {
        foreach (Transform proxy in _boneProxies.Values)
        {
            if (proxy != null)
            {
                Destroy(proxy.gameObject);
            }
        }
    }
}
