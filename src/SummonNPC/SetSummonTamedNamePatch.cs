/*
 * Same substitution as the hover patch, applied to Tameable.GetName for summons.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(Tameable), nameof(Tameable.GetName))]
internal static class SetSummonTamedNamePatch
{
    private static void Postfix(Tameable __instance, ref string __result)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject))
        {
            __result = SummonAppearance.GetAssignedName(__instance, __result);
        }
    }
}
