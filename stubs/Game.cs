// Stand-in for the game's own classes, in the namespaces that src/ names. They hold plain state
// and do the plain thing their names say, no game logic beyond; the host sets the rest. The
// methods that src/ patches are kept from inlining, so no caller bypasses a patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sons.Inventory;
using Sons.Items.Core;
using Sons.Player.Stats;
using TheForest.Items.Inventory;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Health, vitality and hydration, each out of a maximum of 100; target health is not kept.
/// </summary>
public sealed class Vitals
{
    public const float Max = 100f;

    private float _health = Max;
    private float _vitality = Max;
    private float _hydration = Max;

    public float GetHealth() => _health;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHealth(float value) => _health = Math.Clamp(value, 0f, Max);

    public void SetTargetHealth(float value)
    {
    }

    public void ApplyDamage(float damage) => _health = Math.Max(0f, _health - damage);

    public float GetVitality() => _vitality;

    public void SetVitality(float value) => _vitality = value;

    public float GetHydration() => _hydration;

    public void SetHydration(float value) => _hydration = value;

    public float GetHydrationFactor() => _hydration / Max;

    public void Hydrate(float amount, bool showEffect) => _hydration = Math.Min(Max, _hydration + amount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerDeath() => _health = 0f;
}

public sealed class PlayerSfx
{
    public int HurtSoundsPlayed { get; private set; }

    public void PlayHurtSound() => HurtSoundsPlayed++;
}

public sealed class PlayerStats
{
    private bool _dead;
    private bool _dying;

    public Vitals _vitals { get; set; }

    public PlayerSfx _sfx { get; set; }

    /// <summary>
    /// Set by the host before each UpdateTemperature.
    /// </summary>
    public bool IsFreezing { get; set; }

    public bool IsCold { get; set; }

    public float ColdFactor { get; set; }

    public float BodyTemperature { get; set; }

    public bool PlayerIsDowned { get; }

    public int HitReactsPlayed { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTemperature()
    {
    }

    public void PlayHitReact(int direction) => HitReactsPlayed++;

    public void CheckDeath(DeathType deathType) => _dead = _vitals.GetHealth() <= 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartDeathRoutine(DeathType deathType) => _dying = true;

    public bool IsDead() => _dead;

    public bool IsDying() => _dying;
}

public sealed class HudGui
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetLeftClickActionName(ItemData itemData) => itemData.UiData._leftClick.ToString();
}

namespace Sons
{
    public sealed class VitalsGui
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
        }
    }
}

namespace Sons.Player.Stats
{
    public enum DeathType
    {
        Freezing
    }
}

namespace Sons.Items.Core
{
    public enum ItemType
    {
        Food = 3,
        Drink = 25
    }

    public enum ConsumeAnimation
    {
        Eat = 1,
        Drink = 12
    }

    public sealed class ItemData
    {
        public ItemUiData UiData;

        public ItemType _type { get; set; }

        public ConsumeAnimation _consumeAnimationType { get; set; }
    }

    public sealed class ItemUiData
    {
        public enum LeftClickCommands
        {
            None,
            Equip,
            Consume
        }

        public enum RightClickCommands
        {
            None,
            Drop
        }

        public int _itemId;
        public LeftClickCommands _leftClick;
        public RightClickCommands _rightClick;
        public bool _applyCustomActionText;
        public string _leftActionCustomText;
        public string _rightActionCustomText;
    }
}

namespace Sons.Inventory
{
    public sealed class ItemInstance
    {
        public int _itemID;
        public ItemData Data;
        public GameObject ItemObject;
    }

    public sealed class LayoutItem
    {
        public ItemInstance ItemInstance;
    }

    public sealed class InventoryLayoutItemGroup
    {
        public int PressesHandled { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLayoutItemHovered(LayoutItem layoutItem)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInteractWithItem(InputAction.CallbackContext context)
        {
            PressesHandled++;

            Console.WriteLine("[Game] The inventory handled the press.");
        }
    }
}

namespace TheForest.Player.Actions
{
    public sealed class PlayerConsumeItemAction : MonoBehaviour
    {
        public bool _updateHeldAnimator;
        public bool _disableItemTriggered;
        public bool _isConsuming;
        public Animator _heldAnimator;
        public GameObject _heldInstance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConsumeItem(ItemInstance itemInstance, bool shouldPlayConsumeAnimation, Action onConsumed)
        {
            _isConsuming = true;

            if (shouldPlayConsumeAnimation)
                InitializeAnimatorConsume((int)itemInstance.Data._consumeAnimationType);
        }

        /// <summary>
        /// Hands the consume animation value to the held animator.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeAnimatorConsume(int consumeAnimationValue)
        {
            if (_heldAnimator != null)
                _heldAnimator.SetInteger("consumeAnimation", consumeAnimationValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConsumeComplete() => _isConsuming = false;
    }
}

namespace TheForest.Items.Inventory
{
    public enum EquipmentSlot
    {
        hip
    }

    /// <summary>
    /// Keeps item counts by id.
    /// </summary>
    public sealed class PlayerInventory : MonoBehaviour
    {
        private readonly Dictionary<int, int> _counts = new();

        public int AmountOf(int itemId) => _counts.GetValueOrDefault(itemId);

        public void AddItem(int itemId, int amount) => _counts[itemId] = AmountOf(itemId) + amount;

        public bool RemoveItem(int itemId, int amount)
        {
            if (AmountOf(itemId) < amount)
                return false;

            _counts[itemId] -= amount;
            return true;
        }

        /// <summary>
        /// Hands back a new prop object whose model child holds a Renderer.
        /// </summary>
        public void EquipItemAsProp(
            ItemInstance itemInstance,
            out GameObject prop,
            Transform parent,
            Il2CppSystem.Nullable<EquipmentSlot> slot,
            bool activate)
        {
            prop = new GameObject("Prop " + itemInstance._itemID);

            GameObject model = new("Model");
            model.AddComponent<Renderer>();
            model.transform.SetParent(prop.transform);
        }
    }
}

namespace TheForest.Utils
{
    public static class LocalPlayer
    {
        public static PlayerStats Stats { get; set; }

        public static PlayerInventory Inventory { get; set; }
    }
}
