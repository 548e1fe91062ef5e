/*
 * Hooks VisEquipment.UpdateVisuals for summons without the skeleton body. The Prefix prepares the
 * configured hair and beard before the visuals rebuild. The Postfix applies them and the hair
 * color, then writes the configured skin color into the body renderer's property block for each
 * submesh.
 */
using HarmonyLib;
using UnityEngine;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "UpdateVisuals")]
internal static class ApplySummonSkinColorPatch
{
    private static readonly int SkinColorProperty = Shader.PropertyToID("_SkinColor");
    /// <summary>
    /// One block is reused for every call; each submesh's current block is read into it first, so
    /// its other properties are kept and only _SkinColor changes.
    /// </summary>
    private static readonly MaterialPropertyBlock PropertyBlock = new();

    private static void Prefix(VisEquipment __instance)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) && !SummonNpcPlugin.UsesSkeletonBody)
        {
            SummonAppearance.PrepareConfiguredHairAndBeard(__instance);
        }
    }

    private static void Postfix(VisEquipment __instance)
    {
        if (!SummonAppearance.IsSummon(__instance.gameObject) || SummonNpcPlugin.UsesSkeletonBody)
        {
            return;
        }

        SummonAppearance.ApplyConfiguredHairAndBeard(__instance);
        SummonAppearance.ApplyConfiguredHairColor(__instance);

        SkinnedMeshRenderer bodyModel = __instance.m_bodyModel;
        if (bodyModel == null)
        {
            return;
        }

        Mesh sharedMesh = bodyModel.sharedMesh;
        if (sharedMesh == null)
        {
            return;
        }

        Color skinColor = SummonAppearance.GetConfiguredSkinColor();

        for (int subMeshIndex = 0; subMeshIndex < sharedMesh.subMeshCount; subMeshIndex++)
        {
            bodyModel.GetPropertyBlock(PropertyBlock, subMeshIndex);
            PropertyBlock.SetColor(SkinColorProperty, skinColor);
            bodyModel.SetPropertyBlock(PropertyBlock, subMeshIndex);
        }
    }
}
