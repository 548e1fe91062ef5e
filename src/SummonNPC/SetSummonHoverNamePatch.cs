/*
 * Replaces a summon's hover name with GetAssignedName, which gets the vanilla result as its
 * fallback argument.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(Tameable), nameof(Tameable.GetHoverName))]
internal static class SetSummonHoverNamePatch
{
    private static void Postfix(Tameable __instance, ref string __result)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject))
        {
            __result = SummonAppearance.GetAssignedName(__instance, __result);
        }
    }
}
