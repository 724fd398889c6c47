/*
 * Serves as the BepInEx entry point: Awake binds the config, attaches change handlers, installs
 * the hooks, and registers the content pack provider and language folder. The options and seesaw
 * plugins are soft dependencies, so the mod loads without them.
 */
using BepInEx;
using System;
using System.IO;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;

namespace Cleaverang
{
	[BepInPlugin(ModGuid, "Cleaverang", Version)]
	[BepInDependency(Lanrania.RiskofOptions.RooGuid, BepInDependency.DependencyFlags.SoftDependency)]
	[BepInDependency("lanrania.seesaw", BepInDependency.DependencyFlags.SoftDependency)]
	public class Plugin : BaseUnityPlugin
	{
		public const string ModGuid = "lanrania.Cleaverang";
		internal const string Version = "1.0.6";

		private void Awake()
		{
			Cleaverang.Config.DoConfig(base.Config);
			ConfigEvents();
			
			Hooks.DoHooks();
			ContentManager.collectContentPackProviders += CollectContentPack;
			Language.collectLanguageRootFolders += CollectLanguageFolder;
		}


		private static void CollectContentPack(ContentManager.AddContentPackProviderDelegate addContentPackProvider) =>
			addContentPackProvider(new Content());

		/// <summary>
		/// The Language folder is expected next to the plugin's own file.
		/// </summary>
		private void CollectLanguageFolder(List<string> list) =>
			list.Add(Path.Combine(Path.GetDirectoryName(base.Info.Location), "Language"));

		private static void ConfigEvents()
		{
			// These handlers push new cooldown and proc coefficient values straight into the
			// loaded skill defs and prefabs, keeping the normal and boosted versions equal to each
			// other.
			Cleaverang.Config.cooldown.SettingChanged += (_, _) => 
				Content.cSkillDef.baseRechargeInterval = Content.cBoostedSkillDef.baseRechargeInterval = Cleaverang.Config.cooldown.Value;
				
			Cleaverang.Config.procCoef.SettingChanged += (_, _) =>
			{
				Content.cleaverangPrefab.GetComponent<RoR2.Projectile.ProjectileDotZone>().overlapProcCoefficient = Cleaverang.Config.procCoef.Value;
				Content.cleaverangBoostedPrefab.GetComponent<RoR2.Projectile.ProjectileDotZone>().overlapProcCoefficient = Cleaverang.Config.procCoef.Value;
			};			
		}
	}
}
