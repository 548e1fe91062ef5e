/*
 * Prefix on VisEquipment.SetHairEquipped that swaps in the configured hair hash for a summon
 * without the skeleton body.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "SetHairEquipped")]
internal static class ApplySummonHairPatch
{
    private static void Prefix(VisEquipment __instance, ref int hash)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) &&
            !SummonNpcPlugin.UsesSkeletonBody &&
            SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.HairPrefab.Value, out int configuredHash))
        {
            // False marks this as hair for the helmet adjustment, while the beard patch passes
            // true.
            hash = SummonAppearance.GetHelmetAdjustedAccessoryHash(__instance, configuredHash, false);
        }
    }
}
