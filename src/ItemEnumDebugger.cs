/*
 * Logs the runtime enum type, value and numeric value of an item's _type and _consumeAnimationType
 * properties. Each property is reported separately, so a missing one is logged as not found
 * without stopping the other, and any exception is caught and logged.
 */
using System;
using System.Reflection;

using Sons.Inventory;

namespace SOTFConsumable;

internal static class ItemEnumDebugger
{
    internal static void Dump(
        ItemInstance item)
    {
        if (item == null)
            return;

        // A null Data is logged once with the item id, and the dump stops there.
        var data = item.Data;

        if (data == null)
        {
            Console.WriteLine(
                $"[SOTFConsumable] ENUM DEBUG {item._itemID}: Data=NULL");

            return;
        }

        try
        {
            var type = data.GetType();

            // GetProperty without binding flags finds only public properties, unlike the lookup in
            // Consume414Service, which also includes non-public ones.
            PropertyInfo itemTypeProperty =
                type.GetProperty("_type");

            PropertyInfo animationProperty =
                type.GetProperty("_consumeAnimationType");

            Console.WriteLine(
                $"[SOTFConsumable] ===== ENUM DEBUG {item._itemID} =====");

            if (itemTypeProperty != null)
            {
                object value =
                    itemTypeProperty.GetValue(data);

                // FullName shows the exact CLR enum type behind the property.
                Console.WriteLine(
                    "[SOTFConsumable] _type CLR TYPE = " +
                    itemTypeProperty.PropertyType.FullName);

                Console.WriteLine(
                    $"[SOTFConsumable] _type VALUE = {value}");

                if (value != null)
                {
                    // Convert.ToInt64 yields the enum's underlying number, the same form of value
                    // that Enum.ToObject takes elsewhere.
                    Console.WriteLine(
                        $"[SOTFConsumable] _type NUMERIC = {Convert.ToInt64(value)}");
                }
            }
            else
            {
                Console.WriteLine(
                    "[SOTFConsumable] _type property NOT FOUND");
            }

            if (animationProperty != null)
            {
                object value =
                    animationProperty.GetValue(data);

                Console.WriteLine(
                    "[SOTFConsumable] _consumeAnimationType CLR TYPE = " +
                    animationProperty.PropertyType.FullName);

                Console.WriteLine(
                    $"[SOTFConsumable] _consumeAnimationType VALUE = {value}");

                if (value != null)
                {
                    Console.WriteLine(
                        $"[SOTFConsumable] _consumeAnimationType NUMERIC = {Convert.ToInt64(value)}");
                }
            }
            else
            {
                Console.WriteLine(
                    "[SOTFConsumable] _consumeAnimationType property NOT FOUND");
            }

            Console.WriteLine(
                $"[SOTFConsumable] ===== END ENUM DEBUG {item._itemID} =====");
        }
        catch (Exception e)
        {
            Console.WriteLine(
                $"[SOTFConsumable] Enum debug error: {e}");
        }
    }
}
