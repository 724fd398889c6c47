/*
 * Runs the cleaver throw for both skill defs; whether the throw is boosted depends on the Boosted
 * buff at entry, not on which skill def started it. On entry it plays the matching animation and
 * sound, and the authority fires either one normal projectile or a volley of five boosted ones. It
 * leaves after an interval scaled by attack speed, and on exit clears Chef's boost state and skill
 * overrides.
 */
using EntityStates;
using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace Cleaverang
{
	class ThrowCleaverang : BaseState
	{
		float baseDuration;
		bool boosted;

		internal static GameObject muzzleFlashPrefab;

		public override void OnEnter()
		{
			base.OnEnter();
			// The flag is read before the buff is removed, and only the server removes it.
			boosted = characterBody.HasBuff(DLC2Content.Buffs.Boosted);
			if (boosted && NetworkServer.active)
			{
				characterBody.RemoveBuff(DLC2Content.Buffs.Boosted);
			}

			baseDuration = Config.interval.Value;
			// With interval 0.5 and attack speed 2, the animations last 0.25 s and aim mode 2.25
			// s.
			var duration = baseDuration / attackSpeedStat;
			StartAimMode(duration + 2f, false);
			if (boosted)
			{
				PlayAnimation("Gesture, Override", "FireSliceAndDice", "FireSliceAndDice.playbackRate", duration, 0f);
				PlayAnimation("Gesture, Additive", "FireSliceAndDice", "FireSliceAndDice.playbackRate", duration, 0f);
				Util.PlaySound("Play_chef_skill1_boosted_shoot", this.gameObject);
			}
			else
			{
				PlayAnimation("Gesture, Override", "FireDice", "FireDice.playbackRate", duration, 0f);
				PlayAnimation("Gesture, Additive", "FireDice", "FireDice.playbackRate", duration, 0f);
				Util.PlaySound("Play_chef_skill1_shoot", this.gameObject);
			}
			EffectManager.SimpleMuzzleFlash(muzzleFlashPrefab, base.characterBody.aimOriginTransform.gameObject, "MouthMuzzle", false);

			if (base.isAuthority)
			{
				Ray aimRay = GetAimRay();
				var rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
				if (boosted)
				{
					var prefab = Content.cleaverangBoostedPrefab;
					// One projectile goes along the aim; the next is yawed 15° off it, and three
					// further 90° turns about the aim direction give a ring of four around the
					// centre one.
					var axis90 = Quaternion.AngleAxis(90f, aimRay.direction);
					var offset = rotation * Quaternion.Euler(0, 15, 0);
					FireSingleProjectile(prefab, aimRay.origin, rotation);
					FireSingleProjectile(prefab, aimRay.origin, offset);
					offset = axis90 * offset;
					FireSingleProjectile(prefab, aimRay.origin, offset);
					offset = axis90 * offset;
					FireSingleProjectile(prefab, aimRay.origin, offset);
					offset = axis90 * offset;
					FireSingleProjectile(prefab, aimRay.origin, offset);
				}
				else
				{
					FireSingleProjectile(Content.cleaverangPrefab, aimRay.origin, rotation);
				}
			}
		}

		/// <summary>
		/// Crit is rolled separately for each projectile, so projectiles in one boosted volley can
		/// differ.
		/// </summary>
		private void FireSingleProjectile(GameObject prefab, Vector3 origin, Quaternion rotation)
		{
			ProjectileManager.instance.FireProjectile(new FireProjectileInfo
			{
				projectilePrefab = prefab,
				position = origin,
				rotation = rotation,
				owner = gameObject,
				damage = damageStat * Config.damage.Value,
				crit = Util.CheckRoll(critStat, base.characterBody.master),
				force = 0f
			});
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.isAuthority && base.fixedAge >= baseDuration / characterBody.attackSpeed)
			{
				base.outer.SetNextStateToMain();
			}
		}

		/// <summary>
		/// Turns off the boost state; the authority clears skill overrides so the primary returns
		/// to the normal cleaver, and the server removes the boosted fire effect buff.
		/// </summary>
		public override void OnExit()
		{
			var controller = GetComponent<ChefController>();
			controller.SetYesChefState(false);
			if (base.isAuthority)
			{
				controller.ClearSkillOverrides();
			}
			if (NetworkServer.active)
			{
				base.characterBody.RemoveBuff(DLC2Content.Buffs.boostedFireEffect);
			}
			base.OnExit();
		}

		/// <summary>
		/// Only states at Skill priority or higher may interrupt this throw.
		/// </summary>
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
