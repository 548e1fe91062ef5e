/*
 * Prefix on VisEquipment.SetShoulderEquipped that puts the configured cape on any summon; unlike
 * beard and hair, it applies to the skeleton body too.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(VisEquipment), "SetShoulderEquipped")]
internal static class ApplySummonCapePatch
{
    private static void Prefix(VisEquipment __instance, ref int hash, ref int variant, ref int quality)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject) &&
            SummonAppearance.TryGetConfiguredPrefabHash(SummonNpcPlugin.CapePrefab.Value, out int configuredHash))
        {
            hash = configuredHash;
            // Variant and quality are zeroed so the cape does not take the replaced item's values.
            variant = 0;
            quality = 0;
        }
    }
}
