/*
 * Tracks a timed effect whose duration builds up with each use. Each AddStack adds one stack and
 * 300 seconds, and Tick counts the time down in unscaled seconds until it expires and clears
 * everything. Stop and StopForDeath clear the same state and differ only in their log label.
 * IsRunning and Stacks are what BlurEffectService reads to decide whether to blur.
 */
using System;
using UnityEngine;

namespace SOTFConsumable;

internal static class CameraShakeService
{
    private static bool _active;
    private static float _remainingTime;
    private static int _stacks;

    private const float TimePerUse = 300f;

    internal static bool IsRunning => _active;

    /// <summary>
    /// True when Tick() has work to do: the effect is still counting down.
    /// The patch on Sons.VitalsGui.Update() checks this so Tick isn't
    /// called every frame for the entire game session.
    /// </summary>
    internal static bool NeedsUpdate => _active;

    internal static float RemainingTime => _remainingTime;

    internal static int Stacks => _stacks;

    internal static void AddStack()
    {
        try
        {
            _stacks++;

            // Time is added to whatever remains. For example, two uses 100 s apart leave 200 + 300
            // = 500 s.
            _remainingTime += TimePerUse;
            _active = true;

            Console.WriteLine(
                "[SOTFConsumable] EFFECT STACK ADDED | " +
                $"stacks={_stacks} | " +
                $"remaining={_remainingTime:F1}s");
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Effect stack error: " +
                ex);
        }
    }

    internal static void Tick()
    {
        if (!_active) return;

        // Unscaled time keeps counting down while the game's time scale is changed.
        _remainingTime -= Time.unscaledDeltaTime;

        if (_remainingTime > 0f) return; 

        Stop("timer expired");
    }

    internal static void Stop(string reason = "manual")
    {
        // When there is nothing to clear, nothing is logged.
        if (!_active && _stacks <= 0 && _remainingTime <= 0f)
            return;

        Console.WriteLine(
            "[SOTFConsumable] EFFECT STOP | " +
            $"reason={reason} | " +
            $"stacks={_stacks} | " +
            $"remaining={_remainingTime:F1}s");

        ResetLogicalState();
    }
    internal static void StopForDeath(string reason)
    {
        if (!_active && _stacks <= 0 && _remainingTime <= 0f)
            return;

        Console.WriteLine(
            "[SOTFConsumable] EFFECT DEATH RESET | " +
            $"reason={reason} | " +
            $"stacks={_stacks} | " +
            $"remaining={_remainingTime:F1}s");

        ResetLogicalState();
    }

    private static void ResetLogicalState()
    {
        _active = false;
        _remainingTime = 0f;
        _stacks = 0;
    }
}
