/*
 * Plays a front hit reaction on cold damage in two independent ways. First it invokes the game's
 * PlayHitReact(int) on PlayerStats by reflection with 0. Then it sets hitDirection to 0 and fires
 * knockBackTrigger on the animator named "PlayerAnimator" under the "LocalPlayer" GameObject. Both
 * the method and the animator are cached after the first successful lookup. A failure in the
 * native call is caught on its own, so the animator path still runs.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace SOTFConsumable;

internal static class ColdHitReaction
{
    private static Animator? _playerAnimator;
    private static MethodInfo? _playHitReactMethod;

    internal static void Play(PlayerStats stats)
    {
        if (stats == null)
            return;

        try
        {
            TryPlayNativeHitReaction(stats);

            Animator? animator = ResolvePlayerAnimator();

            if (animator != null)
            {
                animator.SetInteger(
                    "hitDirection",
                    0);

                // The trigger is reset first so it is set again from a cleared state, even if an
                // earlier one has not been consumed yet.
                animator.ResetTrigger(
                    "knockBackTrigger");

                animator.SetTrigger(
                    "knockBackTrigger");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] Cold reaction error: " +
                ex);
        }
    }

    private static void TryPlayNativeHitReaction(
        PlayerStats stats)
    {
        try
        {
            // A failed lookup leaves this null, so the search and the "not found" log repeat on
            // each hit.
            if (_playHitReactMethod == null)
            {
                _playHitReactMethod =
                    stats.GetType()
                        .GetMethod(
                            "PlayHitReact",
                            BindingFlags.Public |
                            BindingFlags.NonPublic |
                            BindingFlags.Instance,
                            null,
                            new[] { typeof(int) },
                            null);
            }

            if (_playHitReactMethod == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] PlayHitReact not found.");

                return;
            }

            // Native front hit reaction.
            _playHitReactMethod.Invoke(
                stats,
                new object[] { 0 });

            Console.WriteLine(
                "[SOTFConsumable] Native PlayHitReact(0) fired.");
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                "[SOTFConsumable] PlayHitReact error: " +
                ex);
        }
    }

    private static Animator? ResolvePlayerAnimator()
    {
        if (_playerAnimator != null)
            return _playerAnimator;

        // If no LocalPlayer object is found, the miss is not cached and the search is retried on
        // the next hit.
        GameObject? localPlayer =
            GameObject.Find("LocalPlayer");

        if (localPlayer == null)
            return null;

        Animator[] animators =
            localPlayer
                .GetComponentsInChildren<Animator>(
                    true);

        // Only the first child whose GameObject is named "PlayerAnimator" is taken. Passing true
        // above includes inactive children in the search.
        foreach (Animator animator in animators)
        {
            if (animator == null)
                continue;

            if (animator.gameObject.name !=
                "PlayerAnimator")
            {
                continue;
            }

            _playerAnimator = animator;

            Console.WriteLine(
                "[SOTFConsumable] Cold reaction: " +
                "PlayerAnimator resolved.");

            return _playerAnimator;
        }

        return null;
    }
}
