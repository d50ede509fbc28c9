/*
 * xUnit tests that load the plug-in once through HostFixture and then drive the shared Host,
 * checking each of the plug-in's jobs by its visible effect. The jobs covered are cold damage and
 * its grace period, cold death, the drink's hover label and press, the consume cycle, camera-shake
 * stacks, blur, hydration, relief and inventory use. The Host, the Harmony patches, Time and the
 * static services last for the whole process. For that reason the JobTests constructor resets
 * settings and services before every test, and tests read counters as deltas from their starting
 * values. Log swaps Console.Out to capture what a call prints.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using HarmonyLib;

using Sons.Inventory;
using Sons.Items.Core;
using Sons.Player.Stats;

using SOTFConsumable.Example;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

using Xunit;

namespace SOTFConsumable.Tests;

/// <summary>
/// Loads the plug-in once for the run, as BepInEx does, from a config file that sets one value,
/// and builds the one player that every test plays on: patches and service state last for the
/// process.
/// </summary>
public sealed class HostFixture
{
    public readonly Host Host;
    public readonly string LoadLog;

    public HostFixture()
    {
        // The config file must exist before LoadPlugin reads it, relative to the working
        // directory, so the loaded GracePeriod is 4.
        Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
        File.WriteAllText(
            Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg"),
            "[ColdDamage]\nGracePeriod = 4\n");

        // The load output is kept here because Job01 checks it long after the single load has
        // happened.
        LoadLog = JobTests.Log(Host.LoadPlugin);
        Host = new Host();
    }
}

public sealed class JobTests : IClassFixture<HostFixture>
{
    readonly HostFixture _fixture;
    readonly Host _host;

    /// <summary>
    /// Every test starts warm, alive, with default settings, three drinks and no effect running.
    /// </summary>
    public JobTests(HostFixture fixture)
    {
        _fixture = fixture;
        _host = fixture.Host;

        // Tests change these static settings, so each is set back to the value every test assumes.
        Plugin.Enabled.Value = true;
        Plugin.TargetItemId.Value = 414;
        Plugin.ColdDamageEnabled.Value = true;
        Plugin.ColdDamageAmount.Value = 5f;
        Plugin.ColdDamageInterval.Value = 5f;

        // Six warm seconds (48 frames) end any freezing spell an earlier test left and let any
        // relief run out, which Job11 shows happens within 5.25 s.
        _host.Frames(6f, false);
        // Finish and Stop come before SetHealth: while a cold death holds, SetHealth(30) leaves
        // health at 0, as Job03 shows.
        ColdDeathService.Finish();
        CameraShakeService.Stop();

        _host.Vitals.SetHealth(100f);
        _host.Vitals.SetHydration(50f);
        // Tops the count back up to three, whatever an earlier test took: from 0 it adds 3, from 2
        // it adds 1.
        _host.Inventory.AddItem(414, 3 - _host.Inventory.AmountOf(414));
    }

    /// <summary>
    /// The finally restores the console even when the action throws, so a failing call does not
    /// silence the rest of the run; the captured text is returned only when the action succeeds.
    /// </summary>
    internal static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new();

        Console.SetOut(log);

        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return log.ToString();
    }

    ItemInstance Drink => _host.Items[Host.DrinkId];

    /// <summary>
    /// The press context carries no item, so the hover just before it is what ties the press to
    /// itemId.
    /// </summary>
    void Press(int itemId, bool performed)
    {
        _host.Group.OnLayoutItemHovered(new LayoutItem { ItemInstance = _host.Items[itemId] });
        _host.Group.OnInteractWithItem(new InputAction.CallbackContext { performed = performed });
    }

    /// <summary>
    /// Used as a Harmony prefix, it makes every CheckDeath call throw before the stub's body runs.
    /// </summary>
    static bool Throw() => throw new InvalidOperationException("CheckDeath failed");

    [Fact]
    public void Job01_LoadBindsSettingsLogsAndAppliesEveryPatch()
    {
        Assert.Contains("SOTF Consumable Framework 0.2.0 loaded.", _fixture.LoadLog);
        Assert.Equal(4f, Plugin.ColdGracePeriod.Value);
        Assert.Equal(414, Plugin.TargetItemId.Value);

        // One applied prefix or postfix is expected per class marked [HarmonyPatch]; only patches
        // owned by Plugin.Guid count, so patches that tests add under other ids are left out.
        int patchClasses =
            typeof(Plugin).Assembly.GetTypes().Count(t => t.GetCustomAttributes<HarmonyPatch>().Any());

        int applied =
            Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .Sum(info => info.Prefixes.Concat(info.Postfixes).Count(p => p.owner == Plugin.Guid));

        Assert.Equal(patchClasses, applied);
    }

    [Fact]
    public void Job02_FreezingDamagesAfterGraceWithReactionAndSound()
    {
        int sounds = _host.Stats._sfx.HurtSoundsPlayed;
        int hitReacts = _host.Stats.HitReactsPlayed;
        _host.Animator.ResetTrigger("knockBackTrigger");

        // 3.9 s runs 32 frames, exactly 4.0 s of freezing, which is still inside the 4-second
        // grace read from the config file.
        _host.Frames(3.9f, true);
        Assert.Equal(100f, _host.Vitals.GetHealth());

        _host.Frames(1f, true);
        Assert.Equal(95f, _host.Vitals.GetHealth());
        Assert.True(_host.Animator.GetBool("knockBackTrigger"));
        Assert.Equal(sounds + 1, _host.Stats._sfx.HurtSoundsPlayed);
        Assert.Equal(hitReacts + 1, _host.Stats.HitReactsPlayed);

        // With the 5-second interval, five more seconds (40 frames) bring exactly one more hit, 95
        // to 90.
        _host.Frames(5f, true);
        Assert.Equal(90f, _host.Vitals.GetHealth());

        // Warmth ends the spell, so the next one starts a new grace period.
        _host.Frames(0.125f, false);
        _host.Frames(3.9f, true);
        Assert.Equal(90f, _host.Vitals.GetHealth());
    }

    [Fact]
    public void ColdDamageIntervalIsFlooredAtAQuarterSecond()
    {
        // The 0.1 s interval is raised to 0.25 s. 4.9 s runs 40 frames, or 5.0 s, which leaves 1 s
        // after the grace; at one 5-point hit per 0.25 s that is four hits, taking health from 100
        // to 80.
        Plugin.ColdDamageInterval.Value = 0.1f;

        _host.Frames(4.9f, true);

        Assert.Equal(80f, _host.Vitals.GetHealth());
    }

    [Fact]
    public void ColdDamageIsSkippedWhenDisabledOrZero()
    {
        // Each check freezes for 10 s, well past both the grace and the interval, so any damage
        // would show.
        Plugin.ColdDamageEnabled.Value = false;
        _host.Frames(10f, true);
        Assert.Equal(100f, _host.Vitals.GetHealth());

        Plugin.ColdDamageEnabled.Value = true;
        Plugin.ColdDamageAmount.Value = 0f;
        _host.Frames(10f, true);
        Assert.Equal(100f, _host.Vitals.GetHealth());
    }

    [Fact]
    public void Job03_LethalColdHitKillsAndLocksHealthUntilFreezingEnds()
    {
        // At 50 per hit, the hits at 5.0 s and 10.0 s of freezing (see Job02) take health from 100
        // to 0.
        Plugin.ColdDamageAmount.Value = 50f;

        _host.Frames(10f, true);
        Assert.Equal(0f, _host.Vitals.GetHealth());
        Assert.True(_host.Stats.IsDead());
        Assert.True(_host.Stats.IsDying());

        _host.Vitals.SetHealth(30f);
        Assert.Equal(0f, _host.Vitals.GetHealth());

        // One warm frame ends freezing, and with it the lock on health.
        _host.Frames(0.125f, false);
        _host.Vitals.SetHealth(30f);
        Assert.Equal(30f, _host.Vitals.GetHealth());
    }

    [Fact]
    public void FailedColdDeathFallsBackToTriggerDeath()
    {
        // A separate Harmony id lets UnpatchAll in the finally remove only this prefix, leaving
        // the plug-in's patches applied for the other tests.
        Harmony harmony = new("tests");
        harmony.Patch(
            AccessTools.Method(typeof(PlayerStats), nameof(PlayerStats.CheckDeath)),
            prefix: new HarmonyMethod(typeof(JobTests), nameof(Throw)));

        try
        {
            CameraShakeService.AddStack();
            // With 100 per hit, the first hit after the grace brings health to 0, so the
            // cold-death path meets the throwing CheckDeath within these 5 s.
            Plugin.ColdDamageAmount.Value = 100f;

            _host.Frames(5f, true);

            // Only TriggerDeath's prefix can have cleared the stack: StartDeathRoutine never ran.
            Assert.Equal(0, CameraShakeService.Stacks);
            Assert.False(ColdDeathService.IsColdDeathInProgress);
        }
        finally
        {
            harmony.UnpatchAll("tests");
        }
    }

    [Fact]
    public void Job04_FirstHoverSwitchesDrinkToConsumeOnce()
    {
        // Reset makes the next hover count as the first, even if an earlier test already hovered
        // the drink.
        InventoryDrinkIconService.Reset();
        ItemUiData ui = Drink.Data.UiData;
        ui._leftClick = ItemUiData.LeftClickCommands.Equip;
        ui._leftActionCustomText = "Old";

        _host.Group.OnLayoutItemHovered(new LayoutItem { ItemInstance = Drink });
        Assert.Equal(ItemUiData.LeftClickCommands.Consume, ui._leftClick);
        Assert.Equal("", ui._leftActionCustomText);

        // After the command is put back by hand, a second hover leaves it alone.
        ui._leftClick = ItemUiData.LeftClickCommands.Equip;
        _host.Group.OnLayoutItemHovered(new LayoutItem { ItemInstance = Drink });
        Assert.Equal(ItemUiData.LeftClickCommands.Equip, ui._leftClick);
    }

    [Fact]
    public void Job05_DrinkIsLabelledWypijOthersKeepTheGameLabel()
    {
        // Only the drink's label is replaced; item 426 keeps the stub's label, which is the enum
        // name of its left click.
        Assert.Equal("Wypij", _host.Hud.GetLeftClickActionName(Drink.Data));
        Assert.Equal("Consume", _host.Hud.GetLeftClickActionName(_host.Items[426].Data));
    }

    [Fact]
    public void Job06_PerformedPressOnDrinkStartsItAndSkipsTheGame()
    {
        int handled = _host.Group.PressesHandled;

        Press(414, true);

        // The prop made by EquipItemAsProp holds the only Renderer alive; Job07 checks that it is
        // destroyed once the drink completes.
        var renderers = Resources.FindObjectsOfTypeAll<Renderer>();
        Assert.Equal(1, renderers.Length);
        Assert.Equal(23, renderers[0].gameObject.layer);
        Assert.Equal(ItemType.Drink, Drink.Data._type);
        Assert.Equal(ConsumeAnimation.Drink, Drink.Data._consumeAnimationType);
        Assert.Equal(12, _host.Animator.GetInteger("consumeAnimation"));
        Assert.True(_host.Action._isConsuming);

        // A second press while the drink runs is swallowed too.
        Press(414, true);
        // Neither press reached the game's handler, since its counter did not move.
        Assert.Equal(handled, _host.Group.PressesHandled);

        // Ends the drink so that the next test starts with nothing running.
        _host.Action.ConsumeComplete();
    }

    [Fact]
    public void PressesOnOtherItemsOrNotPerformedGoToTheGame()
    {
        int handled = _host.Group.PressesHandled;

        Press(426, true);
        Press(414, false);

        // Both presses reach the game's handler: one is on another item, and the other is not
        // performed.
        Assert.Equal(handled + 2, _host.Group.PressesHandled);
        Assert.False(Consume414Service.IsRunning);
    }

    [Fact]
    public void Job07_CompletedDrinkRestoresDataAndIsUsedOnce()
    {
        Press(414, true);

        // The second ConsumeComplete must not use a second drink: the count stays at 2 and the
        // shake stays at one stack.
        _host.Action.ConsumeComplete();
        _host.Action.ConsumeComplete();

        Assert.Equal(0, Resources.FindObjectsOfTypeAll<Renderer>().Length);
        Assert.Equal(ItemType.Food, Drink.Data._type);
        Assert.Equal(ConsumeAnimation.Eat, Drink.Data._consumeAnimationType);
        Assert.Equal(2, _host.Inventory.AmountOf(414));
        // Hydration goes from 50 to 70, which is 20 percent of the maximum of 100; the last
        // argument compares to three decimals.
        Assert.Equal(70f, _host.Vitals.GetHydration(), 3);
        Assert.Equal(1, CameraShakeService.Stacks);
        // Each stack adds 300 s of shake.
        Assert.Equal(300f, CameraShakeService.RemainingTime);

        // Freezing for 4.5 s after the drink still leaves IsFreezing false, the same relief that
        // Job11 triggers directly.
        _host.Frames(4.5f, true);
        Assert.False(_host.Stats.IsFreezing);
    }

    [Fact]
    public void Job08_StacksAddTimeAndClearAtZero()
    {
        CameraShakeService.AddStack();
        CameraShakeService.AddStack();

        // Two stacks give 600 s; 800 frames use up 100 s, so 500 remain and both stacks stay.
        _host.Frames(100f, false);
        Assert.Equal(2, CameraShakeService.Stacks);
        Assert.Equal(500f, CameraShakeService.RemainingTime, 1);

        // The remaining 500 s run out, and both stacks clear at zero.
        _host.Frames(500f, false);
        Assert.Equal(0, CameraShakeService.Stacks);
        Assert.False(CameraShakeService.IsRunning);
    }

    [Fact]
    public void StacksClearOnEitherDeathPath()
    {
        CameraShakeService.AddStack();
        // Each death path clears the stacks on its own, so both are tested separately.
        _host.Vitals.TriggerDeath();
        Assert.Equal(0, CameraShakeService.Stacks);

        CameraShakeService.AddStack();
        _host.Stats.StartDeathRoutine(DeathType.Freezing);
        Assert.Equal(0, CameraShakeService.Stacks);
    }

    [Fact]
    public void Job09_BlurWeighsInWhileStacksRunAndDropsAtDeath()
    {
        CameraShakeService.AddStack();
        // One frame with a stack running brings in the global blur volume at weight 0.85.
        _host.Frames(0.125f, false);

        var volumes = Resources.FindObjectsOfTypeAll<Volume>();
        Assert.Equal(1, volumes.Length);
        Volume volume = volumes[0];
        Assert.True(volume.isGlobal);
        Assert.Equal(0.85f, volume.weight);

        _host.Vitals.TriggerDeath();
        Assert.Equal(0f, volume.weight);

        // A later frame keeps the weight at 0 once death has cleared the stacks.
        _host.Frames(0.125f, false);
        Assert.Equal(0f, volume.weight);
    }

    [Fact]
    public void Job10_HydrationAddsPercentOfMaxClampedWithFallback()
    {
        // The maximum is found as hydration over factor, 50 / 0.5 = 100, so 20 percent adds 20.
        // The 50 percent that follows would reach 120 and is clamped to 100, and 0 percent adds
        // nothing.
        HydrationService.AddPercent(20f);
        Assert.Equal(70f, _host.Vitals.GetHydration(), 3);

        HydrationService.AddPercent(50f);
        Assert.Equal(100f, _host.Vitals.GetHydration(), 3);

        HydrationService.AddPercent(0f);
        Assert.Equal(100f, _host.Vitals.GetHydration(), 3);

        // At factor 0 the maximum is unknown, so the game's Hydrate takes the percent as amount.
        _host.Vitals.SetHydration(0f);
        HydrationService.AddPercent(20f);
        Assert.Equal(20f, _host.Vitals.GetHydration(), 3);
    }

    [Fact]
    public void Job11_ReliefClearsFreezingAndBlocksColdDamage()
    {
        // Relief runs between 4.5 and 5.25 s: it keeps freezing cleared and blocks damage past the
        // 4-second grace, and by 5.25 s freezing shows again.
        ColdDamageService.ActivateRelief();

        _host.Frames(4.5f, true);
        Assert.False(_host.Stats.IsFreezing);
        Assert.Equal(100f, _host.Vitals.GetHealth());

        _host.Frames(0.75f, true);
        Assert.True(_host.Stats.IsFreezing);
    }

    [Fact]
    public void Job12_TryConsumeRemovesOneHeldTargetItem()
    {
        // The count drops on the host's own inventory, so the adapter acts on the inventory that
        // the host published through LocalPlayer.
        Assert.True(ConsumableService.TryConsume(414, new PlayerInventoryAdapter()));
        Assert.Equal(2, _host.Inventory.AmountOf(414));
    }

    [Fact]
    public void TryConsumeRefusesWhenDisabledOtherIdUnsetOrNoneHeld()
    {
        PlayerInventoryAdapter inventory = new();

        // Each refusal is checked in turn: an id that is not the target, the plug-in disabled, a
        // target of 0, and none held.
        Assert.False(ConsumableService.TryConsume(426, inventory));

        Plugin.Enabled.Value = false;
        Assert.False(ConsumableService.TryConsume(414, inventory));

        Plugin.Enabled.Value = true;
        Plugin.TargetItemId.Value = 0;
        Assert.False(ConsumableService.TryConsume(0, inventory));

        Plugin.TargetItemId.Value = 414;
        // Removing all three leaves nothing for the last call to take.
        _host.Inventory.RemoveItem(414, 3);
        Assert.False(ConsumableService.TryConsume(414, inventory));

        // None of the refused calls touched the other item.
        Assert.Equal(1, _host.Inventory.AmountOf(426));
    }

    [Fact]
    public void Job13_EveryConsumeLogsItsStateAndCapturesTheAction()
    {
        // Action is cleared first, so the final assertion proves that this ConsumeItem captured it
        // again.
        Consume414Service.Action = null;

        string log =
            Log(() =>
            {
                _host.Action.ConsumeItem(_host.Items[426], true, null);
                _host.Action.ConsumeComplete();
            });

        Assert.Contains("CONSUME START itemId=426", log);
        // Item 426 carries the Eat animation, whose value is 1.
        Assert.Contains("ANIMATION VALUE=1", log);
        Assert.Contains("CONSUME COMPLETE", log);
        Assert.Same(_host.Action, Consume414Service.Action);
    }

    [Fact]
    public void Job14_ConsumingItem426DumpsItsEnums()
    {
        string log =
            Log(() => _host.Action.ConsumeItem(_host.Items[426], false, null));

        Assert.Contains("_type VALUE = Food", log);
        Assert.Contains("_type NUMERIC = 3", log);
        Assert.Contains("_consumeAnimationType VALUE = Eat", log);
        Assert.Contains("_consumeAnimationType NUMERIC = 1", log);

        // The enum dump is printed only for item 426; consuming the drink prints no such block.
        Assert.DoesNotContain("ENUM DEBUG", Log(() => _host.Action.ConsumeItem(Drink, false, null)));
    }
}
