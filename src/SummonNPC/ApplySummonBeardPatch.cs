/*
 * Harmony prefix on VisEquipment.SetBeardEquipped that swaps in the configured beard hash for a
 * summon without the skeleton body.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "SetBeardEquipped")]
internal static class ApplySummonBeardPatch
{
    private static void Prefix(VisEquipment __instance, ref int hash)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) &&
            !SummonNpcPlugin.UsesSkeletonBody &&
            SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.BeardPrefab.Value, out int configuredHash))
        {
            // Passing true selects the beard case of the helmet adjustment; the hair patch passes
            // false.
            hash = SummonAppearance.GetHelmetAdjustedAccessoryHash(__instance, configuredHash, true);
        }
    }
}
