/*
 * Builds one local player from the classes under stubs and drives it, either by named events or by
 * fixed frames of game time. The constructor wires vitals, stats, sound, an animator on a child
 * object, an inventory and a consume action. It registers item data for two ids and publishes
 * stats and inventory through the static LocalPlayer. Play turns an event name and a numeric
 * argument into the matching game call, so any patch on that call runs as it would in play. Frames
 * advances Time before each temperature and HUD update, and State prints a one-line snapshot of
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Sons.Inventory;
using Sons.Items.Core;

using TheForest.Items.Inventory;
using TheForest.Player.Actions;
using TheForest.Utils;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace SOTFConsumable.Example;

/// <summary>
/// Plays the host's part on the stand-ins: BepInEx loads the plug-in, the game builds the player
/// and then calls the patched methods, one frame of 0.125 s at a time.
/// </summary>
public sealed class Host
{
    /// <summary>
    /// DrinkId starts with three held and left click Equip, DumpedId with one held and left click
    /// Consume; Play and the tests look items up by these ids.
    /// </summary>
    public const int DrinkId = 414;
    public const int DumpedId = 426;

    const float FrameSeconds = 0.125f;

    public readonly Vitals Vitals = new();
    public readonly PlayerStats Stats = new();
    public readonly PlayerInventory Inventory;
    public readonly PlayerConsumeItemAction Action;
    public readonly Animator Animator;
    public readonly InventoryLayoutItemGroup Group = new();
    public readonly HudGui Hud = new();
    public readonly Sons.VitalsGui VitalsGui = new();
    public readonly Dictionary<int, ItemInstance> Items = new();

    /// <summary>
    /// As BepInEx does: the settings come from BepInEx/config/pl.openai.sotf.consumable.cfg under
    /// the working directory.
    /// </summary>
    public static void LoadPlugin()
    {
        new Plugin().Load();
    }

    public Host()
    {
        // Hydration starts at half of the maximum of 100, while health starts full.
        Vitals.SetHydration(50f);
        Stats._vitals = Vitals;
        Stats._sfx = new PlayerSfx();
        // LocalPlayer is static, so building a second Host replaces the stats and inventory that
        // every static lookup reaches.
        LocalPlayer.Stats = Stats;

        GameObject player = new("LocalPlayer");
        GameObject playerAnimator = new("PlayerAnimator");
        // The Animator sits on a child of the player object rather than on the player itself.
        playerAnimator.transform.SetParent(player.transform);
        Animator = playerAnimator.AddComponent<Animator>();

        Inventory = player.AddComponent<PlayerInventory>();
        Inventory.AddItem(DrinkId, 3);
        Inventory.AddItem(DumpedId, 1);
        LocalPlayer.Inventory = Inventory;

        Action = player.AddComponent<PlayerConsumeItemAction>();
        // Without this, InitializeAnimatorConsume finds a null animator and never sets
        // consumeAnimation.
        Action._heldAnimator = Animator;

        AddItem(DrinkId, ItemUiData.LeftClickCommands.Equip);
        AddItem(DumpedId, ItemUiData.LeftClickCommands.Consume);
    }

    /// <summary>
    /// Both items get the same data, Food with the Eat animation and Drop on right click, and
    /// differ only in left click; a repeated id replaces the earlier entry.
    /// </summary>
    void AddItem(
        int id,
        ItemUiData.LeftClickCommands leftClick)
    {
        ItemUiData uiData = new()
        {
            _itemId = id,
            _leftClick = leftClick,
            _rightClick = ItemUiData.RightClickCommands.Drop
        };

        ItemData data = new()
        {
            UiData = uiData,
            _type = ItemType.Food,
            _consumeAnimationType = ConsumeAnimation.Eat
        };

        Items[id] = new ItemInstance { _itemID = id, Data = data };
    }

    /// <summary>
    /// Plays one event. Returns false for an unknown event, item or number.
    /// </summary>
    public bool Play(
        string name,
        string value)
    {
        // The invariant culture makes "4.5" parse the same under any locale; a missing or
        // unreadable value leaves hasNumber false and number 0.
        bool hasNumber =
            float.TryParse(
                value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out float number);

        // The number doubles as an item id and is truncated, so "414.9" gives 414; an id not in
        // Items gives null, and the guarded cases then fall to default.
        ItemInstance item =
            hasNumber
                ? Items.GetValueOrDefault((int)number)
                : null;

        switch (name)
        {
            // The printed label comes from GetLeftClickActionName, so it shows whatever any patch
            // on that method returns.
            case "hover" when item != null:
                Group.OnLayoutItemHovered(new LayoutItem { ItemInstance = item });
                Console.WriteLine($"Left click: {Hud.GetLeftClickActionName(item.Data)}");
                return true;

            // Both events go through the same handler: interact sends a performed press, release
            // one with performed false.
            case "interact":
            case "release":
                Group.OnInteractWithItem(
                    new InputAction.CallbackContext { performed = name == "interact" });
                return true;

            case "complete":
                Action.ConsumeComplete();
                return true;

            // Starts and completes the consume in one step, with no frame passing between them.
            case "eat" when item != null:
                Action.ConsumeItem(item, true, null);
                Action.ConsumeComplete();
                return true;

            // The number is a duration in seconds; freeze marks the player freezing on every
            // frame, warm clears it.
            case "freeze" when hasNumber:
            case "warm" when hasNumber:
                Frames(number, name == "freeze");
                return true;

            case "heal" when hasNumber:
                Vitals.SetHealth(number);
                return true;

            case "die":
                Vitals.TriggerDeath();
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Each frame advances the clock, then the game updates the temperature and the vitals HUD.
    /// </summary>
    public void Frames(
        float seconds,
        bool freezing)
    {
        // The loop runs while frame < seconds / 0.125, so the count rounds up: 3.9 s gives 32
        // frames (4.0 s of game time), 0.1 s still gives one, 0 gives none.
        for (int frame = 0; frame < seconds / FrameSeconds; frame++)
        {
            // Time is static, so unscaledTime keeps growing across calls and across Host
            // instances; only the delta is fixed.
            Time.unscaledDeltaTime = FrameSeconds;
            Time.unscaledTime += FrameSeconds;

            // IsFreezing is set again before every update, so a value written to it during
            // UpdateTemperature lasts only until the next frame.
            Stats.IsFreezing = freezing;
            Stats.UpdateTemperature();
            VitalsGui.Update();
        }
    }

    public float BlurWeight()
    {
        // Takes the first Volume still alive; with none alive the weight reads 0.
        var volumes = Resources.FindObjectsOfTypeAll<Volume>();

        return volumes.Length > 0 ? volumes[0].weight : 0f;
    }

    public string State()
    {
        // Health and hydration are shown to one decimal, blur to two, and the line ends with the
        // count of DrinkId held.
        return
            $"health={Vitals.GetHealth():F1} " +
            $"hydration={Vitals.GetHydration():F1} " +
            $"freezing={Stats.IsFreezing} " +
            $"stacks={CameraShakeService.Stacks} " +
            $"left={CameraShakeService.RemainingTime:F1}s " +
            $"blur={BlurWeight():F2} " +
            $"item{DrinkId}={Inventory.AmountOf(DrinkId)}";
    }
}
