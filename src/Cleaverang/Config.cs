/*
 * Binds five combat settings in the Stats section plus a version entry. When the stored version
 * isn't Plugin.Version, it clears and rebinds every entry. It then registers menu sliders if Risk of
 * Options is loaded. DoConfig must run before DoRiskOfOptions or the reload command, because both
 * use the static entries it fills.
 */
using BepInEx.Configuration;
using Lanrania;
using RoR2;
using System;
using UnityEngine;

namespace Cleaverang;

internal class Config
{
    static ConfigFile configFile;

    static ConfigEntry<string> version;

    internal static ConfigEntry<float> damage;
    internal static ConfigEntry<float> bleedChance;
    internal static ConfigEntry<float> procCoef;
    internal static ConfigEntry<float> cooldown;
    internal static ConfigEntry<float> interval;
    internal static void DoConfig(ConfigFile bepConfigFile)
    {
        configFile = bepConfigFile;
        damage = configFile.Bind("Stats", "Damage", 0.8f, "Damage multiplier of hits");
        bleedChance = configFile.Bind("Stats", "Bleed Chance", 40f, new ConfigDescription("Bleed chance of boosted (from Yes Chef) Cleaverangs", new AcceptableValueRange<float>(0, 100)));
        procCoef = configFile.Bind("Stats", "Proc Coefficient", 1f, "Proc coefficient of the repeated hits");
        cooldown = configFile.Bind("Stats", "Cooldown", 2.25f, "Cooldown of Cleaverang. For reference vanilla Dice cooldown is 1.75s");
        interval = configFile.Bind("Stats", "Attack Interval", 0.5f, "Interval between attacks");
        version = configFile.Bind("", "Config Version", Plugin.Version, "Config version, if this is different from current version, resets config");
        // Recursion stops once the rebound version entry reads Plugin.Version. Returning here leaves
        // menu registration to the inner call, so options are added only once.
        if (version.Value != Plugin.Version)
        {
            configFile.Clear();
            DoConfig(configFile);
            return;
        }
        if (RiskofOptions.enabled)
            DoRiskOfOptions();
    }
    internal static void DoRiskOfOptions()
    {
        // These bounds exist only in the menu slider; apart from bleedChance, values edited in the
        // file are not range-checked.
        RiskofOptions.AddOption(damage, 0, 1.5f);
        RiskofOptions.AddOption(bleedChance, 0, 100, "{0:f0}");
        RiskofOptions.AddOption(procCoef, 0, 2);
        RiskofOptions.AddOption(cooldown, 0.5f, 6f);
        RiskofOptions.AddOption(interval, 0, 1.5f);
    }

    [ConCommand(commandName = "cleaverang_reloadconfig", flags = ConVarFlags.None, helpText = "Reloads the config file")]
    private static void ReloadConfig(ConCommandArgs args)
    {
        // Rereads the file into the already-bound entries; the version check is not rerun.
        configFile.Reload();
        Debug.Log("Cleaverang config reloaded");
    }
}
