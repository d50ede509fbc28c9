using System;

using HarmonyLib;

using Sons.Inventory;

using TheForest.Player.Actions;

namespace SOTFConsumable;

/// <summary>
/// Remembers the drink that the interact patch started and uses it once when the game completes
/// the consume: one unit removed, then hydration, an effect stack and cold relief.
/// </summary>
internal static class SingleUseItemService
{
    const float HydrationPercent = 20f;

    static ItemInstance _armedItem;

    internal static void Arm(
        ItemInstance item)
    {
        _armedItem = item;
    }

    /// <summary>
    /// Disarms before anything else, so a failure never uses the same item twice. The effects run
    /// only when a unit was really removed.
    /// </summary>
    internal static void UseArmed()
    {
        ItemInstance item = _armedItem;

        _armedItem = null;

        if (item == null)
            return;

        try
        {
            bool consumed =
                ConsumableService.TryConsume(
                    item._itemID,
                    new PlayerInventoryAdapter());

            Console.WriteLine(
                "[SOTFConsumable] SINGLE USE | " +
                $"id={item._itemID} | consumed={consumed}");

            if (!consumed)
                return;

            HydrationService.AddPercent(
                HydrationPercent);

            CameraShakeService.AddStack();

            ColdDamageService.ActivateRelief();
        }
        catch (Exception e)
        {
            Console.WriteLine(
                "[SOTFConsumable] Single use error: " +
                e);
        }
    }
}

/// <summary>
/// Postfix, so the game has finished the consume before the item is used.
/// </summary>
[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeComplete))]
internal static class SingleUseConsumeCompletePatch
{
    static void Postfix()
    {
        SingleUseItemService.UseArmed();
    }
}
