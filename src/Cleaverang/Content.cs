/*
 * Loads the mod's asset bundle and serialized content pack, then fills in the two cleaver
 * projectile prefabs and two skill defs with assets taken from the base game before the pack is
 * handed to the content manager. LoadStaticContentAsync runs the steps strictly in order: bundle,
 * content pack, projectiles, skills, then the optional options icon. Each later step reads the
 * static assetBundle and contentPack fields set by an earlier one. The static prefab and skill
 * fields are read by the hooks, the throw state and the config handlers, so they only hold values
 * once loading has finished.
 */
using BepInEx;
using System.Collections;
using System.IO;
using UnityEngine;
using RoR2.ContentManagement;
using System.Reflection;
using Lanrania;
using EntityStates;
using RoR2.Projectile;
using RoR2;
using RoR2.Skills;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using MonoMod.Cil;
using HG;

namespace Cleaverang
{
	class Content : IContentPackProvider
	{
		public string identifier => Plugin.ModGuid;
		/// <summary>
		/// Folder of the running plugin assembly; the "cleaverang" bundle file is looked up beside
		/// it.
		/// </summary>
		private static string directory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
		{
			var assetBundleRequest = AssetBundle.LoadFromFileAsync(Path.Combine(directory, "cleaverang"));
			// ReportLoadProgress yields every frame until the request is done, so the bundle is
			// ready when the next line reads it.
			yield return ReportLoadProgress(assetBundleRequest, args);
			assetBundle = assetBundleRequest.assetBundle;

			var serializableContentPack = assetBundle.LoadAssetAsync<SerializableContentPack>("Cleaverang ContentPack");
			yield return ReportLoadProgress(serializableContentPack, args);
			// DoProjectiles and DoSkills look entries up by name in this runtime pack, so they
			// must run after it is built.
			contentPack = ((SerializableContentPack)serializableContentPack.asset).CreateContentPack();

			yield return DoProjectiles();
			yield return DoSkills();
			// The icon step runs only when the options integration reports itself enabled.
			if (RiskofOptions.enabled) yield return DoRiskOfOptions();
		}

		public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
		{
			// Relies on LoadStaticContentAsync having already set contentPack.
			ContentPack.Copy(contentPack, args.output);
			yield break;
		}

		public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
		{
			yield break;
		}


		/// <summary>
		/// Kept static so DoProjectiles and DoRiskOfOptions can load further assets from the same
		/// bundle after the first load.
		/// </summary>
		private static AssetBundle assetBundle;

		internal static ContentPack contentPack;
		internal static GameObject cleaverangPrefab;
		internal static GameObject cleaverangBoostedPrefab;
		internal static SkillDef cSkillDef;
		internal static SkillDef cBoostedSkillDef;


