/*
 * Consumes one unit of the configured target item, but only when the plugin is enabled and a
 * positive target id is set that matches the given item id.
 */
namespace SOTFConsumable;

public static class ConsumableService
{
    public static bool TryConsume(int itemId, IInventoryAdapter inventory)
    {
        if (Plugin.Enabled == null || !Plugin.Enabled.Value) return false;
        if (Plugin.TargetItemId == null || Plugin.TargetItemId.Value <= 0) return false;
        if (itemId != Plugin.TargetItemId.Value) return false;

        if (!inventory.HasItem(itemId, 1)) return false;

        // The result is RemoveItem's own success, after HasItem has confirmed at least one unit is
        // present.
        return inventory.RemoveItem(itemId, 1);
    }
}
