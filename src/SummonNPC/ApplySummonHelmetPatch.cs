/*
 * The Prefix swaps a summon's helmet for the configured one, and on the skeleton body the Postfix
 * then fits the spawned instance. A helmet parented directly under m_helmet counts as rigid: it
 * may be turned and raised to the player's mount height, then moved by a body-space offset. Any
 * other helmet is treated as skinned and gets a SkeletonHelmetBoneOffset that carries the offset
 * onto its bones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "SetHelmetEquipped")]
internal static class ApplySummonHelmetPatch
{
    /// <summary>
    /// Body-space offset with y 0.1 and z -0.06; rigid helmets without equipoffset lose the z part
    /// unless the prefab is HelmetPadded.
    /// </summary>
    private static readonly Vector3 SkeletonHelmetOffset = new(0f, 0.1f, -0.06f);
    /// <summary>
    /// If the lookup fails, this is null, the ?. read below yields null, and the Postfix takes the
    /// one-time warning path.
    /// </summary>
    private static readonly FieldInfo HelmetItemInstanceField = AccessTools.Field(typeof(VisEquipment), "m_helmetItemInstance");
    private static readonly HashSet<string> LoggedHelmetFits = new();
    private static bool _missingHelmetInstanceWarningLogged;

    private static void Prefix(VisEquipment __instance, ref int hash)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) &&
            SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.HelmetPrefab.Value, out int configuredHash))
        {
            hash = configuredHash;
        }
    }

    /// <summary>
    /// __result is the original's return value; a false result skips all fitting.
    /// </summary>
    private static void Postfix(VisEquipment __instance, bool __result)
    {
        if (!__result ||
            !SummonAppearance.IsSummon(__instance.gameObject) ||
            !SummonNpcPlugin.UsesSkeletonBody ||
            !SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.HelmetPrefab.Value, out int configuredHash))
        {
            return;
        }

        GameObject prefab = ObjectDB.instance?.GetItemPrefab(configuredHash);
        if (prefab == null)
        {
            return;
        }

        GameObject helmetInstance = HelmetItemInstanceField?.GetValue(__instance) as GameObject;
        if (helmetInstance is null)
        {
            if (!_missingHelmetInstanceWarningLogged)
            {
                SummonNpcPlugin.LogSource.LogWarning("Could not access the equipped helmet instance; skeleton helmet fit was not adjusted.");
                _missingHelmetInstanceWarningLogged = true;
            }
            return;
        }

        Transform helmet = helmetInstance.transform;
        SummonNpcMarker marker = __instance.GetComponent<SummonNpcMarker>();
        // Prefabs with an 'equipoffset' child skip the extra rotation, the mount-height snap and
        // the z reset.
        bool usesEquipOffset = prefab.transform.Find("equipoffset") != null;
        Vector3 boneSpaceOffset = SkeletonHelmetOffset;

        if (helmet.parent == __instance.m_helmet)
        {
            if (!usesEquipOffset)
            {
                helmet.localRotation = Quaternion.Euler(0f, -90f, 0f) * helmet.localRotation;
                if (marker != null && marker.PlayerHelmetMount != null)
                {
                    // Move the helmet to the player's helmet mount height,
                    // measured along the body's up axis.
                    Vector3 vertical = __instance.transform.up;
                    // Example: a mount 0.2 above and 0.05 in front of the helmet moves it only the
                    // 0.2 along up, so horizontal placement is kept.
                    float heightDelta = Vector3.Dot(marker.PlayerHelmetMount.position - helmet.position, vertical);
                    helmet.position += vertical * heightDelta;
                }
                // Only the padded helmet keeps the depth nudge.
                if (!string.Equals(prefab.name, "HelmetPadded", StringComparison.Ordinal))
                {
                    boneSpaceOffset.z = 0f;
                }
            }

            // These tweaks run after the z reset, so a berserker hood ends at z 0.03 when z was
            // cleared, or -0.03 otherwise, and HelmetYule at y 0.13.
            switch (prefab.name)
            {
                case "HelmetBerserkerHood":
                case "HelmetBerserkerUndead":
                    boneSpaceOffset.z += 0.03f;
                    break;
                case "HelmetYule":
                    boneSpaceOffset.y += 0.03f;
                    break;
            }
            // Apply the offset in the body's own space.
            helmet.position += __instance.transform.TransformVector(boneSpaceOffset);
        }
        else
        {
            Transform reference = marker != null && marker.PlayerHelmetMount != null
                ? marker.PlayerHelmetMount.parent
                : __instance.transform;
            SkeletonHelmetBoneOffset boneOffset = helmetInstance.AddComponent<SkeletonHelmetBoneOffset>();
            // This branch uses the unchanged SkeletonHelmetOffset, because the z reset and the
            // per-prefab tweaks happen only in the rigid branch.
            boneOffset.Initialize(reference, __instance.transform.TransformVector(boneSpaceOffset));
        }

        // Add returns false for a name it already holds, so each prefab is logged once.
        if (SummonNpcPlugin.DebugLogging.Value && LoggedHelmetFits.Add(prefab.name))
        {
            string attachment = helmet.parent == __instance.m_helmet ? "rigid" : "skinned";
            SummonNpcPlugin.LogSource.LogInfo($"Skeleton helmet fit for '{prefab.name}': attachment={attachment}, " +
                $"equipoffset={usesEquipOffset}, adjustment={boneSpaceOffset}.");
        }
    }
}
