/*
 * Raises the local player's hydration by a percentage of its maximum. The maximum is derived from
 * the current hydration and the hydration factor. The new value is clamped between 0 and that
 * maximum, written with SetHydration, and the before and after values are logged. When the factor
 * is near zero the maximum cannot be derived, so the percentage is passed to the game's Hydrate
 * method instead.
 */
using System;

using UnityEngine;

namespace SOTFConsumable;

internal static class HydrationService
{
    internal static void AddPercent(
        float percent)
    {
        // Zero or negative percentages do nothing.
        if (percent <= 0f)
            return;

        try
        {
            PlayerStats stats =
                TheForest.Utils.LocalPlayer.Stats;

            if (stats == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Hydration: PlayerStats unavailable.");

                return;
            }

            Vitals vitals =
                stats._vitals;

            if (vitals == null)
            {
                Console.WriteLine(
                    "[SOTFConsumable] Hydration: Vitals unavailable.");

                return;
            }

            float oldHydration =
                vitals.GetHydration();

            float hydrationFactor =
                vitals.GetHydrationFactor();

            float maxHydration;

            // The factor is treated as hydration divided by its maximum, so the maximum is
            // hydration divided by the factor; for example, 30 with a factor of 0.5 gives 60. The
            // 0.0001 floor avoids dividing by zero or by a tiny number.
            if (hydrationFactor > 0.0001f)
            {
                maxHydration =
                    oldHydration / hydrationFactor;
            }
            else
            {
                Console.WriteLine(
                    "[SOTFConsumable] Hydration factor too low for max calculation. Using native Hydrate fallback.");

                vitals.Hydrate(
                    percent,
                    false);

                Console.WriteLine(
                    "[SOTFConsumable] " +
                    "HYDRATION APPLIED | " +
                    $"fallbackAmount={percent:F1} | " +
                    $"newHydration={vitals.GetHydration():F3} | " +
                    $"newFactor={vitals.GetHydrationFactor():F3}");

                return;
            }

            // Continuing the example, 25 percent of 60 adds 15 and gives 45; the clamp caps a
            // result such as 30 plus 40 at 60.
            float hydrationIncrease =
                maxHydration *
                (percent / 100f);

            float newHydration =
                Mathf.Clamp(
                    oldHydration + hydrationIncrease,
                    0f,
                    maxHydration);

            vitals.SetHydration(
                newHydration);

            // Read back after the write so the log shows what the game actually stored.
            float finalHydration =
                vitals.GetHydration();

            float finalFactor =
                vitals.GetHydrationFactor();

            Console.WriteLine(
                "[SOTFConsumable] " +
                "HYDRATION APPLIED | " +
                $"percent={percent:F1}% | " +
                $"hydration={oldHydration:F3}->{finalHydration:F3} | " +
                $"factor={hydrationFactor:F3}->{finalFactor:F3} | " +
                $"max={maxHydration:F3}");
        }
        catch (Exception e)
        {
            Console.WriteLine(
                "[SOTFConsumable] Hydration error: " +
                e);
        }
    }
}
