/*
 * Runs the example host's program once in a new temporary folder with empty input and keeps
 * everything it printed, so most tests only search that captured text. Other tests keep driving
 * the plug-in the host started, through its static Config and Content. The tests share that state,
 * the config files in the current folder, the RiskOfOptions option list and the Chainloader
 * plug-in list. Several tests therefore set the values they change back at their end.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Cleaverang;
using Lanrania;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using Config = Cleaverang.Config;

// The example host's output, run once in a new folder; the tests go on with the plug-in it started.
public class Tests
{
	/// <summary>
	/// An explicit static constructor makes the field below initialize only when the class is first
	/// used, so the host runs once per test run, right before the first test.
	/// </summary>
	static Tests() { }
	static readonly string output = Output(() =>
	{
		// A new current directory makes relative paths such as the config path and test.cfg start
		// empty.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		// Empty input makes any console read by the host return end of input instead of waiting.
		System.Console.SetIn(new StringReader(""));
		// The entry point gets one argument, an empty string array, as a Main(string[]) method
		// expects.
		typeof(Host).Assembly.EntryPoint.Invoke(null, [Array.Empty<string>()]);
	});
	const string configPath = "BepInEx/config/lanrania.Cleaverang.cfg";

	static string Output(Action action)
	{
		var (text, stdout) = (new StringWriter(), System.Console.Out);
		System.Console.SetOut(text);
		action();
		System.Console.SetOut(stdout);
		return text.ToString();
	}

	/// <summary>
	/// The finally step binds the config back to the host plug-in's own file even when the check
	/// fails, so later tests see it.
	/// </summary>
	static void WithConfig(string text, Action check)
	{
		File.WriteAllText("test.cfg", text);
		try { Config.DoConfig(new ConfigFile("test.cfg")); check(); }
		finally { Config.DoConfig(Host.plugin.Config); }
	}

	/// <summary>
	/// Uses a fresh chef holding the given equipment index and returns the host's hit result for
	/// the projectile fired last.
	/// </summary>
	static bool Hit(GameObject prefab, int equipment)
	{
		var chef = Host.SpawnChef();
		chef.GetComponent<CharacterBody>().master.inventory.currentEquipmentIndex = equipment;
		ProjectileManager.instance.FireProjectile(new() { projectilePrefab = prefab });
		return Host.Hit(chef, ProjectileManager.instance.fired[^1]);
	}

	[Fact]
	public void StartBindsTheConfigAndLoadsTheContent()
	{
		Assert.Contains("Damage = 0.8", File.ReadAllText(configPath));
		Assert.Contains("Chef primaries: Dice, Cleaverang", output);
	}

	[Fact]
	public void ConfigOfAnotherVersionResetsWhileCurrentKeepsWithinBounds()
	{
		// The same Damage = 3 is dropped under version 1.0.5 (default 0.8 is expected) but kept
		// under 1.0.6, where Bleed Chance 250 is expected to be limited to 100.
		WithConfig("[]\nConfig Version = 1.0.5\n[Stats]\nDamage = 3", () => Assert.Equal(0.8f, Config.damage.Value));
		WithConfig("[]\nConfig Version = 1.0.6\n[Stats]\nDamage = 3\nBleed Chance = 250", () => Assert.Equal((3f, 100f), (Config.damage.Value, Config.bleedChance.Value)));
	}

	[Fact]
	public void MenuHasFiveSlidersOnlyWithRiskOfOptions()
	{
		Assert.Contains("icon CleaverangIcon, sliders:\n  0..1.5 {0:f2} Damage multiplier of hits [Default: 0.80]\n  0..100 {0:f0} Bleed", output);
		Assert.Contains("Interval between attacks [Default: 0.50]\nThrow", output);
		// With RiskOfOptions gone from the plug-in list, rebinding must add no options; the entry
		// is put back afterwards.
		Chainloader.PluginInfos.Remove(RiskofOptions.RooGuid, out var info);
		ModSettingsManager.options.Clear();
		WithConfig("", () => Assert.Empty(ModSettingsManager.options));
		Chainloader.PluginInfos[RiskofOptions.RooGuid] = info;
	}

	[Fact]
	public void CooldownAndProcCoefficientReachSkillsAndProjectiles()
	{
		(Config.cooldown.Value, Config.procCoef.Value) = (3, 0.5f);
		// Setting the entries alone is expected to update the skill and the projectile, with no
		// reload step.
		Assert.Equal((3f, 0.5f), (Content.cBoostedSkillDef.baseRechargeInterval, Content.cleaverangBoostedPrefab.GetComponent<ProjectileDotZone>().overlapProcCoefficient));
		(Config.cooldown.Value, Config.procCoef.Value) = (2.25f, 1);
	}

	[Fact]
	public void ReloadCommandRereadsTheFile()
	{
		// Only the file on disk changes here, so a cooldown of 4 can come only from the console
		// command rereading it.
		File.WriteAllText(configPath, File.ReadAllText(configPath).Replace("Cooldown = 2.25", "Cooldown = 4"));
		Assert.Contains("Cleaverang config reloaded", Output(() => RoR2.Console.Submit("cleaverang_reloadconfig")));
		Assert.Equal(4, Content.cSkillDef.baseRechargeInterval);
		Config.cooldown.Value = 2.25f;
	}

	[Fact]
	public void ContentMakesARedGhostAndASkillThatThrows()
	{
		var material = Content.cleaverangBoostedPrefab.GetComponent<ProjectileController>().ghostPrefab.GetComponent<MeshRenderer>().material;
		Assert.Equal(("matSawmerangRed", "texSawmerangRedDiffuse", typeof(ThrowCleaverang)), (material.name, material.mainTexture.name, Content.cSkillDef.activationState.stateType));
	}

	[Fact]
	public void LanguageFolderGivesTheSkillName() => Assert.Equal("Boosted Cleaverang", Language.GetString(Content.cBoostedSkillDef.skillNameToken));

	[Fact]
	public void ThrowFiresOneCleaverangForTheIntervalOverAttackSpeed() =>
		Assert.Contains("Throw, back to main after 0.26s:\n  CleaverangProjectile(Clone) damage 9.60 towards (0.00, 0.00, 1.00)\nHit", output);

	[Fact]
	public void BoostedThrowUsesTheBuffAndFiresFiveApart()
	{
		// 0.26 and 0.97 are sin 15° and cos 15°, so the boosted cleavers fly 15 degrees to the
		// right, up and to the left of forward.
		Assert.Contains("(0.26, 0.00, 0.97)\n  CleaverangBoostedProjectile(Clone) damage 9.60 towards (0.00, 0.26, 0.97)\n  CleaverangBoostedProjectile(Clone) damage 9.60 towards (-0.26", output);
		Assert.Contains("Then primary CleaverangSkillDef, Boosted buff False", output);
	}

	[Fact]
	public void YesChefBoostsCleaverangAndLeavesOtherPrimariesToTheGame()
	{
		Assert.Contains("Yes Chef: primary CleaverangBoostedSkillDef", output);
		var diceChef = Host.SpawnChef();
		diceChef.GetComponent<ChefController>().YesChef();
		Assert.Equal("ChefDiceBoosted", diceChef.GetComponent<SkillLocator>().primary.skillDef.name);
	}

	[Fact]
	public void CleaverangsBleedByBleedChanceNotByTheSawRule()
	{
		var (saw, index) = ((GameObject)UnityEngine.AddressableAssets.Addressables.catalog["RoR2/Base/Saw/Sawmerang.prefab"], RoR2Content.Equipment.Saw.equipmentIndex);
		Config.bleedChance.Value = 0;
		// With chance 0, only the saw bleeds under Saw equipment; with chance 100, a boosted
		// cleaver bleeds even with no equipment (-1).
		Assert.Equal((true, false, false), (Hit(saw, index), Hit(Content.cleaverangPrefab, index), Hit(Content.cleaverangBoostedPrefab, index)));
		Config.bleedChance.Value = 100;
		Assert.True(Hit(Content.cleaverangBoostedPrefab, -1));
		Config.bleedChance.Value = 40;
	}

	[Fact]
	public void BoostedCleaverangKeepsTravelSpeedAlongItsFacingWhilePlainSlows() =>
		Assert.Contains("Fixed update 3: velocity boosted (0.00, 0.00, 60.00), plain (0.00, 0.00, 54.00)", output);

	[Fact]
	public void RiskOfOptionsHelpersPickWidgetsByTypeAndLoadTheIcon()
	{
		var file = new ConfigFile("helpers.cfg");
		ModSettingsManager.options.Clear();
		// Four entries are added but three options are expected: float gives a field, bool a
		// checkbox, double nothing, and the int slider comes from the next line.
		foreach (var entry in new ConfigEntryBase[] { file.Bind("", "a", 1f, ""), file.Bind("", "b", true, "d"), file.Bind("", "c", 1.0, "") }) RiskofOptions.AddOption(entry);
		RiskofOptions.AddIntSlider(file.Bind("", "d", 3, ""), 0, 5);
		Assert.Equal([typeof(FloatFieldOption), typeof(CheckBoxOption), typeof(IntSliderOption)], ModSettingsManager.options.Select(o => o.GetType()));
		// The helper appends the default value to the description.
		Assert.Equal("d\n[Default: True]", ModSettingsManager.options[1].GetConfig().description);
		// The icon sits next to the plug-in assembly; 256 is read from its PNG header, and moving
		// the file away must print the failure before the finally step puts it back.
		var png = Path.GetDirectoryName(typeof(Plugin).Assembly.Location) + "/icon.png";
		RiskofOptions.SetSpriteDefaultIcon();
		Assert.Equal(256, ModSettingsManager.icon.texture.height);
		File.Move(png, "icon.png");
		try { Assert.Contains("Failed to load icon.png", Output(RiskofOptions.SetSpriteDefaultIcon)); }
		finally { File.Move("icon.png", png); }
	}
}
