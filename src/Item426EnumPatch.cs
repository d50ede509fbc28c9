/*
 * When ConsumeItem is called for item id 426, logs that item's type and consume-animation enums
 * through ItemEnumDebugger before the game consumes it; other items pass through untouched.
 */
using HarmonyLib;

using TheForest.Player.Actions;

namespace SOTFConsumable;

[HarmonyPatch(
    typeof(PlayerConsumeItemAction),
    nameof(PlayerConsumeItemAction.ConsumeItem))]
internal static class Item426EnumPatch
{
    static void Prefix(
        Sons.Inventory.ItemInstance itemInstance)
    {
        if (itemInstance == null)
            return;

        if (itemInstance._itemID == 426)
        {
            ItemEnumDebugger.Dump(
                itemInstance);
        }
    }
}
