/*
 * Plays the player's hurt sound for cold damage using reflection. It reads a "_sfx" property from
 * the PlayerStats instance, then finds a parameterless PlayHurtSound method on the object that
 * property returns. The resolved object and method are cached across calls. If a lookup fails or
 * the call throws, they are cleared so the next Play resolves them again; the PropertyInfo is
 * kept.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace SOTFConsumable;

internal static class ColdDamageSound
{
    private static object? _playerSfx;
    private static PropertyInfo? _sfxProperty;
    private static MethodInfo? _playHurtSoundMethod;

    internal static void Play(PlayerStats stats)
    {
        if (stats == null)
            return;

        try
        {
            if (!Resolve(stats))
            {
                Console.WriteLine(
                    "[SOTFConsumable] Cold sound: " +
                    "PlayerSfx unavailable.");

                return;
            }

            // Resolve returning true means both cached values are set, which is why the
            // null-forgiving operator is safe to use here.
            _playHurtSoundMethod!.Invoke(
                _playerSfx,
                null);

            Console.WriteLine(
                "[SOTFConsumable] Cold sound: " +
                "PlayHurtSound fired.");
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold sound error: " +
                ex);

            // Clearing both forces the next Play to read _sfx from the stats again and look up the
            // method again.
            _playerSfx = null;
            _playHurtSoundMethod = null;
        }
    }

    private static bool Resolve(PlayerStats stats)
    {
        if (_playerSfx != null &&
            _playHurtSoundMethod != null)
        {
            return true;
        }

        Type type = stats.GetType();

        if (_sfxProperty == null)
        {
            _sfxProperty =
                type.GetProperty(
                    "_sfx",
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Instance);
        }

        if (_sfxProperty == null)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold sound: " +
                "_sfx property not found.");

            return false;
        }

        _playerSfx =
            _sfxProperty.GetValue(stats);

        if (_playerSfx == null)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold sound: " +
                "_sfx is null.");

            return false;
        }

        _playHurtSoundMethod =
            _playerSfx.GetType()
                .GetMethod(
                    "PlayHurtSound",
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Instance,
                    null,
                    Type.EmptyTypes,
                    null);

        if (_playHurtSoundMethod == null)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold sound: " +
                "PlayHurtSound not found.");

            // Dropped so the next call retries the whole lookup, rather than keeping an object
            // with no usable method.
            _playerSfx = null;
            return false;
        }

        Console.WriteLine(
            "[SOTFConsumable] Cold sound: " +
            "PlayerSfx resolved.");

        return true;
    }
}
