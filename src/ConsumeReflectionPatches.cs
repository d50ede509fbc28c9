using HarmonyLib;

using Sons.Inventory;

using TheForest.Player.Actions;

using UnityEngine;

namespace SOTFConsumable;

/// <summary>
/// Records the action instance whenever the game consumes anything, so TryStart rarely needs the
/// object scan.
/// </summary>
[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeItem))]
internal static class CaptureConsumeActionFor414Patch
{
    static void Prefix(
        PlayerConsumeItemAction __instance)
    {
        Consume414Service.Capture(__instance);
    }
}

[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeComplete))]
internal static class RestoreAfterConsume414Patch
{
    /// <summary>
    /// Runs after the game finishes a consume. The flag keeps ordinary consumes from touching item
    /// data.
    /// </summary>
    static void Postfix()
    {
        if (!Consume414Service.IsRunning)
            return;

        Consume414Service.Restore();
    }
}
