/*
 * Passes each PlayerStats instance to the cold damage service after the game's own
 * UpdateTemperature has run.
 */
using HarmonyLib;

namespace SOTFConsumable;

[HarmonyPatch(typeof(PlayerStats), "UpdateTemperature")]
internal static class ColdDamageUpdatePatch
{
    private static void Postfix(
        PlayerStats __instance)
    {
        ColdDamageService.Update(__instance);
    }
}
