/*
 * After Tameable.Awake on a summon, initializes its assigned name, the same call the CreateObject
 * postfix makes.
 */
using HarmonyLib;

namespace SummonNPC;

[HarmonyPatch(typeof(Tameable), "Awake")]
internal static class InitializeSummonNamePatch
{
    private static void Postfix(Tameable __instance)
    {
        if (SummonAppearance.IsSummon(__instance.gameObject))
        {
            SummonAppearance.InitializeAssignedName(__instance);
        }
    }
}
