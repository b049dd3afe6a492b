/*
 * Drives a turtle ship entity whose life is tied to an Admiral Yi event entity. When the ship is
 * added to the simulation it is hidden at peaceful home; anywhere else it walks, fades in and
 * looks up the admiral. Each FixedUpdate outside peaceful home then removes the ship once that
 * reference is missing or dead. PerformSpellAttack applies the first effect of the spell level as
 * area damage.
 */
using UnityEngine;

public class TurtleShipHelper {
	private EntityController ec;
	private EntityController m_refAdmiralYi = null;
	
	
	public TurtleShipHelper(EntityController ec) {
		this.ec = ec;
	}
	
	public void Reset() {
	}
	
	public void OnRemovedFromSimulation() {
	}
	
	public void InitOnceOnCreateNew() {		
	}
	
	public void OnAddedToSimulation() {
		// Clearing the reference here means a stale admiral from an earlier stay in the simulation
		// is never reused.
		m_refAdmiralYi = null;
		
		if(Main.GetInstance().IsAtPeacefulHome()) {
			ec.display.Hide();
		} else {
			ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
			ec.display.FadeIn(delegate() {}, 3f);
			m_refAdmiralYi = Main.GetInstance().tagQuery.GetOne(TagEnum.event_admiral_yi);
		}
	}
	
	public void FixedUpdate() {
		// Don't let game objects in PeacefulHome have client immortality
		if(Main.GetInstance().IsAtPeacefulHome()) {
			return;
		}
		
		// A failed lookup leaves the reference null, so the ship fades out too; it is deleted and
		// removed from the simulation only after the fade completes.
		if(m_refAdmiralYi == null || m_refAdmiralYi.IsDead()) {
			ec.display.FadeOut(delegate() {
				Main.GetInstance().DeleteGameObject(ec);
				Main.GetInstance().RemoveFromSimulation(ec);
			});
		}
	}
	
	public void PerformSpellAttack(SpellConfig spell, int spellLevel, Vector3 targetLocation) {
		// Only the first effect is used; a level with no effects does nothing, including no
		// forward particle.
		if(spell.GetSpellLevel(spellLevel).effects.Count > 0) {
			SpellEffectConfig se = spell.GetSpellLevel(spellLevel).effects[0];
			if(spell.projectileHitAnimation != TagEnum.NULL) {
				AudioMgr.Play(ec, AudioClipAction.Attack);
				// The projectile starts from the fixed global turtle ship location, not this
				// entity's position, and is then shifted by the spell's offsets.
				Vector3 start = TroopAttackHelper.GetProjectileStartingPos(GlobalVars.TurtleShipLoc, spell.projectileAnimationHeightOffset);
				start.x += spell.projectileOffsetX;
				start.y += spell.projectileOffsetY;
				Projectile.Fire(spell.projectileAnimation, start, targetLocation, 
					delegate() {
						Util.DoAoeDamage(se, TagEnum.trade_turtle_boat, se.amount, spell.radius, targetLocation, Main.GetInstance().battleMgr.GetAttackerModel());
						AudioMgr.Play(TagEnum.cannon_impact);
						
						EntityController ec = null; // ec is used for smooth animation playback, which isn't crucial here
						ParticleEffectsMgr.instance.Play(spell.projectileHitAnimation, IsoTransform.iso2Screen(targetLocation), 3, -1, ec, 0);
					}
				);
			} else {
				// With no hit animation, damage lands after 0.5 seconds on the battle manager's
				// deterministic timer.
				Main.GetInstance().battleMgr.WaitSecondsDeterministic(0.5f, 
					delegate() {
						Util.DoAoeDamage(se, TagEnum.trade_turtle_boat, se.amount, spell.radius, targetLocation, Main.GetInstance().battleMgr.GetAttackerModel());
					}
				);
			}
			// This fires immediately, in either branch.
			if(spell.forwardAttackParticle != TagEnum.NULL) {
				ec.FireParticleInForward(spell.forwardAttackParticle, spell.forwardAttackParticleHeightOffset, spell.forwardAttackParticleOffsetX, spell.forwardAttackParticleOffsetY);
			}
		}
	}
	
	
}
