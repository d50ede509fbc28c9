/*
 * Replaces the game's freezing state with periodic health damage. On each
 * PlayerStats.UpdateTemperature it checks a relief window, the config switch and IsFreezing, then
 * waits out a grace period and hits the player at a fixed interval. Damage is counted against a
 * separate tracked health, seeded from native health at the first hit of each freezing spell, so
 * healing during the spell does not postpone death. When tracked health reaches zero, native
 * Vitals are zeroed and ColdDeathService kills the player, with Vitals.TriggerDeath as the
 * fallback. ActivateRelief opens a window during which freezing flags are cleared on every update
 * and all counters are reset.
 */
using System;
using System.Reflection;
using TheForest.Utils;
using UnityEngine;

namespace SOTFConsumable;

internal static class ColdDamageService
{
    /// <summary>
    /// True from the first update of a freezing spell onward. It separates the update that starts
    /// the grace period from the later damage checks.
    /// </summary>
    private static bool _wasFreezing;

    private static float _freezingStartedAt;
    private static float _nextDamageAt;

    private static Vitals? _cachedVitals;
    private static bool _vitalsSearchLogged;
    /// <summary>
    /// Last stats seen by Update, so ActivateRelief can clear freezing effects at once instead of
    /// waiting for the next update.
    /// </summary>
    private static PlayerStats? _lastStats;
    private static float _coldReliefUntil;

    private static MethodInfo? _setIsFreezingMethod;

    /// <summary>
    /// Null means no hit has landed yet in the current freezing spell, so the next hit seeds it
    /// from native health.
    /// </summary>
    private static float? _trackedColdHealth;

    internal static void Update(
        PlayerStats stats)
    {
        if (stats == null)
            return;

        _lastStats = stats;

        float now = Time.unscaledTime;

        // Relief clears the freezing flags on every update of the window, not just once. It also
        // resets the schedule, so damage afterwards begins with a new grace period.
        if (now < _coldReliefUntil)
        {
            ClearFreezingEffects(stats);
            ResetDamageTimer();
            ResetTrackedColdHealth();
            return;
        }

        if (Plugin.ColdDamageEnabled == null ||
            !Plugin.ColdDamageEnabled.Value)
        {
            ResetDamageTimer();
            ResetTrackedColdHealth();
            return;
        }

        // Leaving freezing, even for a single update, resets everything, so the next spell starts
        // with a full grace period.
        if (!stats.IsFreezing)
        {
            if (_wasFreezing)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Cold damage stopped.");
            }

            ResetDamageTimer();
            ResetTrackedColdHealth();
            return;
        }

        // The first freezing update only schedules damage. For example, if freezing begins at
        // t=100 with the default 10 s grace, the first hit is due at t=110.
        if (!_wasFreezing)
        {
            _wasFreezing = true;
            _freezingStartedAt = now;

            float grace =
                Mathf.Max(
                    0f,
                    Plugin.ColdGracePeriod?.Value ?? 10f);

            _nextDamageAt =
                _freezingStartedAt + grace;

            _trackedColdHealth = null;

            Console.WriteLine(
                "[SOTFConsumable] Freezing started. " +
                $"Grace period={grace:F1}s.");

            return;
        }

        // After the first hit, with the default 5 s interval, hits land at 110, 115, 120 and so
        // on.
        if (now < _nextDamageAt)
            return;

        float damage =
            Mathf.Max(
                0f,
                Plugin.ColdDamageAmount?.Value ?? 5f);

        // The interval is floored at 0.25 s, so a zero or negative setting cannot fire a hit on
        // every update.
        float interval =
            Mathf.Max(
                0.25f,
                Plugin.ColdDamageInterval?.Value ?? 5f);

        // The next hit is scheduled before the damage check, so a zero damage setting still moves
        // the timer forward instead of retrying on every update.
        _nextDamageAt = now + interval;

        if (damage <= 0f)
            return;

        try
        {
            Vitals? vitals = ResolveVitals(stats);

            if (vitals == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Cold damage: " +
                    "could not resolve Vitals.");

                return;
            }

            float beforeHealth =
                vitals.GetHealth();

            // The player is already at zero health or below, so no cold damage is applied on top.
            if (beforeHealth <= 0f)
                return;

