/*
 * Before ConsumeComplete runs, removes the held prop of a consume started by Consume414Service;
 * IsRunning is still true at this point because the restore patch is a postfix.
 */
using HarmonyLib;

using TheForest.Player.Actions;

namespace SOTFConsumable;

[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeComplete))]
internal static class HeldPropConsumeCompletePatch
{
    static void Prefix()
    {
        if (!Consume414Service.IsRunning)
            return;

        HeldPropService.Hide();
    }
}