		/// <summary>
		/// Starts all four loads before waiting on any, then copies the flight sound, ghost, impact
		/// effects and timed buff from the base Sawmerang and the Chef assets onto both cleaver
		/// projectiles. The boosted projectile additionally gets its own ghost with a red texture.
		/// </summary>
		private static IEnumerator DoProjectiles()
		{
			var sawAsync = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Saw/Sawmerang.prefab");
			var muzzleFlashAsync = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/Chef/MuzzleflashChefDiceReturn.prefab");
			var chefBuffAsync = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC2/Chef/Buffs/bdCookingChopped.asset");
			var redTextureAsync = assetBundle.LoadAssetAsync<Texture>("texSawmerangRedDiffuse");
			yield return sawAsync;
			yield return muzzleFlashAsync;
			yield return chefBuffAsync;
			yield return redTextureAsync;

			ThrowCleaverang.muzzleFlashPrefab = muzzleFlashAsync.Result;
			var sawPrefab = sawAsync.Result;
			
			// The chained assignment stores each prefab both in a local for this method and in the
			// static field used by the throw state.
			var rangPrefab	    = cleaverangPrefab        = contentPack.projectilePrefabs.Find("CleaverangProjectile");
			var boostedPrefab = cleaverangBoostedPrefab = contentPack.projectilePrefabs.Find("CleaverangBoostedProjectile");
			var sawController = sawPrefab.GetComponent<ProjectileController>();
			var rangController	   = rangPrefab.GetComponent<ProjectileController>();
			var boostedController = boostedPrefab.GetComponent<ProjectileController>();
			rangController.flightSoundLoop = boostedController.flightSoundLoop = sawController.flightSoundLoop;
			
			// The normal projectile reuses the saw's ghost by address; the boosted one gets a
			// separate prefab named CleaverangBoostedGhost built from the loaded saw ghost, whose
			// renderer is edited below.
			rangController.ghostPrefabAddress = sawController.ghostPrefabAddress;
			boostedController.ghostPrefab = Utilities.CreatePrefab(rangController.ghostPrefabAddress.LoadAssetAsync().WaitForCompletion(), "CleaverangBoostedGhost");
			
			var mr = boostedController.ghostPrefab.GetComponentInChildren<MeshRenderer>();
			// Building the new material from the existing one keeps its shader and properties, so
			// only the texture changes.
			Material redMaterial = new Material(mr.material);
			redMaterial.name = "matSawmerangRed";
			redMaterial.mainTexture = redTextureAsync.asset as Texture;
			mr.material = redMaterial;
			
			var sawRang = sawPrefab.GetComponent<BoomerangProjectile>();
			var rangRang = rangPrefab.GetComponent<BoomerangProjectile>();
			var boostedRang = boostedPrefab.GetComponent<BoomerangProjectile>();
			boostedRang.impactSpark = rangRang.impactSpark = sawRang.impactSpark;
			
			var sawDot = sawPrefab.GetComponent<ProjectileDotZone>();
			var rangDot = rangPrefab.GetComponent<ProjectileDotZone>();
			var boostedDot = boostedPrefab.GetComponent<ProjectileDotZone>();
			rangDot.impactEffect = boostedDot.impactEffect = sawDot.impactEffect;
			// Config.procCoef sets the starting value; Plugin's setting-changed handler rewrites
			// it later.
			rangDot.overlapProcCoefficient = boostedDot.overlapProcCoefficient = Config.procCoef.Value;
			
			var sawOverlap = sawPrefab.GetComponent<ProjectileOverlapAttack>();
			var rangOverlap = rangPrefab.GetComponent<ProjectileOverlapAttack>();
			var boostedOverlap = boostedPrefab.GetComponent<ProjectileOverlapAttack>();
			rangOverlap.impactEffect = boostedOverlap.impactEffect = sawOverlap.impactEffect;

			var rangBleed = rangPrefab.GetComponent<ProjectileInflictTimedBuff>();
			var boostedBleed = boostedPrefab.GetComponent<ProjectileInflictTimedBuff>();
			rangBleed.buffDef = boostedBleed.buffDef = chefBuffAsync.Result;
			// The saw handle is released only after every value needed from its components has
			// been copied.
			sawAsync.Release();
		}

		/// <summary>
		/// Sets cooldown and entry state on both skill defs, registers the state type, and adds
		/// only the normal skill as a new variant of Chef's primary family. The boosted skill is
		/// reached solely through the override hook.
		/// </summary>
		private static IEnumerator DoSkills()
		{
			var chefBodyAsync = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/Chef/ChefBody.prefab");
			yield return chefBodyAsync;
						
			cSkillDef       = contentPack.skillDefs.Find("CleaverangSkillDef");
			cBoostedSkillDef = contentPack.skillDefs.Find("CleaverangBoostedSkillDef");
			cSkillDef.baseRechargeInterval = cBoostedSkillDef.baseRechargeInterval = Config.cooldown.Value;
			cSkillDef.activationState = cBoostedSkillDef.activationState = new SerializableEntityStateType(typeof(ThrowCleaverang));
			contentPack.entityStateTypes.Add(typeof(ThrowCleaverang));

			// Taken by ref so ArrayAppend can replace the variants array stored on the skill
			// family itself.
			ref var primaryVariants = ref chefBodyAsync.Result.GetComponent<SkillLocator>().primary.skillFamily.variants;
			var cleaverangVariant = new SkillFamily.Variant 
			{
				skillDef = cSkillDef,
				viewableNode = new ViewablesCatalog.Node(cSkillDef.skillNameToken, false, null),
			};
			ArrayUtils.ArrayAppend(ref primaryVariants, in cleaverangVariant);
		}

		private static IEnumerator DoRiskOfOptions()
		{
			var sprite = assetBundle.LoadAssetAsync<Sprite>("CleaverangIcon");
			yield return sprite;
			RiskofOptions.SetSprite(sprite.asset as Sprite);
		}

		/// <summary>
		/// Forwards the request's progress once per frame until it finishes; a request already done
		/// on entry ends at once without reporting.
		/// </summary>
		internal static IEnumerator ReportLoadProgress(AsyncOperation request, LoadStaticContentAsyncArgs args)
		{
			while (!request.isDone)
			{
				args.ReportProgress(request.progress);
				yield return null;
			}
		}
	}
}
