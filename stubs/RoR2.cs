// Stand-in for the game (RoR2, EntityStates, HG): what the mod touches, its assets, content load, language and console.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace RoR2
{
	public class BuffDef : ScriptableObject;
	public class EquipmentDef : ScriptableObject { public int equipmentIndex; }
	public class Inventory { public int currentEquipmentIndex = -1; }
	public class CharacterMaster { public Inventory inventory = new(); }
	/// <summary>
	/// This returns whichever GenericSkill comes first on the object. In the game, primary is a
	/// field assigned to a particular skill.
	/// </summary>
	public class SkillLocator : MonoBehaviour { public GenericSkill primary => GetComponent<GenericSkill>(); }
	public class SkillStateOverrideData { public SkillDef primarySkillOverride; }
	public class DamageInfo { public GameObject attacker, inflictor; }
	public enum SkillSlot { Primary }
	public enum ConVarFlags { None }
	public struct ConCommandArgs;
	public class ConCommandAttribute : Attribute { public string commandName, helpText; public ConVarFlags flags; }
	public static class ViewablesCatalog { public record Node(string name, bool isFolder, Node parent); }
	public static class EffectManager { public static void SimpleMuzzleFlash(GameObject effect, GameObject obj, string muzzle, bool transmit) { } }
	public static class DLC2Content { public static class Buffs { public static BuffDef Boosted = new(), boostedFireEffect = new(); } }

	public static class RoR2Content
	{
		public static class Equipment { public static EquipmentDef Saw = new(); }
		public static class Buffs { public static BuffDef Bleeding = new(); }
	}

	public static class Util
	{
		/// <summary>
		/// This plays no sound, unlike the game.
		/// </summary>
		public static void PlaySound(string sound, GameObject gameObject) { }
		/// <summary>
		/// The master is ignored here, whereas the game's CheckRoll also takes the master's luck
		/// into account.
		/// </summary>
		public static bool CheckRoll(float percentChance, CharacterMaster master) => UnityEngine.Random.value * 100 < percentChance;
		public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => Quaternion.LookRotation(forward);
	}

	public class CharacterBody : MonoBehaviour
	{
		public float damage = 12, crit = 1, attackSpeed = 1;
		public CharacterMaster master;
		public Transform aimOriginTransform => transform;
		public List<BuffDef> buffs = new();
		public bool HasBuff(BuffDef buff) => buffs.Contains(buff);
		public void AddBuff(BuffDef buff) => buffs.Add(buff);
		public void RemoveBuff(BuffDef buff) => buffs.Remove(buff);
	}

	public class GenericSkill : MonoBehaviour
	{
		public SkillFamily skillFamily;
		public SkillDef baseSkill, skillDef;
		public void SetBaseSkill(SkillDef def) => baseSkill = skillDef = def;
		/// <summary>
		/// This always switches state, with no check of stock, cooldown or interrupt priority, all
		/// of which the game's ExecuteIfReady applies.
		/// </summary>
		public void ExecuteIfReady() => GetComponent<EntityStateMachine>().SetState((EntityState)Activator.CreateInstance(skillDef.activationState.stateType));
	}

	public class ChefController : MonoBehaviour
	{
		public SkillLocator skillLocator => GetComponent<SkillLocator>();
		public SkillDef boostedDiceDef;
		public bool yesChefHeatActive;
		public void SetYesChefState(bool active) => yesChefHeatActive = active;
		public void ClearSkillOverrides() => skillLocator.primary.skillDef = skillLocator.primary.baseSkill;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool OverrideYesChefSkillBySlot(SkillSlot slot, SkillStateOverrideData skillOverrideData) => skillOverrideData.primarySkillOverride = boostedDiceDef;

		public void YesChef()
		{
			SetYesChefState(true);
			GetComponent<CharacterBody>().buffs.AddRange([DLC2Content.Buffs.Boosted, DLC2Content.Buffs.boostedFireEffect]);
			var data = new SkillStateOverrideData();
			if (OverrideYesChefSkillBySlot(SkillSlot.Primary, data)) skillLocator.primary.skillDef = data.primarySkillOverride;
		}
	}

	public class EntityStateMachine : MonoBehaviour
	{
		public EntityState state = new();
		EntityState nextState;
		public void SetNextStateToMain() => nextState = new();

		public void SetState(EntityState newState)
		{
			state.OnExit();
			(state = newState).outer = this;
			newState.OnEnter();
		}

		public void FixedUpdate()
		{
			state.FixedUpdate();
			if (nextState != null) SetState(nextState);
			nextState = null;
		}
	}

	public class GlobalEventManager
	{
		public static GlobalEventManager instance = new();

		// The saw rule: a boomerang's hit bleeds while its thrower holds the Saw equipment.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ProcessHitEnemy(DamageInfo damageInfo, GameObject victim)
		{
			CharacterMaster master = damageInfo.attacker.GetComponent<CharacterBody>().master;
			BoomerangProjectile boomerang = damageInfo.inflictor.GetComponent<BoomerangProjectile>();
			if (!boomerang) return;
			int sawBleed = 0;
			if (master.inventory.currentEquipmentIndex == RoR2Content.Equipment.Saw.equipmentIndex) sawBleed = 1;
			for (int i = 0; i < sawBleed; i++) victim.GetComponent<CharacterBody>().AddBuff(RoR2Content.Buffs.Bleeding);
		}
	}

	public static class Console
	{
		public static void Submit(string line) => AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "stubs"))
			.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
			.FirstOrDefault(m => m.GetCustomAttribute<ConCommandAttribute>()?.commandName == line.Trim())?.Invoke(null, [new ConCommandArgs()]);
	}

	public static class Language
	{
		public static event Action<List<string>> collectLanguageRootFolders;
		static readonly Dictionary<string, string> strings = new() { ["CHEF_PRIMARY_NAME"] = "Dice" };
		public static string GetString(string token) => strings.GetValueOrDefault(token, token);

		public static void Init()
		{
			var folders = new List<string>();
			collectLanguageRootFolders?.Invoke(folders);
			foreach (var file in folders.SelectMany(f => Directory.GetFiles(f + "/en", "*.json")))
				foreach (var (token, text) in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))) strings[token] = text;
		}
	}

	public static class RoR2Application
	{
		public static event Action onLoad;

		public static void Load()
		{
			var ghost = new GameObject();
			ghost.AddComponent<MeshRenderer>().material = new() { name = "matSawmerang" };
			var saw = new GameObject();
			var sawController = saw.AddComponent<ProjectileController>();
			(sawController.flightSoundLoop, sawController.ghostPrefabAddress) = (new(), new("RoR2/Base/Saw/SawmerangGhost.prefab"));
			(saw.AddComponent<BoomerangProjectile>().impactSpark, saw.AddComponent<ProjectileDotZone>().impactEffect) = (new(), new());
			saw.AddComponent<ProjectileOverlapAttack>().impactEffect = new();
			saw.AddComponent<Rigidbody>();

			var chef = new GameObject();
			chef.AddComponent<CharacterBody>();
			chef.AddComponent<EntityStateMachine>();
			chef.AddComponent<SkillLocator>();
			chef.AddComponent<ChefController>().boostedDiceDef = new() { name = "ChefDiceBoosted" };
			var primary = chef.AddComponent<GenericSkill>();
			primary.SetBaseSkill(new() { skillNameToken = "CHEF_PRIMARY_NAME" });
			primary.skillFamily = new() { variants = [new() { skillDef = primary.skillDef }] };

			Addressables.catalog = new()
			{
				["RoR2/Base/Saw/Sawmerang.prefab"] = saw,
				["RoR2/Base/Saw/SawmerangGhost.prefab"] = ghost,
				["RoR2/DLC2/Chef/MuzzleflashChefDiceReturn.prefab"] = new GameObject(),
				["RoR2/DLC2/Chef/Buffs/bdCookingChopped.asset"] = new BuffDef { name = "bdCookingChopped" },
				["RoR2/DLC2/Chef/ChefBody.prefab"] = chef,
			};
			ContentManager.LoadContent();
			Language.Init();
			onLoad?.Invoke();
		}
	}
}

