/*
 * Ticks the effect timer after each Sons.VitalsGui.Update, but only while the effect is running.
 * Clears all stacks before either Vitals.TriggerDeath or PlayerStats.StartDeathRoutine(DeathType)
 * runs.
 */
using HarmonyLib;
using Sons.Player.Stats;
using System;

namespace SOTFConsumable;

[HarmonyPatch(typeof(Sons.VitalsGui), "Update")]
internal static class CameraShakeUpdatePatch
{
    private static void Postfix()
    {
        if (!CameraShakeService.NeedsUpdate)
            return;

        CameraShakeService.Tick();
    }
}

[HarmonyPatch(typeof(Vitals), "TriggerDeath")]
internal static class CameraShakeVitalsDeathPatch
{
    private static void Prefix()
    {
        CameraShakeService.StopForDeath(
            "Vitals.TriggerDeath");
    }
}

[HarmonyPatch(
    typeof(PlayerStats),
    "StartDeathRoutine",
    new Type[] { typeof(DeathType) })]
internal static class CameraShakeStartDeathPatch
{
    private static void Prefix()
    {
        CameraShakeService.StopForDeath(
            "StartDeathRoutine");
    }
}
