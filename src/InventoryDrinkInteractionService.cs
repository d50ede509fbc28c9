/*
 * Replaces the inventory's interact handling with a custom consume for the configured target item.
 * A hover prefix stores the layout item under the cursor, and the interact prefix reads it. For
 * the target item, it shows the item as a held prop through HeldPropService; once the model is
 * ready, it starts Consume414Service and then arms SingleUseItemService. For any other item, or
 * any input phase other than performed, the game's own handler runs.
 */
using System;

using HarmonyLib;

using Sons.Inventory;

using UnityEngine;
using UnityEngine.InputSystem;

namespace SOTFConsumable;

internal static class InventoryDrinkInteractionService
{
    /// <summary>
    /// Replaced on every hover and never cleared here, so it holds the most recently hovered item.
    /// </summary>
    static LayoutItem _hoveredItem;

    internal static void SetHoveredItem(
        LayoutItem layoutItem)
    {
        _hoveredItem = layoutItem;
    }

    internal static ItemInstance GetHoveredItemInstance()
    {
        // Any exception while reading the layout item is reported as no item.
        try
        {
            if (_hoveredItem == null)
                return null;

            return _hoveredItem.ItemInstance;
        }
        catch
        {
            return null;
        }
    }
}

[HarmonyPatch(
    typeof(InventoryLayoutItemGroup),
    "OnLayoutItemHovered",
    new Type[]
    {
        typeof(LayoutItem)
    })]
internal static class InventoryDrinkCaptureHoverPatch
{
    static void Prefix(
        LayoutItem layoutItem)
    {
        InventoryDrinkInteractionService
            .SetHoveredItem(
                layoutItem);
    }
}

[HarmonyPatch(
    typeof(InventoryLayoutItemGroup),
    "OnInteractWithItem",
    new Type[]
    {
        typeof(InputAction.CallbackContext)
    })]
internal static class InventoryDrinkInteractPatch
{
    // Harmony skips the original OnInteractWithItem when this returns false and runs it when it
    // returns true.
    static bool Prefix(InputAction.CallbackContext context)
    {
        try
        {
            // Started and canceled phases pass through, so only one consume attempt is made per
            // press.
            if (!context.performed)
                return true;

            ItemInstance item =
                InventoryDrinkInteractionService
                    .GetHoveredItemInstance();

            if (item == null)
                return true;

            int id =
                item._itemID;

            // Compared with the configurable id, unlike the fixed 414 in the UI services.
            if (id != Plugin.TargetItemId.Value)
                return true;

            Console.WriteLine(
                $"[SOTFConsumable] ITEM INTERACT | " +
                $"id={id} | target={Plugin.TargetItemId.Value}");

            // The game's handler is still blocked while a consume is running, so the press does
            // nothing.
            if (Consume414Service.IsRunning)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Consume already running.");

                return false;
            }

            // The return value is not checked; when no prop can be shown the callback never runs
            // and nothing starts.
            HeldPropService.ShowAndWait(
                item,
                () =>
                {
                    try
                    {
                        bool started =
                            Consume414Service
                                .TryStart(item);

                        Console.WriteLine(
                            "[SOTFConsumable] Consume TryStart | " +
                            $"id={id} | started={started}");

                        // The prop shown for this attempt is removed when the consume cannot
                        // start, which leaves HeldPropService free again.
                        if (!started)
                        {
                            Console.WriteLine(
                                "[SOTFConsumable] Consume failed to start.");

                            HeldPropService.Hide();

                            return;
                        }

                        SingleUseItemService.Arm(
                            item);

                        Console.WriteLine(
                            "[SOTFConsumable] ITEM 414 CONSUME STARTED");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(
                            "[SOTFConsumable] Consume callback error: " +
                            e);
                    }
                });

            // From here on, the original handler is skipped for the target item.
            return false;
        }
        catch (Exception e)
        {
            Console.WriteLine(
                "[SOTFConsumable] Inventory interact error: " +
                e);

            // On an unexpected error the game's own handler runs.
            return true;
        }
    }
}
