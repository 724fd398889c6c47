// Stand-in for BepInEx, the plug-in loader, with a working config file of "[Section]" and "Key = value" lines.
using System.Globalization;
using BepInEx.Configuration;

namespace BepInEx
{
	public class BaseUnityPlugin : UnityEngine.MonoBehaviour { public ConfigFile Config; public PluginInfo Info; }
	public class PluginInfo { public string Location; }
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute;

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader { public static Dictionary<string, PluginInfo> PluginInfos = new(); }
}

namespace BepInEx.Configuration
{
	public record ConfigDefinition(string Section, string Key);
	public struct KeyboardShortcut;
	public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

	public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
	{
		public T MinValue = minValue, MaxValue = maxValue;
		/// <summary>
		/// Here a range with min above max is accepted, whereas BepInEx's AcceptableValueRange
		/// constructor throws in that case.
		/// </summary>
		public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
	}

	public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
	{
		public string Description = description;
		public AcceptableValueBase AcceptableValues = acceptableValues;
	}

	public abstract class ConfigEntryBase(ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
	{
		public ConfigDefinition Definition = definition;
		public Type SettingType = settingType;
		public object DefaultValue = defaultValue;
		public ConfigDescription Description = description;
		public abstract object BoxedValue { get; set; }
		internal string Text
		{
			get => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
			set => BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
		}
	}

	public class ConfigEntry<T>(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
		: ConfigEntryBase(definition, typeof(T), defaultValue, description)
	{
		T value = defaultValue;
		public event EventHandler SettingChanged;
		public override object BoxedValue { get => Value; set => Value = (T)value; }

		public T Value
		{
			get => value;
			set
			{
				// SettingChanged fires and the file is saved on every set, even when the value
				// does not change. BepInEx returns early, with no event, when the new value equals
				// the current one.
				this.value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
				SettingChanged?.Invoke(this, EventArgs.Empty);
				file.Save();
			}
		}
	}

	public class ConfigFile(string path)
	{
		readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new();
		readonly Dictionary<ConfigDefinition, string> unbound = Read(path);
		public void Clear() => entries.Clear();
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

		// The file's value when a key is first bound, else the default.
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
		{
			var definition = new ConfigDefinition(section, key);
			if (entries.TryGetValue(definition, out var bound)) return (ConfigEntry<T>)bound;
			var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
			entries[definition] = entry;
			if (unbound.Remove(definition, out var text)) entry.Text = text;
			Save();
			return entry;
		}

		public void Reload()
		{
			foreach (var (definition, text) in Read(path))
				if (entries.TryGetValue(definition, out var entry)) entry.Text = text;
		}

		internal void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllLines(path, entries.Values.GroupBy(e => e.Definition.Section).SelectMany(section =>
				section.Select(e => $"\n## {e.Description.Description}\n{e.Definition.Key} = {e.Text}").Prepend($"[{section.Key}]")));
		}

		static Dictionary<ConfigDefinition, string> Read(string path)
		{
			var (values, section) = (new Dictionary<ConfigDefinition, string>(), "");
			foreach (var line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : [])
				if (line.StartsWith('[')) section = line[1..^1];
				else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value]) values[new(section, key.Trim())] = value.Trim();
			return values;
		}
	}
}
