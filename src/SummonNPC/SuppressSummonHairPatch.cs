using HarmonyLib;

namespace SummonNPC;

/// <summary>
/// Skips vanilla's procedural NPC hair on a non-skeleton summon when the
/// configured hair cannot be applied.
/// </summary>
[HarmonyPatch(typeof(VisEquipment), "SetupNpcHair")]
internal static class SuppressSummonHairPatch
{
    /// <summary>
    /// Returns false to skip vanilla hair when the configured hair cannot apply. Otherwise it
    /// forces the chance to 1 so vanilla setup never rolls no hair.
    /// </summary>
    private static bool Prefix(VisEquipment __instance)
    {
        if (!SummonAppearance.IsSummon(__instance.gameObject) || SummonNpcPlugin.UsesSkeletonBody)
        {
            return true;
        }

        if (!SummonAppearance.CanApplyConfiguredPrefab(SummonNpcPlugin.HairPrefab.Value))
        {
            return false;
        }

        __instance.m_npcHairChance = 1f;
        return true;
    }
}
