/*
 * Postfix on ZNetScene.CreateObject: when the created object is a summon with a Tameable, its
 * assigned name is initialized; null results are skipped.
 */
using HarmonyLib;
using UnityEngine;

namespace SummonNPC;

[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.CreateObject))]
internal static class InitializeSummonNameAfterNetworkSpawnPatch
{
    private static void Postfix(GameObject __result)
    {
        if (__result == null || !SummonAppearance.IsSummon(__result))
        {
            return;
        }

        Tameable tameable = __result.GetComponent<Tameable>();
        if (tameable != null)
        {
            SummonAppearance.InitializeAssignedName(tameable);
        }
    }
}
