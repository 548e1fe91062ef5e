/*
 * Prefix on VisEquipment.SetupNpcBeard. For a non-skeleton summon it skips the original when the
 * configured beard can't be applied. Otherwise it forces m_npcBeardChance to 1 and lets the
 * original run.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "SetupNpcBeard")]
internal static class SuppressSummonBeardPatch
{
    private static bool Prefix(VisEquipment __instance)
    {
        if (!SummonAppearance.IsSummon(__instance.gameObject) || SummonNpcPlugin.UsesSkeletonBody)
        {
            return true;
        }

        if (!SummonAppearance.CanApplyConfiguredPrefab(SummonNpcPlugin.BeardPrefab.Value))
        {
            return false;
        }

        __instance.m_npcBeardChance = 1f;
        return true;
    }
}
