using TheForest.Items.Inventory;
using TheForest.Utils;

namespace SOTFConsumable;

/// <summary>
/// What ConsumableService.TryConsume needs of an inventory, so a caller can hand in any store of
/// items.
/// </summary>
public interface IInventoryAdapter
{
    bool HasItem(int itemId, int count);

    bool RemoveItem(int itemId, int count);
}

/// <summary>
/// Reads LocalPlayer.Inventory on every call, so it always works on the current player's
/// inventory. Without an inventory nothing is held.
/// </summary>
internal sealed class PlayerInventoryAdapter : IInventoryAdapter
{
    public bool HasItem(
        int itemId,
        int count)
    {
        PlayerInventory inventory =
            LocalPlayer.Inventory;

        return inventory != null &&
            inventory.AmountOf(itemId) >= count;
    }

    public bool RemoveItem(
        int itemId,
        int count)
    {
        PlayerInventory inventory =
            LocalPlayer.Inventory;

        return inventory != null &&
            inventory.RemoveItem(itemId, count);
    }
}