            // Example: with native health 30 at the first hit and damage 5, tracked health goes
            // 25, 20, 15, 10, 5. The sixth hit reaches 0 and takes the lethal path, even if native
            // health regenerated in the meantime.
            if (_trackedColdHealth == null)
            {
                _trackedColdHealth = beforeHealth;

                Console.WriteLine(
                    "[SOTFConsumable] Cold health tracking started | " +
                    $"native={beforeHealth:F1}");
            }

            float beforeColdHealth = _trackedColdHealth.Value;

            float nextColdHealth =
                Mathf.Max(
                    0f,
                    beforeColdHealth - damage);

            _trackedColdHealth = nextColdHealth;

            // The lethal branch does not call ApplyDamage; it sets native Vitals to zero itself.
            if (nextColdHealth <= 0f)
            {
                HandleLethalColdDamage(
                    stats,
                    vitals,
                    beforeHealth,
                    beforeColdHealth,
                    damage);

                return;
            }

            // Only here does native health change. The tracked value stays independent of it.
            vitals.ApplyDamage(damage);

            ColdHitReaction.Play(stats);

            ColdDamageSound.Play(stats);

            float afterHealth =
                vitals.GetHealth();

            Console.WriteLine(
                "[SOTFConsumable] COLD DAMAGE | " +
                $"damage={damage:F1} | " +
                $"native={beforeHealth:F1}->{afterHealth:F1} | " +
                $"tracked={beforeColdHealth:F1}->{nextColdHealth:F1} | " +
                $"ColdFactor={stats.ColdFactor:F3} | " +
                $"BodyTemp={stats.BodyTemperature:F3}");
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold damage error: " +
                ex);
        }
    }

    /// <summary>
    /// Finishes a lethal cold hit. It plays the hit reaction and sound, zeroes vitality, target
    /// health and health, then asks ColdDeathService for a freezing death, falling back to
    /// Vitals.TriggerDeath when Kill returns false. Timers and tracked health are reset on both
    /// success and error, so a later freezing spell starts clean.
    /// </summary>
    private static void HandleLethalColdDamage(
        PlayerStats stats,
        Vitals vitals,
        float nativeHealthBefore,
        float trackedBefore,
        float damage)
    {
        try
        {
            float vitality = vitals.GetVitality();

            Console.WriteLine(
                "[SOTFConsumable] COLD LETHAL DAMAGE | " +
                $"nativeHealth={nativeHealthBefore:F1} | " +
                $"trackedHealth={trackedBefore:F1} | " +
                $"vitality={vitality:F1} | " +
                $"damage={damage:F1}");

            ColdHitReaction.Play(stats);

            ColdDamageSound.Play(stats);

            // Drive native Vitals to zero before death.
            vitals.SetVitality(0f);
            // The SetHealth postfix in ColdDeathService ignores requests of zero or below, so
            // these calls pass through unchanged.
            vitals.SetTargetHealth(0f);
            vitals.SetHealth(0f);

            Console.WriteLine(
                "[SOTFConsumable] COLD NATIVE DEATH | " +
                $"health={vitals.GetHealth():F1} | " +
                $"vitality={vitals.GetVitality():F1}");

            bool killed =
                ColdDeathService.Kill(stats);

            Console.WriteLine(
                "[SOTFConsumable] Cold native KillPlayer result=" +
                killed);

            if (!killed)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Cold death fallback: " +
                    "calling Vitals.TriggerDeath().");

                vitals.TriggerDeath();
            }

            ResetDamageTimer();
            ResetTrackedColdHealth();
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Lethal cold damage error: " +
                ex);

            ResetDamageTimer();
            ResetTrackedColdHealth();
        }
    }

    /// <summary>
    /// The default is 5 s. A negative duration is clamped to 0, which ends any running window at
    /// once because the deadline becomes the current time.
    /// </summary>
    internal static void ActivateRelief(
        float durationSeconds = 5f)
    {
        float safeDuration =
            Mathf.Max(0f, durationSeconds);

        _coldReliefUntil =
            Time.unscaledTime + safeDuration;

        ResetDamageTimer();
        ResetTrackedColdHealth();

        // Uses the stats from the last Update, so nothing is cleared if Update has never run.
        if (_lastStats != null)
            ClearFreezingEffects(_lastStats);

        Console.WriteLine(
            "[SOTFConsumable] Cold relief activated " +
            $"for {safeDuration:F1}s.");
    }

    private static void ClearFreezingEffects(
        PlayerStats stats)
    {
        if (stats == null)
            return;

        try
        {
            stats.ColdFactor = 0f;
            stats.IsCold = false;

            // The setter is looked up once by name, including non-public setters, and cached. If
            // the lookup fails it stays null, the call is skipped, and the lookup repeats on the
            // next call.
            if (_setIsFreezingMethod == null)
            {
                _setIsFreezingMethod =
                    typeof(PlayerStats).GetMethod(
                        "set_IsFreezing",
                        BindingFlags.Instance |
                        BindingFlags.Public |
                        BindingFlags.NonPublic);
            }

            _setIsFreezingMethod?.Invoke(
                stats,
                new object[] { false });
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold relief error: " +
                ex.Message);
        }
    }

    /// <summary>
    /// Finds the player's Vitals by reflection in a fixed order. It tries PlayerStats instance
    /// properties of type Vitals, then its parameterless instance methods returning Vitals, then
    /// LocalPlayer static properties, then LocalPlayer static fields. The first non-null result is
    /// cached and returned on every later call without re-checking. An exception during the
    /// PlayerStats search moves on to LocalPlayer; one during the LocalPlayer search ends in null.
    /// </summary>
    private static Vitals? ResolveVitals(
        PlayerStats stats)
    {
        if (_cachedVitals != null)
            return _cachedVitals;

        try
        {
            Type type = stats.GetType();

            PropertyInfo[] properties =
                type.GetProperties(
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Instance);

            foreach (PropertyInfo property in properties)
            {
                if (property.PropertyType !=
                    typeof(Vitals))
                {
                    continue;
                }

                object? value =
                    property.GetValue(stats);

                if (value is Vitals vitals)
                {
                    _cachedVitals = vitals;

                    Console.WriteLine(
                        "[SOTFConsumable] Vitals resolved from " +
                        "PlayerStats property: " +
                        property.Name);

                    return _cachedVitals;
                }
            }

            MethodInfo[] methods =
                type.GetMethods(
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Instance);

            foreach (MethodInfo method in methods)
            {
                if (method.ReturnType !=
                    typeof(Vitals))
                {
                    continue;
                }

                if (method.GetParameters()
                    .Length != 0)
                {
                    continue;
                }

                object? value =
                    method.Invoke(
                        stats,
                        null);

                if (value is Vitals vitals)
                {
                    _cachedVitals = vitals;

                    Console.WriteLine(
                        "[SOTFConsumable] Vitals resolved from " +
                        "PlayerStats method: " +
                        method.Name);

                    return _cachedVitals;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] PlayerStats Vitals lookup error: " +
                ex.Message);
        }

        try
        {
            Type localPlayerType =
                typeof(LocalPlayer);

            PropertyInfo[] properties =
                localPlayerType.GetProperties(
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Static);

            foreach (PropertyInfo property in properties)
            {
                if (property.PropertyType !=
                    typeof(Vitals))
                {
                    continue;
                }

                object? value =
                    property.GetValue(null);

                if (value is Vitals vitals)
                {
                    _cachedVitals = vitals;

                    Console.WriteLine(
                        "[SOTFConsumable] Vitals resolved from " +
                        "LocalPlayer property: " +
                        property.Name);

                    return _cachedVitals;
                }
            }

            FieldInfo[] fields =
                localPlayerType.GetFields(
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Static);

            foreach (FieldInfo field in fields)
            {
                if (field.FieldType !=
                    typeof(Vitals))
                {
                    continue;
                }

                object? value =
                    field.GetValue(null);

                if (value is Vitals vitals)
                {
                    _cachedVitals = vitals;

                    Console.WriteLine(
                        "[SOTFConsumable] Vitals resolved from " +
                        "LocalPlayer field: " +
                        field.Name);

                    return _cachedVitals;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] LocalPlayer Vitals lookup error: " +
                ex.Message);
        }

        // The miss is logged only the first time, although the search is retried on every damage
        // hit until it succeeds.
        if (!_vitalsSearchLogged)
        {
            _vitalsSearchLogged = true;

            Console.WriteLine(
                "[SOTFConsumable] No Vitals reference found yet.");
        }

        return null;
    }

    /// <summary>
    /// Clearing _wasFreezing makes the next freezing update restart the grace period.
    /// </summary>
    private static void ResetDamageTimer()
    {
        _wasFreezing = false;
        _freezingStartedAt = 0f;
        _nextDamageAt = 0f;
    }

    private static void ResetTrackedColdHealth()
    {
        _trackedColdHealth = null;
    }
}
