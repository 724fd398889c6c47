// Stand-in for Risk of Options, the settings menu mod: it keeps the options and icon handed to it.
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
	public static class ModSettingsManager
	{
		public static List<BaseOption> options = new();
		public static Sprite icon;
		public static void AddOption(BaseOption option) => options.Add(option);
		public static void SetModIcon(Sprite sprite) => icon = sprite;
	}
}

namespace RiskOfOptions.OptionConfigs
{
	public class BaseOptionConfig { public string category = "", name = "", description = ""; public bool restartRequired; }
	public class SliderConfig : BaseOptionConfig { public float min, max; public string FormatString; }
	public class FloatFieldConfig : BaseOptionConfig { public string FormatString; }
	public class IntSliderConfig : BaseOptionConfig { public int min, max; }
	public class InputFieldConfig : BaseOptionConfig
	{
		public enum SubmitEnum { OnExitOrSubmit }
		public SubmitEnum submitOn;
		public TMPro.TMP_InputField.LineType lineType;
	}

	public class CheckBoxConfig : BaseOptionConfig;
	public class IntFieldConfig : BaseOptionConfig;
	public class ColorOptionConfig : BaseOptionConfig;
	public class KeyBindConfig : BaseOptionConfig;
	public class ChoiceConfig : BaseOptionConfig;
}

namespace RiskOfOptions.Options
{
	public abstract class BaseOption(BaseOptionConfig config) { public BaseOptionConfig GetConfig() => config; }

	/// <summary>
	/// The entry is ignored here, as it is in each option below, so nothing can change it from a
	/// menu. In Risk of Options the option shows and sets its ConfigEntry.
	/// </summary>
	public class SliderOption(ConfigEntry<float> entry, SliderConfig config) : BaseOption(config);
	public class FloatFieldOption(ConfigEntry<float> entry, FloatFieldConfig config) : BaseOption(config);
	public class StringInputFieldOption(ConfigEntry<string> entry, InputFieldConfig config) : BaseOption(config);
	public class CheckBoxOption(ConfigEntry<bool> entry, CheckBoxConfig config) : BaseOption(config);
	public class IntFieldOption(ConfigEntry<int> entry, IntFieldConfig config) : BaseOption(config);
	public class IntSliderOption(ConfigEntry<int> entry, IntSliderConfig config) : BaseOption(config);
	public class ColorOption(ConfigEntry<Color> entry, ColorOptionConfig config) : BaseOption(config);
	public class KeyBindOption(ConfigEntry<KeyboardShortcut> entry, KeyBindConfig config) : BaseOption(config);
	public class ChoiceOption(ConfigEntryBase entry, ChoiceConfig config) : BaseOption(config);
}
