/*
 * Runs the blur Tick after every PlayerStats.UpdateTemperature call and zeroes the blur just
 * before Vitals.TriggerDeath runs.
 */
using HarmonyLib;

namespace SOTFConsumable;

[HarmonyPatch(typeof(PlayerStats), "UpdateTemperature")]
internal static class BlurEffectUpdatePatch
{
    private static void Postfix()
    {
        BlurEffectService.Tick();
    }
}

[HarmonyPatch(typeof(Vitals), "TriggerDeath")]
internal static class BlurEffectDeathPatch
{
    private static void Prefix()
    {
        BlurEffectService.ResetImmediate();
    }
}
