/*
 * Carries out a freezing death through the game's own PlayerStats methods and holds health at zero
 * while it runs. Kill sets IsColdDeathInProgress, then invokes CheckDeath and StartDeathRoutine
 * with DeathType.Freezing by reflection. While the flag is set, a SetHealth postfix turns any
 * positive health request back into zero. An UpdateTemperature postfix clears the flag once the
 * player, having been seen freezing after death, stops freezing. Once the flag is set, Kill calls
 * Finish before each of its false returns.
 */
using HarmonyLib;
using Sons.Player.Stats;
using System;
using System.Reflection;
using UnityEngine;

namespace SOTFConsumable;

[HarmonyPatch(
    typeof(Vitals),
    "SetHealth")]
internal static class ColdDeathSetHealthPatch
{
    /// <summary>
    /// Re-entrancy guard: this postfix calls SetHealth itself, which would otherwise run the
    /// postfix again.
    /// </summary>
    private static bool _forcingZero;

    private static void Postfix(
        Vitals __instance,
        float value)
    {
        if (_forcingZero)
            return;

        // Requests of zero or below already match the lock, so they pass through untouched.
        if (value <= 0f)
            return;

        if (!ColdDeathService.IsColdDeathInProgress)
            return;

        try
        {
            _forcingZero = true;

            __instance.SetTargetHealth(0f);
            __instance.SetHealth(0f);

            Console.WriteLine(
                "[SOTFConsumable] Cold death health locked to zero | " +
                $"requested={value:F1} | " +
                $"health={__instance.GetHealth():F1}");
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold death health lock error: " +
                ex.Message);
        }
        finally
        {
            // Reset in finally so an exception cannot leave the guard on and switch off the lock
            // for good.
            _forcingZero = false;
        }
    }
}

[HarmonyPatch(
    typeof(PlayerStats),
    "UpdateTemperature")]
internal static class ColdDeathReleasePatch
{
    /// <summary>
    /// Set once the player is seen freezing while the death is in progress. Release needs a
    /// freezing update followed later by a non-freezing one.
    /// </summary>
    private static bool _wasFreezingAfterDeath;

    private static void Postfix(
        PlayerStats __instance)
    {
        if (__instance == null)
            return;

        if (!ColdDeathService.IsColdDeathInProgress)
        {
            // Cleared whenever no cold death is running, so a value left from an earlier death
            // cannot cause an early release.
            _wasFreezingAfterDeath = false;
            return;
        }

        try
        {
            if (__instance.IsFreezing)
            {
                _wasFreezingAfterDeath = true;
                return;
            }

            // A non-freezing update with no freezing update seen before it keeps the lock in
            // place.
            if (!_wasFreezingAfterDeath)
                return;

            _wasFreezingAfterDeath = false;

            Console.WriteLine(
                "[SOTFConsumable] Cold death: freezing ended " +
                "after death - releasing health lock.");

            ColdDeathService.Finish();
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold death release error: " +
                ex.Message);
        }
    }
}

internal static class ColdDeathService
{
    private static MethodInfo? _checkDeathMethod;
    private static MethodInfo? _startDeathRoutineMethod;

    /// <summary>
    /// Static flag read by both patches above. Kill sets it and only Finish clears it.
    /// </summary>
    internal static bool IsColdDeathInProgress;

    internal static bool Kill(
        PlayerStats stats)
    {
        if (stats == null)
            return false;

        try
        {
            Type type = stats.GetType();

            // Known game enum value for freezing.
            DeathType deathType = DeathType.Freezing;

            // Set before any game method runs, so health writes made during CheckDeath and
            // StartDeathRoutine are already held at zero.
            IsColdDeathInProgress = true;

            Console.WriteLine(
                "[SOTFConsumable] Cold death START | " +
                $"DeathType={deathType}");

            if (_checkDeathMethod == null)
            {
                _checkDeathMethod =
                    type.GetMethod(
                        "CheckDeath",
                        BindingFlags.Public |
                        BindingFlags.NonPublic |
                        BindingFlags.Instance,
                        null,
                        new[] { typeof(DeathType) },
                        null);
            }

            if (_checkDeathMethod == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] CheckDeath not found.");

                Finish();
                return false;
            }

            Console.WriteLine(
                "[SOTFConsumable] Cold death: calling CheckDeath().");

            _checkDeathMethod.Invoke(
                stats,
                new object[] { deathType });

            Console.WriteLine(
                "[SOTFConsumable] After CheckDeath | " +
                $"IsDead={stats.IsDead()} | " +
                $"IsDying={stats.IsDying()} | " +
                $"Downed={stats.PlayerIsDowned}");

            if (_startDeathRoutineMethod == null)
            {
                _startDeathRoutineMethod =
                    type.GetMethod(
                        "StartDeathRoutine",
                        BindingFlags.Public |
                        BindingFlags.NonPublic |
                        BindingFlags.Instance,
                        null,
                        new[] { typeof(DeathType) },
                        null);
            }

            // If StartDeathRoutine is missing, this is logged but Kill still returns true. The
            // lock then stays on until the release patch clears it.
            if (_startDeathRoutineMethod != null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Cold death: " +
                    "calling StartDeathRoutine().");

                _startDeathRoutineMethod.Invoke(
                    stats,
                    new object[] { deathType });
            }
            else
            {
                Console.WriteLine(
                    "[SOTFConsumable] StartDeathRoutine not found.");
            }

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold death error: " +
                ex);

            Finish();
            return false;
        }
    }

    /// <summary>
    /// Safe to call more than once: only the first call after Kill clears the flag and logs.
    /// </summary>
    internal static void Finish()
    {
        if (!IsColdDeathInProgress)
            return;

        IsColdDeathInProgress = false;

        Console.WriteLine(
            "[SOTFConsumable] Cold death health lock released.");
    }
}
