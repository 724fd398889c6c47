// The example host: BepInEx's part, the game's load, a Chef playing, then standard input's lines as console commands.
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Cleaverang;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using Console = System.Console;

Host.Start();
var chef = Host.SpawnChef();
// Later lines read skillDefs[0] and projectilePrefabs[0] from this first loaded pack, so that pack
// must hold at least one of each.
var (body, primary, pack) = (chef.GetComponent<CharacterBody>(), chef.GetComponent<SkillLocator>().primary, ContentManager.allLoadedContentPacks[0]);
Console.WriteLine($"Chef primaries: {string.Join(", ", primary.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken)))}");
Console.WriteLine($"Menu icon {ModSettingsManager.icon.name}, sliders:");
// Every option's config is cast to SliderConfig, so an option of any other kind would throw here.
foreach (var slider in ModSettingsManager.options.Select(o => (SliderConfig)o.GetConfig()))
	Console.WriteLine($"  {slider.min}..{slider.max} {slider.FormatString} {slider.description.Replace('\n', ' ')}");

primary.SetBaseSkill(pack.skillDefs[0]);
(body.attackSpeed, body.master.inventory.currentEquipmentIndex) = (2, RoR2Content.Equipment.Saw.equipmentIndex);
var plain = Throw()[0];
Console.WriteLine($"Hit with the Saw equipment held: bleed {Host.Hit(chef, plain)}");
chef.GetComponent<ChefController>().YesChef();
Console.WriteLine($"Yes Chef: primary {primary.skillDef.name}");
var boosted = Throw();
Console.WriteLine($"Then primary {primary.skillDef.name}, Boosted buff {body.HasBuff(DLC2Content.Buffs.Boosted)}");
for (int tick = 1; tick <= 3; tick++)
{
	// Nothing else runs the projectiles' physics, so each fixed update is sent by hand. The plain
	// projectile gets the same ticks so the two can be compared.
	foreach (var projectile in boosted.Append(plain)) projectile.SendMessage("FixedUpdate");
	Console.WriteLine($"Fixed update {tick}: velocity boosted {boosted[0].GetComponent<Rigidbody>().velocity}, plain {plain.GetComponent<Rigidbody>().velocity}");
}
Console.WriteLine($"Boosted hits bleed: {string.Join(", ", boosted.Select(p => Host.Hit(chef, p)))}");

// Each line is trimmed and matched against ConCommand names, and a line that names no command does
// nothing. The loop ends at the end of input.
for (string line; (line = Console.ReadLine()) != null;) RoR2.Console.Submit(line);
Console.WriteLine($"Cooldown {pack.skillDefs[0].baseRechargeInterval}, proc coefficient {pack.projectilePrefabs[0].GetComponent<ProjectileDotZone>().overlapProcCoefficient}");

List<GameObject> Throw()
{
	var (fired, machine, seconds) = (ProjectileManager.instance.fired, chef.GetComponent<EntityStateMachine>(), 0f);
	fired.Clear();
	primary.ExecuteIfReady();
	// The machine is stepped until its state is a bare EntityState again, which is the main state
	// the stub's SetNextStateToMain creates, or until nine simulated seconds pass.
	for (; machine.state.GetType() != typeof(EntityStates.EntityState) && seconds < 9; seconds += Time.fixedDeltaTime) machine.FixedUpdate();
	Console.WriteLine($"Throw, back to main after {seconds:F2}s:");
	foreach (var p in fired) Console.WriteLine($"  {p.name} damage {p.GetComponent<ProjectileController>().damage:F2} towards {p.transform.forward}");
	// The list is copied because the next Throw clears fired.
	return [.. fired];
}

public static class Host
{
	public static Plugin plugin;

	public static void Start()
	{
		// This adds an empty entry under Risk of Options' GUID, so a lookup of that key in
		// PluginInfos finds it.
		Chainloader.PluginInfos["com.rune580.riskofoptions"] = new();
		plugin = new GameObject().AddComponent<Plugin>();
		plugin.Config = new ConfigFile("BepInEx/config/" + Plugin.ModGuid + ".cfg");
		plugin.Info = new() { Location = typeof(Plugin).Assembly.Location };
		// Awake runs before Load, so any handlers it adds to the game's load events are in place
		// when Load fires them.
		plugin.gameObject.SendMessage("Awake");
		RoR2Application.Load();
	}

	public static GameObject SpawnChef()
	{
		var chef = GameObject.Instantiate((GameObject)UnityEngine.AddressableAssets.Addressables.catalog["RoR2/DLC2/Chef/ChefBody.prefab"]);
		// The prefab's body has no master, and Hit reaches master.inventory through
		// ProcessHitEnemy.
		chef.GetComponent<CharacterBody>().master = new();
		return chef;
	}

	public static bool Hit(GameObject chef, GameObject projectile)
	{
		// Each call gets a fresh victim, so bleed from an earlier hit is never counted again.
		var victim = new GameObject().AddComponent<CharacterBody>();
		GlobalEventManager.instance.ProcessHitEnemy(new() { attacker = chef, inflictor = projectile }, victim.gameObject);
		return victim.HasBuff(RoR2Content.Buffs.Bleeding);
	}
}
