/*
 * Temporarily rewrites an item's ItemData so the game's consume action plays a different item type
 * and consume animation, then puts the original values back when consumption ends. TryStart gets a
 * PlayerConsumeItemAction, either the one a ConsumeItem patch captured or the first one found
 * among loaded objects. It saves the two current values, writes the new ones and calls
 * ConsumeItem. Restore runs from the ConsumeComplete patch or after a failure, writes the saved
 * values back and clears every static field. IsRunning is the shared flag that allows only one
 * swap at a time and tells the patches whether a restore is due.
 */
using System;
using System.Reflection;

using Il2CppInterop.Runtime.InteropTypes.Arrays;

using Sons.Inventory;
using Sons.Items.Core;

using TheForest.Player.Actions;

using UnityEngine;

namespace SOTFConsumable;

internal static class Consume414Service
{
    /// <summary>
    /// The last action seen by Capture or found by TryResolveAction; it is reused for later calls
    /// and never cleared here.
    /// </summary>
    internal static PlayerConsumeItemAction Action;

    internal static bool IsRunning;

    /// <summary>
    /// The item whose ItemData is currently altered; Restore reads its Data again to write back, so
    /// this must stay set until then.
    /// </summary>
    static ItemInstance _activeItem;

    /// <summary>
    /// Boxed original values of the two properties, read before anything is written so that Restore
    /// can undo the change.
    /// </summary>
    static object _originalType;

    static object _originalAnimation;

    /// <summary>
    /// Resolved on each TryStart call from the runtime ItemData type; Restore uses them and then
    /// nulls them, so each start looks them up afresh.
    /// </summary>
    static PropertyInfo _typeProperty;

    static PropertyInfo _animationProperty;

    internal static void Capture(PlayerConsumeItemAction action)
    {
        // Null instances are ignored so that a previously captured action is not overwritten by
        // null.
        if (action == null)
            return;

        Action = action;
    }

    /// <summary>
    /// Returns true at once when an action is already known. Otherwise it searches all loaded
    /// PlayerConsumeItemAction objects, including inactive ones, and keeps the first non-null one;
    /// errors are logged and reported as false.
    /// </summary>
    static bool TryResolveAction()
    {
        if (Action != null)
            return true;

        try
        {
            Il2CppArrayBase<PlayerConsumeItemAction> actions = Resources.FindObjectsOfTypeAll<PlayerConsumeItemAction>();

            if (actions == null || actions.Length == 0)
            {
                Console.WriteLine("[SOTFConsumable] PlayerConsumeItemAction not found.");
                return false;
            }

            for (int i = 0; i < actions.Length; i++)
            {
                PlayerConsumeItemAction action = actions[i];

                if (action == null)
                    continue;

                Action = action;

                Console.WriteLine("[SOTFConsumable] PlayerConsumeItemAction found automatically.");

                return true;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"[SOTFConsumable] Action search error: {e}");
        }

        return false;
    }

    internal static bool TryStart(ItemInstance item)
    {
        if (item == null)
            return false;

        // Only one swap can be active because the saved originals live in single static fields,
        // and a second start would overwrite them.
        if (IsRunning)
            return false;

        if (Action == null)
            TryResolveAction();

        if (Action == null)
        {
            Console.WriteLine("[SOTFConsumable] PlayerConsumeItemAction unavailable.");
            return false;
        }

        ItemData data = item.Data;

        if (data == null)
        {
            Console.WriteLine("[SOTFConsumable] ItemData unavailable.");
            return false;
        }

        try
        {
            Type type = data.GetType();

            // The lookup uses public and non-public flags; if either property is missing the start
            // fails before any value is changed.
            _typeProperty = type.GetProperty(
                "_type",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
            );

            _animationProperty = type.GetProperty(
                "_consumeAnimationType",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
            );

            if (_typeProperty == null || _animationProperty == null)
            {
                Console.WriteLine("[SOTFConsumable] Required ItemData properties not found.");
                return false;
            }

            _activeItem = item;

            // The originals are read before the writes below; otherwise Restore would put back the
            // replaced values.
            _originalType = _typeProperty.GetValue(data);
            _originalAnimation = _animationProperty.GetValue(data);

            // Enum.ToObject builds a value of the property's own enum type from the raw numbers 25
            // and 12, so SetValue accepts it without naming an enum member.
            object visualType = Enum.ToObject(
                _typeProperty.PropertyType,
                25);

            object visualAnimation = Enum.ToObject(
                _animationProperty.PropertyType,
                12);

            _typeProperty.SetValue(data, visualType);
            _animationProperty.SetValue(data, visualAnimation);

            // Set before ConsumeItem because the ConsumeComplete postfix returns early when this
            // flag is false and would then skip the restore.
            IsRunning = true;

            // The captured action's ConsumeItem prefix patches also run on this call, with true
            // passed as the play-animation argument.
            Action.ConsumeItem(item, true, null);

            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine($"[SOTFConsumable] Use animation error: {e}");

            // Restore undoes any values already written and resets IsRunning, which may have been
            // set before the exception.
            Restore();
        }

        return false;
    }

    internal static void Restore()
    {
        // Any part whose item, Data, property or saved value is missing is skipped when writing
        // back; the state below is cleared either way.
        try
        {
            if (_activeItem != null &&
                _activeItem.Data != null)
            {
                if (_typeProperty != null &&
                    _originalType != null)
                {
                    _typeProperty.SetValue(
                        _activeItem.Data,
                        _originalType);
                }

                if (_animationProperty != null &&
                    _originalAnimation != null)
                {
                    _animationProperty.SetValue(
                        _activeItem.Data,
                        _originalAnimation);
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"[SOTFConsumable] ItemData restore error: {e}");
        }

        // Cleared even when writing back threw, so a failed restore never blocks the next
        // TryStart.
        IsRunning = false;

        _activeItem = null;

        _originalType = null;
        _originalAnimation = null;

        _typeProperty = null;
        _animationProperty = null;
    }
}