namespace RoR2.Networking { static class NetworkManagerSystem; }

namespace RoR2.Skills
{
	public class SkillDef : ScriptableObject
	{
		public float baseRechargeInterval;
		public SerializableEntityStateType activationState;
		public string skillNameToken, skillDescriptionToken;
	}

	public class SkillFamily : ScriptableObject
	{
		public Variant[] variants;
		public struct Variant { public SkillDef skillDef; public ViewablesCatalog.Node viewableNode; }
	}
}

namespace RoR2.Projectile
{
	public class ProjectileDotZone : MonoBehaviour { public GameObject impactEffect; public float overlapProcCoefficient; }
	public class ProjectileOverlapAttack : MonoBehaviour { public GameObject impactEffect; }
	public class ProjectileInflictTimedBuff : MonoBehaviour { public BuffDef buffDef; }
	public struct FireProjectileInfo { public GameObject projectilePrefab, owner; public Vector3 position; public Quaternion rotation; public float damage, force; public bool crit; }

	public class ProjectileController : MonoBehaviour
	{
		public ScriptableObject flightSoundLoop;
		public AssetReferenceGameObject ghostPrefabAddress;
		public GameObject ghostPrefab;
		public int catalogIndex = -1;
		public float damage;
	}

	public class BoomerangProjectile : MonoBehaviour
	{
		public float travelSpeed = 40, maxFlyStopwatch = 0.6f, stopwatch;
		public GameObject impactSpark;
		public Rigidbody rigidbody;
		public ProjectileController projectileController;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Start() => (rigidbody, projectileController) = (GetComponent<Rigidbody>(), GetComponent<ProjectileController>());

