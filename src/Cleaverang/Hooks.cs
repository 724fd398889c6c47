/*
 * Changes base-game behaviour for the cleaver projectiles through four hooks: Chef's boost
 * override swaps the normal cleaver skill for the boosted one, the saw bleed roll on hit is
 * replaced for cleaver projectiles, and boosted projectiles fly straight instead of taking the
 * boomerang's path. Projectile catalog indices are cached once the game has loaded and compared in
 * the hook bodies.
 */
using RoR2;
using RoR2.Projectile;
using EntityStates;
using UnityEngine;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using System;
using System.Linq;
using Lanrania;

namespace Cleaverang
{
	static class Hooks
	{
		internal static void DoHooks()
		{
			HookManager.Hook(typeof(ChefController), nameof(ChefController.OverrideYesChefSkillBySlot), (Func<ChefController, SkillSlot, SkillStateOverrideData, bool> orig, ChefController self, SkillSlot slot, SkillStateOverrideData skillOverrideData) =>
			{
				// Only the primary slot with the normal cleaver equipped is redirected; it returns
				// true without calling orig, and all other cases keep the original behaviour.
				if (slot == SkillSlot.Primary && self.skillLocator.primary.skillDef == Content.cSkillDef)
				{
					skillOverrideData.primarySkillOverride = Content.cBoostedSkillDef;
					return true;
				}
				return orig(self, slot, skillOverrideData);
			});

			HookManager.Hook(typeof(GlobalEventManager), nameof(GlobalEventManager.ProcessHitEnemy), SetBleed_IL_GlobalEventManager_OnHitEnemy);

			HookManager.Hook(typeof(BoomerangProjectile), nameof(BoomerangProjectile.Start), (Action<BoomerangProjectile> orig, BoomerangProjectile self) =>
			{
				orig(self);
				// Gives boosted projectiles a straight initial velocity along their fired facing;
				// the FixedUpdate patch below then stops that velocity from being overwritten.
				if (self.projectileController.catalogIndex == cleaverangBoostedIndex)
				{
					self.rigidbody.velocity = self.travelSpeed * self.transform.forward;
				}
			});

			HookManager.Hook(typeof(BoomerangProjectile), nameof(BoomerangProjectile.FixedUpdate), ChangeFlightPath_IL_BoomerangProjectile_FixedUpdate);

			RoR2Application.onLoad += OnRoR2Loaded;
		}

		static int cleaverangIndex;
		static int cleaverangBoostedIndex;
		private static void OnRoR2Loaded()
		{
			cleaverangIndex = ProjectileCatalog.FindProjectileIndex("CleaverangProjectile");
			cleaverangBoostedIndex = ProjectileCatalog.FindProjectileIndex("CleaverangBoostedProjectile");
		}

		/// <summary>
		/// Finds the Saw equipment check, its branch label and the local that holds the saw bleed
		/// result, then inserts a delegate at the branch target that can rewrite that local through
		/// its address. The CharacterMaster and BoomerangProjectile locals are the first locals of
		/// those types. If any match fails, an error is logged and the method is left as it was.
		/// </summary>
		private static void SetBleed_IL_GlobalEventManager_OnHitEnemy(ILContext il)
		{
			var c = new ILCursor(il);
			var masterIndex = c.Body.Variables.First(a => a.VariableType.Name == typeof(CharacterMaster).Name);
			var boomerangIndex = c.Body.Variables.First(a => a.VariableType.Name == typeof(BoomerangProjectile).Name);
			
			ILLabel branchFalse = null;
			int sawBleedIndex = -1;
			
			if (c.TryGotoNext(a => a.MatchLdsfld(typeof(RoR2Content.Equipment), nameof(RoR2Content.Equipment.Saw))) &&
				c.TryGotoNext(a => a.MatchBneUn(out branchFalse)) &&
				c.TryGotoNext(a => a.MatchStloc(out sawBleedIndex))
				)
			{
				c.GotoLabel(branchFalse, MoveType.After);
				c.Emit(OpCodes.Ldloc, masterIndex);
				c.Emit(OpCodes.Ldloc, boomerangIndex);
				c.Emit(OpCodes.Ldloca, sawBleedIndex);
				
				c.EmitDelegate<BleedCheckDelegate<CharacterMaster, BoomerangProjectile, int>>((CharacterMaster master, BoomerangProjectile boomerang, ref int sawBleed) =>
				{
					if (boomerang.projectileController == null) return;
					var id = boomerang.projectileController.catalogIndex;
					if (id == cleaverangIndex)
					{
						// The normal cleaver never applies saw bleed; the boosted one rolls
						// Config.bleedChance against the master's luck, so a value of 25 sets the
						// flag about one hit in four. Other projectiles keep the value already
						// computed.
						sawBleed = 0;
						return;
					}
					else if (id == cleaverangBoostedIndex)
					{
						sawBleed = Util.CheckRoll(Config.bleedChance.Value, master) ? 1 : 0;
					}
				});
				return;
			}
			
			log.LogErrorCaller(c, "saw bleed");
		}

		/// <summary>
		/// Marks a label just past the first Rigidbody.set_velocity call, walks back to the
		/// rigidbody field load that begins that assignment, and inserts a check in front of it.
		/// The delegate consumes the already loaded "this"; boosted projectiles jump past the
		/// assignment, and for all others Ldarg_0 pushes "this" again so the original field load
		/// still has its object.
		/// </summary>
		private static void ChangeFlightPath_IL_BoomerangProjectile_FixedUpdate(ILContext il)
		{
			var c = new ILCursor(il);
			
			if (c.TryGotoNext(MoveType.After, a => a.MatchCallOrCallvirt(typeof(Rigidbody), "set_velocity")))
			{
				var branchTarget = c.MarkLabel();
				if (c.TryGotoPrev(MoveType.Before, a => a.MatchLdfld(typeof(BoomerangProjectile), nameof(BoomerangProjectile.rigidbody))))
				{
					c.EmitDelegate<Func<BoomerangProjectile, bool>>(self => self.projectileController.catalogIndex == cleaverangBoostedIndex);
					c.Emit(OpCodes.Brtrue, branchTarget);
					c.Emit(OpCodes.Ldarg_0);
					
					return;
				}
			}

			log.LogErrorCaller(c);
		}
	}
}

/// <summary>
/// Needed because Func and Action cannot declare ref parameters, and the injected bleed check must
/// write into the patched method's local.
/// </summary>
internal delegate void BleedCheckDelegate<T1, T2, T3>(T1 arg1, T2 arg2, ref T3 arg3);
