/*
 * Prefix on VisEquipment.SetLegEquipped that substitutes the configured leg armor hash for any
 * summon, the skeleton body included.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "SetLegEquipped")]
internal static class ApplySummonLegArmorPatch
{
    private static void Prefix(VisEquipment __instance, ref int hash)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) &&
            SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.LegsPrefab.Value, out int configuredHash))
        {
            hash = configuredHash;
        }
    }
}
