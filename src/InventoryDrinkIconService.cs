/*
 * The first time an item with id 414 is hovered, changes its inventory UI data so that left click
 * becomes the consume command. TryConfigure runs from a prefix on
 * InventoryLayoutItemGroup.OnLayoutItemHovered and applies the change once; Reset lets it run
 * again. After an exception, further tries wait one second.
 */
using System;

using HarmonyLib;

using UnityEngine;

using Sons.Inventory;
using Sons.Items.Core;

namespace SOTFConsumable;

internal static class InventoryDrinkIconService
{
    /// <summary>
    /// Fixed here, independent of the TargetItemId configuration entry.
    /// </summary>
    const int TargetItemId = 414;

    static bool _configured;

    static float _nextTryTime;

    internal static void TryConfigure(
        LayoutItem layoutItem)
    {
        // Once configured, every later hover returns here, and the change stays on the shared
        // ItemUiData.
        if (_configured)
            return;

        if (layoutItem == null)
            return;

        // Unscaled time keeps the retry delay running even when the game's time scale is zero.
        if (Time.unscaledTime < _nextTryTime)
            return;

        try
        {
            ItemInstance instance =
                layoutItem.ItemInstance;

            if (instance == null)
                return;

            // Hovering any other item leaves _configured false, so the check repeats on the next
            // hover.
            if (instance._itemID != TargetItemId)
                return;

            ItemData itemData =
                instance.Data;

            if (itemData == null)
                return;

            ItemUiData uiData =
                itemData.UiData;

            if (uiData == null)
                return;

            // The earlier values are kept only for the log; the right-click command is read but
            // not changed.
            ItemUiData.LeftClickCommands previousLeft =
                uiData._leftClick;

            ItemUiData.RightClickCommands previousRight =
                uiData._rightClick;

            uiData._leftClick =
                ItemUiData.LeftClickCommands.Consume;
            // Clear possible previous custom text remnants
            uiData._applyCustomActionText = false;
            uiData._leftActionCustomText = "";
            uiData._rightActionCustomText = "";

            _configured = true;

            Console.WriteLine(
                "[SOTFConsumable] " +
                "ITEM 414 UI CONFIGURED | " +
                $"left={previousLeft}->{uiData._leftClick} | " +
                $"right={previousRight} preserved | " +
                "native action text enabled");
        }
        catch (Exception e)
        {
            // Only failures set a retry delay; the early returns above allow a new try on the very
            // next hover.
            _nextTryTime =
                Time.unscaledTime + 1f;

            Console.WriteLine(
                "[SOTFConsumable] Item 414 UI configuration error: " +
                e.Message);
        }
    }

    internal static void Reset()
    {
        _configured = false;
        _nextTryTime = 0f;
    }
}

[HarmonyPatch(
    typeof(Sons.Inventory.InventoryLayoutItemGroup),
    "OnLayoutItemHovered",
    new System.Type[]
    {
        typeof(Sons.Inventory.LayoutItem)
    })]
internal static class InventoryDrinkIconHoverPatch
{
    // As a prefix, this changes the UI data before the game handles the hover.
    static void Prefix(
        Sons.Inventory.LayoutItem layoutItem)
    {
        InventoryDrinkIconService.TryConfigure(
            layoutItem);
    }
}