		// Out along its facing, slowing to a stop at maxFlyStopwatch, then back.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void FixedUpdate()
		{
			stopwatch += Time.fixedDeltaTime;
			rigidbody.velocity = (1 - stopwatch / maxFlyStopwatch) * travelSpeed * transform.forward;
		}
	}

	public class ProjectileManager
	{
		public static ProjectileManager instance = new();
		public List<GameObject> fired = new();

		public void FireProjectile(FireProjectileInfo info)
		{
			var projectile = Object.Instantiate(info.projectilePrefab);
			(projectile.transform.position, projectile.transform.rotation) = (info.position, info.rotation);
			projectile.GetComponent<ProjectileController>().damage = info.damage;
			projectile.SendMessage("Awake");
			projectile.SendMessage("Start");
			fired.Add(projectile);
		}
	}

	public static class ProjectileCatalog
	{
		static GameObject[] prefabs;
		public static int FindProjectileIndex(string name) => Array.FindIndex(prefabs, p => p.name == name);

		public static void SetProjectilePrefabs(GameObject[] newPrefabs)
		{
			prefabs = newPrefabs;
			for (int i = 0; i < prefabs.Length; i++) prefabs[i].GetComponent<ProjectileController>().catalogIndex = i;
		}
	}
}

namespace RoR2.ContentManagement
{
	public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
	public class GetContentPackAsyncArgs { public ContentPack output = new(); }
	public class FinalizeAsyncArgs;
	public class NamedAssetCollection<T> : List<T> { public T Find(string name) => Find(a => a is Object o && o.name == name); }

	public interface IContentPackProvider
	{
		string identifier { get; }
		IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
		IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
		IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
	}

	public class ContentPack
	{
		public NamedAssetCollection<GameObject> projectilePrefabs = new();
		public NamedAssetCollection<SkillDef> skillDefs = new();
		public NamedAssetCollection<Type> entityStateTypes = new();

		public static void Copy(ContentPack from, ContentPack to)
		{
			to.projectilePrefabs.AddRange(from.projectilePrefabs);
			to.skillDefs.AddRange(from.skillDefs);
			to.entityStateTypes.AddRange(from.entityStateTypes);
		}
	}

	public class SerializableContentPack : ScriptableObject
	{
		public GameObject[] projectilePrefabs;
		public SkillDef[] skillDefs;

		public ContentPack CreateContentPack()
		{
			var pack = new ContentPack();
			pack.projectilePrefabs.AddRange(projectilePrefabs);
			pack.skillDefs.AddRange(skillDefs);
			return pack;
		}
	}

	public static class ContentManager
	{
		public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
		public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
		public static List<ContentPack> allLoadedContentPacks = new();

		public static void LoadContent()
		{
			var providers = new List<IContentPackProvider>();
			collectContentPackProviders?.Invoke(providers.Add);
			foreach (var provider in providers)
			{
				var args = new GetContentPackAsyncArgs();
				Run(provider.LoadStaticContentAsync(new()));
				Run(provider.GenerateContentPackAsync(args));
				Run(provider.FinalizeAsync(new()));
				allLoadedContentPacks.Add(args.output);
			}
			// Providers run one after another, to completion, on the calling thread. Load reports
			// no progress, and only nested enumerators are followed.
			ProjectileCatalog.SetProjectilePrefabs(allLoadedContentPacks.SelectMany(p => p.projectilePrefabs).ToArray());
		}

		static void Run(IEnumerator routine)
		{
			while (routine.MoveNext())
				if (routine.Current is IEnumerator nested) Run(nested);
		}
	}
}

namespace EntityStates
{
	public enum InterruptPriority { Any, Skill }
	public record struct SerializableEntityStateType(Type stateType);

	public class EntityState
	{
		public EntityStateMachine outer;
		public float fixedAge;
		public GameObject gameObject => outer.gameObject;
		public CharacterBody characterBody => GetComponent<CharacterBody>();
		/// <summary>
		/// Always true here. In the game, authority depends on network ownership.
		/// </summary>
		public bool isAuthority => true;
		public T GetComponent<T>() => outer.GetComponent<T>();
		public virtual void OnEnter() { }
		public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
		public virtual void OnExit() { }
		public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
		/// <summary>
		/// Neither this method nor StartAimMode does anything in this stub, unlike the game.
		/// </summary>
		public void PlayAnimation(string layer, string animation, string rateParameter, float duration, float crossfade) { }
		public void StartAimMode(float duration, bool snap) { }
		/// <summary>
		/// The direction is the body's facing, whereas the game's aim ray comes from the body's
		/// input bank.
		/// </summary>
		public Ray GetAimRay() => new(characterBody.aimOriginTransform.position, characterBody.transform.forward);
	}

	public class BaseState : EntityState
	{
		public float attackSpeedStat, damageStat, critStat;
		public override void OnEnter() => (attackSpeedStat, damageStat, critStat) = (characterBody.attackSpeed, characterBody.damage, characterBody.crit);
	}
}

namespace HG { public static class ArrayUtils { public static void ArrayAppend<T>(ref T[] array, in T value) => array = [.. array, value]; } }
