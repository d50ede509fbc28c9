/*
 * Makes the inventory HUD show the CustomLeftText string as the left-click action name for the
 * item whose UI data id is 414, by replacing the result of HudGui.GetLeftClickActionName in a
 * postfix.
 */
using System;

using HarmonyLib;

using Sons.Items.Core;

using UnityEngine;

namespace SOTFConsumable;

internal static class InventoryDrinkTextService
{
    internal const int TargetItemId = 414;

    internal const string CustomLeftText = "Wypij";

    /// <summary>
    /// Decides by ItemUiData._itemId; a null item, null UI data or any exception counts as not the
    /// target.
    /// </summary>
    internal static bool IsTargetItem(ItemData itemData)
    {
        if (itemData == null)
            return false;

        try
        {
            ItemUiData ui = itemData.UiData;

            if (ui == null)
                return false;

            return ui._itemId == TargetItemId;
        }
        catch
        {
            return false;
        }
    }
}

[HarmonyPatch(
    typeof(HudGui),
    "GetLeftClickActionName",
    new System.Type[]
    {
        typeof(ItemData)
    })]
internal static class InventoryDrinkLeftActionNamePatch
{
    static void Postfix(
        ItemData itemData,
        ref string __result)
    {
        try
        {
            if (!InventoryDrinkTextService.IsTargetItem(itemData))
                return;

            // Kept only for the log; a null result is logged as empty.
            string original = __result ?? "";

            // Overwrites whatever name the game chose, because the postfix runs after it.
            __result = InventoryDrinkTextService.CustomLeftText;

            Console.WriteLine(
                "[SOTFConsumable] " +
                $"ITEM 414 LEFT ACTION NAME | " +
                $"'{original}' -> '{__result}'");
        }
        catch (System.Exception e)
        {
            Console.WriteLine(
                "[SOTFConsumable] Left action name patch error: " +
                e.Message);
        }
    }
}
