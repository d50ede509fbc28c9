/*
 * BepInEx entry point for the IL2CPP game: Load binds the configuration entries and then applies
 * every Harmony patch class in the assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace SOTFConsumable;

[BepInPlugin(Guid, Name, Version)]
public sealed class Plugin : BasePlugin
{
    public const string Guid = "pl.openai.sotf.consumable";
    public const string Name = "SOTF Consumable Framework";
    public const string Version = "0.2.0";

    /// <summary>
    /// Read by the inventory interact patch to choose which item gets the custom consume; the
    /// default is 414.
    /// </summary>
    internal static ConfigEntry<int> TargetItemId;

    internal static ConfigEntry<bool> Enabled;

    internal static ConfigEntry<bool> ColdDamageEnabled;
    internal static ConfigEntry<float> ColdDamageAmount;
    internal static ConfigEntry<float> ColdDamageInterval;
    internal static ConfigEntry<float> ColdGracePeriod;

    /// <summary>
    /// Entries are bound before PatchAll so that no patch can run while a ConfigEntry field is
    /// still null.
    /// </summary>
    public override void Load()
    {
        Enabled =
            Config.Bind(
                "General",
                "Enabled",
                true,
                "Enables the consumable-item hook.");

        TargetItemId =
            Config.Bind(
                "General",
                "TargetItemId",
                414,
                "ID of the neutral consumable item.");

        // Uses the same key, Enabled, as the General section; entries are kept apart by section,
        // so these are separate settings.
        ColdDamageEnabled =
            Config.Bind(
                section:
                    "ColdDamage",
                key:
                    "Enabled",
                defaultValue:
                    true,
                description:
                    "Enables health damage while freezing.");

        ColdDamageAmount =
            Config.Bind(
                section:
                    "ColdDamage",
                key:
                    "Damage",
                defaultValue:
                    5f,
                description:
                    "Health damage applied per freezing tick.");

        ColdDamageInterval =
            Config.Bind(
                section:
                    "ColdDamage",
                key:
                    "DamageInterval",
                defaultValue:
                    5f,
                description:
                    "Seconds between freezing damage ticks.");

        ColdGracePeriod =
            Config.Bind(
                section:
                    "ColdDamage",
                key:
                    "GracePeriod",
                defaultValue:
                    10f,
                description:
                    "Seconds before freezing begins dealing damage.");

        // Log is the plugin's BepInEx logger, unlike the Console output used elsewhere.
        Log.LogInfo(
            $"{Name} {Version} loaded.");

        // PatchAll scans this assembly for [HarmonyPatch] classes and applies each one under the
        // plugin's id.
        new Harmony(Guid)
            .PatchAll();
    }
}
