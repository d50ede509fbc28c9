/*
 * Harmony patches on PlayerConsumeItemAction. One records the action instance whenever ConsumeItem
 * runs, and one calls Consume414Service.Restore after ConsumeComplete. The rest only log the
 * action's state at ConsumeItem, InitializeAnimatorConsume and ConsumeComplete. The capture prefix
 * sees every consume the game performs, which is how Consume414Service usually gets its action.
 */
using System;

using HarmonyLib;

using Sons.Inventory;

using TheForest.Player.Actions;

using UnityEngine;

namespace SOTFConsumable;

[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeItem))]
internal static class CaptureConsumeActionFor414Patch
{
    /// <summary>
    /// Harmony fills __instance with the object the patched method runs on.
    /// </summary>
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
    /// As a postfix it runs after the original ConsumeComplete and every prefix on it, including
    /// the one that hides the held prop, so the item data is put back last.
    /// </summary>
    static void Postfix()
    {
        // Ordinary consumes leave the flag false, so their item data is not touched.
        if (!Consume414Service.IsRunning)
            return;

        Consume414Service.Restore();
    }
}

[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeItem))]
internal static class ConsumeItemDebugPatch
{
    /// <summary>
    /// Harmony matches these parameters to the original's by name, so itemInstance and
    /// shouldPlayConsumeAnimation must keep the patched method's parameter names.
    /// </summary>
    static void Prefix(
        PlayerConsumeItemAction __instance,
        ItemInstance itemInstance,
        bool shouldPlayConsumeAnimation)
    {
        // Nothing is logged for a null item; the original still runs because this prefix returns
        // void.
        if (itemInstance == null)
            return;

        Console.WriteLine(
            $"[SOTFConsumable] ===== CONSUME START itemId={itemInstance._itemID} =====");

        Console.WriteLine(
            $"[SOTFConsumable] shouldPlayAnimation={shouldPlayConsumeAnimation}");

        Console.WriteLine(
            "[SOTFConsumable] ItemObject=" +
            (itemInstance.ItemObject != null
                ? itemInstance.ItemObject.name
                : "NULL"));

        Console.WriteLine(
            $"[SOTFConsumable] updateHeldAnimator={__instance._updateHeldAnimator}");

        Console.WriteLine(
            $"[SOTFConsumable] disableItemTriggered={__instance._disableItemTriggered}");

        Console.WriteLine(
            $"[SOTFConsumable] isConsuming={__instance._isConsuming}");

        Console.WriteLine(
            "[SOTFConsumable] heldAnimator=" +
            (__instance._heldAnimator != null
                ? __instance._heldAnimator.name
                : "NULL"));

        Console.WriteLine(
            "[SOTFConsumable] heldInstance=" +
            (__instance._heldInstance != null
                ? __instance._heldInstance.name
                : "NULL"));
    }
}

/// <summary>
/// The target method is given by its name as a string rather than through nameof.
/// </summary>
[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    "InitializeAnimatorConsume")]
internal static class ConsumeAnimatorDebugPatch
{
    /// <summary>
    /// Logs the animation number passed to the animator setup together with the action's flags.
    /// </summary>
    static void Prefix(
        PlayerConsumeItemAction __instance,
        int consumeAnimationValue)
    {
        Console.WriteLine(
            $"[SOTFConsumable] ANIMATION VALUE={consumeAnimationValue}");

        Console.WriteLine(
            "[SOTFConsumable] animator=" +
            (__instance._heldAnimator != null
                ? __instance._heldAnimator.name
                : "NULL"));

        Console.WriteLine(
            $"[SOTFConsumable] updateHeldAnimator={__instance._updateHeldAnimator}");

        Console.WriteLine(
            $"[SOTFConsumable] isConsuming={__instance._isConsuming}");
    }
}

[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeComplete))]
internal static class ConsumeCompleteDebugPatch
{
    /// <summary>
    /// Runs before the original ConsumeComplete, so the logged isConsuming flag and animator show
    /// the state before completion.
    /// </summary>
    static void Prefix(
        PlayerConsumeItemAction __instance)
    {
        Console.WriteLine(
            "[SOTFConsumable] ===== CONSUME COMPLETE =====");

        Console.WriteLine(
            $"[SOTFConsumable] isConsuming={__instance._isConsuming}");

        Console.WriteLine(
            "[SOTFConsumable] heldAnimator=" +
            (__instance._heldAnimator != null
                ? __instance._heldAnimator.name
                : "NULL"));
    }
}
