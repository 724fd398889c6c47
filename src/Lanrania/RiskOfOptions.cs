/*
 * Registers config entries with the Risk of Options in-game settings menu and sets the add-on's
 * menu icon. Callers check enabled first. Methods that touch Risk of Options types are kept from
 * inlining, so those types are only resolved when such a method actually runs. AddOption picks a
 * widget from the entry's setting type, while the slider helpers take explicit bounds; all build
 * descriptions through DescWithDefault.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using UnityEngine;

namespace Lanrania;
internal static class RiskofOptions
{
    internal const string RooGuid = "com.rune580.riskofoptions";
    /// <summary>
    /// True only when BepInEx has loaded a plugin with this GUID; it is rechecked on every read.
    /// </summary>
    internal static bool enabled => Chainloader.PluginInfos.ContainsKey(RooGuid);
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetSprite(Sprite sprite) => ModSettingsManager.SetModIcon(sprite);

    internal static void SetSpriteDefaultIcon()
    {
        // Any read or decode failure is logged rather than thrown, so the caller carries on.
        try
        {
            // icon.png is looked up beside this plugin's own assembly file.
            string assemblyDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
            // The 256x256 size is a placeholder; LoadImage resizes the texture to the image's real
            // dimensions.
            Texture2D tex = new Texture2D(256, 256);
            if (tex.LoadImage(File.ReadAllBytes(Path.Combine(assemblyDir, "icon.png"))))
            { // `true` if successfully loaded
                ModSettingsManager.SetModIcon(Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
            }
            else
            {
                log.error("Failed to load icon.png");
            }
        }
        catch (Exception ex)
        {
            log.error($"Failed to load icon.png\n{ex}");
        }
    }

    internal static void AddOption(ConfigEntryBase entry)
    {
        // Registers with empty category and name and no restart flag.
        AddOption(entry, string.Empty, string.Empty, false);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AddOption(ConfigEntryBase entry, string categoryName = "", string name = "", bool restartRequired = false)
    {
        var entryType = entry.SettingType;
        // A float with an AcceptableValueRange becomes a slider bounded by that range, and any
        // other float becomes a number field, both shown to two decimals. Strings get a
        // single-line box, and bool, int, Color, KeyboardShortcut and enum entries get matching
        // widgets. Every other type yields null.
        var baseOption = entryType == typeof(float) ? entry.Description.AcceptableValues is AcceptableValueRange<float> range ? new SliderOption((ConfigEntry<float>)entry, new SliderConfig()
        {
            min = range.MinValue,
            max = range.MaxValue,
            FormatString = "{0:f2}",
            description = entry.DescWithDefault("{0:f2}"),
        }) : new FloatFieldOption((ConfigEntry<float>)entry, new FloatFieldConfig()
        {
            FormatString = "{0:f2}",
            description = entry.DescWithDefault("{0:f2}"),
        }) : entryType == typeof(string) ? new StringInputFieldOption((ConfigEntry<string>)entry, new InputFieldConfig()
        {
            submitOn = InputFieldConfig.SubmitEnum.OnExitOrSubmit,
            lineType = TMPro.TMP_InputField.LineType.SingleLine,
        }) : entryType == typeof(bool) ? new CheckBoxOption((ConfigEntry<bool>)entry, new CheckBoxConfig()) :
            entryType == typeof(int) ? new IntFieldOption((ConfigEntry<int>)entry, new IntFieldConfig()) :
            entryType == typeof(Color) ? new ColorOption((ConfigEntry<Color>)entry, new ColorOptionConfig()) :
            entryType == typeof(KeyboardShortcut) ? new KeyBindOption((ConfigEntry<KeyboardShortcut>)entry, new KeyBindConfig()) :
            entryType.IsEnum ? new ChoiceOption(entry, new ChoiceConfig()) :
            null as BaseOption;
        // Unsupported setting types are skipped without a log entry.
        if (baseOption is null) return;
        var baseOptionConfig = baseOption.GetConfig();
        baseOptionConfig.category = categoryName;
        baseOptionConfig.name = name;
        baseOptionConfig.restartRequired = restartRequired;
        // Only the float widgets set a description above, so other types get the unformatted
        // default here; a bool defaulting to true ends with [Default: True].
        if (baseOptionConfig.description == "")
        {
            baseOptionConfig.description = entry.DescWithDefault();
        }

        try
        {
            // Errors are logged, not rethrown, so the caller's remaining registrations still run.
            ModSettingsManager.AddOption(baseOption);
        }
        catch (Exception ex)
        {
            log.error($"AddOption {entry.Definition} failed\n{ex}");
        }
    }

    /// <summary>
    /// Bounds come from the caller, not from the entry's AcceptableValues. For example, bleedChance
    /// is registered with 0..100 and "{0:f0}", so its default shows as 40.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AddOption(ConfigEntry<float> entry, float min, float max, string format = "{0:f2}", string categoryName = "") =>
        ModSettingsManager.AddOption(new SliderOption(entry, new SliderConfig
        {
            min = min,
            max = max,
            FormatString = format,
            description = entry.DescWithDefault(format),
            category = categoryName
        }));

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AddIntSlider(ConfigEntry<int> entry, int min, int max, string categoryName = "") => ModSettingsManager.AddOption(new IntSliderOption(entry, new IntSliderConfig
    {
        min = min,
        max = max,
        description = entry.DescWithDefault(),
        category = categoryName
    }));

    /// <summary>
    /// Appends the formatted default on a new line; damage with "{0:f2}" gives "Damage multiplier
    /// of hits\n[Default: 0.80]".
    /// </summary>
    private static string DescWithDefault(this ConfigEntryBase entry, string format = "{0}") => $"{entry.Description.Description}\n[Default: {string.Format(format, entry.DefaultValue)}]";
}
