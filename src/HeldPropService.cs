/*
 * Shows an item as a prop on the local player through the inventory's EquipItemAsProp method,
 * found by reflection, and waits for its model to get renderers before calling back. ShowAndWait
 * creates the prop and starts WaitForRenderer as a coroutine on the inventory. The coroutine moves
 * each renderer to layer 23 and invokes the callback, or gives up after 30 frames. Hide destroys
 * the prop and clears the waiting flag; when called while the coroutine is pending, the coroutine
 * stops on its next frame. IsBusy allows only one prop at a time.
 */
using System;
using System.Collections;
using System.Reflection;

using BepInEx.Unity.IL2CPP.Utils.Collections;

using Sons.Inventory;
using Sons.Items.Core;

using TheForest.Items.Inventory;
using TheForest.Utils;

using UnityEngine;

namespace SOTFConsumable;

internal static class HeldPropService
{
    static GameObject _heldInstance;

    /// <summary>
    /// Cached after the first successful lookup and reused by later calls.
    /// </summary>
    static MethodInfo _equipItemAsPropMethod;

    static bool _waitingForRenderer;

    /// <summary>
    /// Stays busy from prop creation until Hide, not just until the renderers appear, so a second
    /// ShowAndWait fails while a prop is still held.
    /// </summary>
    internal static bool IsBusy
    {
        get
        {
            return
                _waitingForRenderer ||
                _heldInstance != null;
        }
    }

    /// <summary>
    /// Returns true once the coroutine has started; onReady runs later, and only if renderers
    /// appear within the frame limit.
    /// </summary>
    internal static bool ShowAndWait(
        ItemInstance visualItem,
        Action onReady)
    {
        if (visualItem == null)
            return false;

        if (IsBusy)
            return false;

        PlayerInventory inventory =
            LocalPlayer.Inventory;

        if (inventory == null)
        {
            Console.WriteLine(
                "[SOTFConsumable] Inventory unavailable.");

            return false;
        }

        try
        {
            if (_equipItemAsPropMethod == null)
            {
                _equipItemAsPropMethod =
                    FindEquipItemAsPropMethod(
                        inventory.GetType());
            }

            if (_equipItemAsPropMethod == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] EquipItemAsProp not found.");

                return false;
            }

            // The slot argument is wrapped in an Il2Cpp nullable set to hip.
            Il2CppSystem.Nullable<EquipmentSlot> equipmentSlot =
                new Il2CppSystem.Nullable<EquipmentSlot>(
                    EquipmentSlot.hip);

            // Positions 1 and 2 start as null. After Invoke, reflection copies by-reference and
            // out arguments back into this array, which is how the created prop is read from index
            // 1.
            object[] parameters =
            {
                visualItem,
                null,
                null,
                equipmentSlot,
                false
            };

            _equipItemAsPropMethod.Invoke(
                inventory,
                parameters);

            _heldInstance =
                parameters[1] as GameObject;

            if (_heldInstance == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Failed to create held prop.");

                return false;
            }

            // Marks the wait so that IsBusy holds until the coroutine finishes or Hide runs.
            _waitingForRenderer = true;

            MonoBehaviour runner = inventory;

            // The object cast compares the reference itself and bypasses UnityEngine.Object's
            // overloaded equality.
            if ((object)runner == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Coroutine runner unavailable.");

                Hide();
                return false;
            }

            // WrapToIl2Cpp turns the managed iterator into a form that the Il2Cpp StartCoroutine
            // accepts.
            runner.StartCoroutine(
                WaitForRenderer(onReady)
            .WrapToIl2Cpp());

            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine(
                $"[SOTFConsumable] Held prop error: {e}");

            // Any failure after the prop was created removes it and resets the wait, so IsBusy
            // returns false afterwards.
            Hide();
        }

        return false;
    }

    static IEnumerator WaitForRenderer(
        Action onReady)
    {
        int frame = 0;

        // Checks once per frame for at most 30 frames. For example, a model whose renderers appear
        // on the fourth check gets its callback after three yields.
        while (frame < 30)
        {
            // A null here means Hide ran or the prop was destroyed, so the wait ends without
            // calling back.
            if (_heldInstance == null)
            {
                _waitingForRenderer = false;
                yield break;
            }

            Renderer[] renderers =
                _heldInstance.GetComponentsInChildren<
                    Renderer>(true);

            if (renderers.Length > 0)
            {
                foreach (Renderer renderer in renderers)
                {
                    if (renderer == null)
                        continue;

                    renderer.gameObject.layer = 23;
                }

                // Cleared before the callback so it runs with the wait already finished; IsBusy
                // still holds through the prop itself.
                _waitingForRenderer = false;

                try
                {
                    onReady?.Invoke();
                }
                catch (Exception e)
                {
                    Console.WriteLine(
                        $"[SOTFConsumable] Animation callback error: {e}");

                    // A failing callback removes the prop so it is not left on the player.
                    Hide();
                }

                yield break;
            }

            yield return null;

            frame++;
        }

        // Reached only when no renderer appeared within 30 frames; the prop is removed and onReady
        // is never called.
        Console.WriteLine(
            "[SOTFConsumable] Held model load timeout.");

        Hide();
    }

    internal static void Hide()
    {
        // Cleared first so that a running WaitForRenderer and IsBusy both see the end even if
        // destruction throws.
        _waitingForRenderer = false;

        try
        {
            if (_heldInstance != null)
                UnityEngine.Object.Destroy(
                    _heldInstance);
        }
        catch (Exception e)
        {
            Console.WriteLine(
                $"[SOTFConsumable] Held prop cleanup error: {e}");
        }

        // The reference is nulled right away because Unity's Destroy takes effect later in the
        // frame.
        _heldInstance = null;
    }

    static MethodInfo FindEquipItemAsPropMethod(
        Type inventoryType)
    {
        // Returns the first instance method named EquipItemAsProp that has five parameters and
        // exactly ItemInstance as its first parameter type, or null if none matches.
        foreach (MethodInfo method in
                 inventoryType.GetMethods(
                     BindingFlags.Instance |
                     BindingFlags.Public |
                     BindingFlags.NonPublic))
        {
            if (method.Name != "EquipItemAsProp")
                continue;

            ParameterInfo[] parameters =
                method.GetParameters();

            if (parameters.Length != 5)
                continue;

            if (parameters[0].ParameterType !=
                typeof(ItemInstance))
                continue;

            return method;
        }

        return null;
    }
}
