/*
 * Wraps one Farseer body that has a single fixture and is set up from a PhysicsObjectDescriptor.
 * The constructor creates the body, starts the particle effects that match the modifiers, sets
 * collision categories and applies an initial impulse. Update runs once per frame: it enables the
 * body only within 1500 units horizontally of the spectator, handles bullet and water hits, moves
 * attached effects, dims light modifiers, and counts down time to live and health, setting Dispose
 * when the object should go. Kill and an expired time to live only set Dispose; Destroy removes
 * the body from the world and ends the effects.
 */
using Telrato.FEmitterEffects;
using DorneMex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using DorneMex.FAudio;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Factories;

namespace Telrato.FPhysics
{
	public class PhysicsObject
	{
		const float PHYSICS_BULLETFORCEFACTOR = 0.003f; // Einfluss einer Kugeltrajektorie
		/// <summary>
		/// Scales the initial impulse given to the constructor only; ApplyForce passes its values
		/// unscaled.
		/// </summary>
		const float FarseerForcefactor = 1E-06f;
		const float FarseerTorquefactor = 5E-09f;
        /// <summary>
        /// Also used in updateModifiers as the rate at which brightness fades per time unit.
        /// </summary>
        const float FarseerBodyRestitutionCoefficient = 0.3f;

        public float TimeToLive { get; private set; }

		private PhysicsObjectDescriptor descriptor;
		private int flip;
		private float health;
		/// <summary>
		/// Set when the object first meets water with Float behavior; while it is set, further
		/// water hits make no splash.
		/// </summary>
		private IPhysicsWater lastFloatWater;

		private XNASoundSource soundSource;

		private List<EmitterEffect> particleEffects;

		/// <summary>
		/// While positive, bullet damage and HurtByEnemy do nothing; ApplyDamage ignores it.
		/// </summary>
		private float invincibleTime;
		
		float originalTimeToLive;
		float alpha;
		float brightness;

		EmitterEffects refEmitterEffects;
		PhysicsParticleEffectType modifiers;

		public Body Body { get { return Fixture.Body; } }
		public Shape Shape { get { return Fixture.Shape; } }
		public Fixture Fixture { get; private set; }
		public bool Dispose { get; protected set; }


		public float CenterX
		{
			get
			{
				// Once disposed, the body may already be out of the world, so this getter and the
				// ones below return 0.
				if (Dispose)
					return 0;

				return Body.Position.FromFarseer().X;
			}
		}

		public float CenterY
		{
			get
			{
				if (Dispose)
					return 0;

				return Body.Position.FromFarseer().Y;
			}
		}

		public float Rotation
		{
			get
			{
				if (Dispose)
					return 0;

				return Body.Rotation;
			}
		}

		public float VelX
		{
			get
			{
				if (Dispose)
					return 0;

				// Unlike CenterX and CenterY, velocities stay in Farseer units.
				return Body.LinearVelocity.X;
			}
		}

		public float VelY
		{
			get
			{
				if (Dispose)
					return 0;

				return Body.LinearVelocity.Y;
			}
		}


		/// <summary>
		/// The texture's size also serves as the box for bullet and water checks and for drawing.
		/// </summary>
		public float Width { get { return Texture.Width; } }
		public float Height { get { return Texture.Height; } }
		public float Weight { get { return descriptor.weight; } }

		public bool IsKickable { get { return descriptor.kickable; } }
		public bool BulletCollision { get { return descriptor.bulletCollision; } }
		public bool EnemyCollision { get { return descriptor.enemyCollision; } }
		public bool Destructible { get { return descriptor.destructible; } }

		Texture2D Texture { get { return descriptor.texture; } }

		public bool LowPriority { get { return descriptor.lowPriority; } }
		public bool HighPriority { get { return descriptor.highPriority; } }

		PhysicsSystem physics;

		public PhysicsObject(PhysicsObjectDescriptor descriptor, float posX, float posY, float forceX, float forceY,
			float torque, int flip, PhysicsParticleEffectType modifiers, PhysicsSystem physics, 
			EmitterEffects emitterEffects)
		{
			this.physics = physics;
			Fixture = new Body(physics.World, this).CreateFixture(descriptor.Shape, this);
			Body.BodyType = BodyType.Dynamic;

			refEmitterEffects = emitterEffects;

			this.descriptor = descriptor;
			alpha = 1;
			brightness = 1;
			health = this.descriptor.health;
			this.flip = flip;

			if (this.descriptor.timeToLive.active)
			{
				originalTimeToLive = this.descriptor.timeToLive.GetValue();
				TimeToLive = originalTimeToLive;
			}
			else
			{
				// Without a time to live the object lasts until the object limit tells it to fade
				// out or disappear, and it is culled after those that have one.
				TimeToLive = float.MaxValue;
			}

			invincibleTime = 2;

			if (this.descriptor.particleEffects != null)
			{
				particleEffects = new List<EmitterEffect>();

				foreach (PhysicsObjectParticleEffectDescriptor ped in this.descriptor.particleEffects)
				{
					// An effect starts if its type is none or shares a flag with modifiers. For
					// example, type lantern_light with modifiers lantern_light plus spawn_light
					// gives a nonzero AND, so it starts.
					if (ped.type == PhysicsParticleEffectType.none
						|| (ped.type & modifiers) != 0)
					{
						string effectID = ped.effectID;
						EmitterEffect effect = refEmitterEffects.CreateEffect(posX, posY, flip, effectID);
						effect.Fire();
						particleEffects.Add(effect);
					}
				}
			}

			this.modifiers = modifiers;

			Fixture.Friction = this.descriptor.frictionCoefficient;
			Fixture.Restitution = FarseerBodyRestitutionCoefficient;
			// The object is in Cat2 and collides with Cat1, and with other Cat2 objects unless
			// onlyLevelCollision is set.
			Fixture.CollisionCategories = Category.Cat2;
			Fixture.CollidesWith = Category.Cat1;
			if (!this.descriptor.onlyLevelCollision)
				Fixture.CollidesWith |= Category.Cat2;
			Body.Position = new Vector2(posX, posY).ToFarseer();
			Body.SleepingAllowed = true;
			Body.IgnoreGravity = this.descriptor.ignoreGravity;

			if (this.descriptor.hitSound != null)
			{
				Fixture.OnCollision += onCollision;
			}

			// For example, forceX 5000 becomes an impulse of 0.005.
			Body.ApplyLinearImpulse(new Vector2(forceX, forceY) * FarseerForcefactor);
			Body.ApplyAngularImpulse(torque * FarseerTorquefactor);
		}

		bool onCollision(Fixture f1, Fixture f2, FarseerPhysics.Dynamics.Contacts.Contact c)
		{
			if (this.descriptor.hitSound != null)
			{
				// The sound plays only against static bodies; returning true lets every contact go
				// ahead.
				if (f1.Body.IsStatic || f2.Body.IsStatic)
				{
					playSound(this.descriptor.hitSound);
				}
			}
			return true;
		}

		public void Destroy()
		{
			if (particleEffects != null)
			{
				foreach (EmitterEffect effect in particleEffects)
				{
					refEmitterEffects.DestroyEffect(effect);
				}
			}

			soundSource = null;

			// Dispose is set after the body is removed, so the getters return 0 from then on.
			physics.World.RemoveBody(Body);

			Dispose = true;
		}

		public void FadeOut()
		{
			// Only shortens the remaining time. For example, 10 with fadeOutTime 2 becomes 2, and
			// if the style is FadeOut, alpha then falls to 0 over those 2 time units.
			TimeToLive = Math.Min(TimeToLive, descriptor.fadeOutTime);
		}

		public void Disappear()
		{
			// The next checkTimeToLive brings this below zero and sets Dispose.
			TimeToLive = 0f;
		}

		public void Update(float timeFactor, float spectatorPosX)
		{
			if (Dispose)
				return;

			// Only the horizontal distance in game units counts. Disabled bodies are not
			// simulated, but the checks below still run.
			if (Math.Abs(spectatorPosX - CenterX) < 1500)
			{
				if (!Body.Enabled)
				{
					Body.Enabled = true;
				}
			}
			else
			{
				if (Body.Enabled)
				{
					Body.Enabled = false;
				}
			}

			float oldX = CenterX;
			float oldY = CenterY;

			if (descriptor.bulletCollision)
			{
				checkBulletCollision();
			}

			if (descriptor.waterBehavior != PhysicsObjectWaterEnum.Nothing)
			{
				checkWaterCollision();
			}

			bool isInWater = lastFloatWater != null;

			updateSpecialEffects(oldX, oldY, isInWater);

			updateModifiers(timeFactor);

			// This can set Dispose, but the sound source is still updated in the same call.
			checkTimeToLive(timeFactor);

			if (soundSource != null)
				soundSource.Update(CenterX, CenterY, 1000);
		}

		void updateSpecialEffects(float oldX, float oldY, bool isInWater)
		{
			if (particleEffects == null)
				return;
			float rot = Body.Rotation;
			foreach (EmitterEffect effect in particleEffects)
			{
				effect.SetPosition(CenterX, CenterY, oldX, oldY);
				effect.SetDirection(flip);
				effect.SetAngle(rot);
			}
		}

		void updateModifiers(float timeFactor)
		{
			// Light modifiers fade by 0.3 per time unit down to 0; with timeFactor 1 the
			// brightness goes 1, 0.7, 0.4, 0.1, 0.
			if ((modifiers & (PhysicsParticleEffectType.lantern_light | PhysicsParticleEffectType.spawn_light))
				!= PhysicsParticleEffectType.none)
			{
				brightness = Math.Max(brightness - FarseerBodyRestitutionCoefficient * timeFactor, 0);
			}
		}

		public void Draw(DrawingOrder order, float camX, float camY, float bloodBrightness, float brightness)
		{
			if (order == descriptor.drawingOrder)
			{
				// The object draws only in its own layer, and blood objects use bloodBrightness.
				draw(camX, camY, descriptor.blood ? bloodBrightness : brightness);
			}
		}

		void draw(float camX, float camY, float brightness)
		{
			if (Dispose)
				return;

			// The top-left corner comes from the center minus half the texture size. The passed
			// brightness is multiplied by the object's own fading brightness.
			DorneMex.FVideo.XNAVideo.Instance.Draw(Texture, CenterX - Width / 2 - camX, CenterY - Height / 2 - camY,
				 0, Rotation, flip, alpha, brightness * this.brightness);
		}

		void checkBulletCollision()
		{
			IPhysicsBullet bullet;
			// AlreadyHitMe with RegisterHit keeps one bullet from hitting the same object again,
			// and the push is horizontal only.
			if (physics.BulletCollision.CollidesWithBullet(new RectangleF(CenterX - Width / 2, CenterY - Height / 2,
                Width, Height), out bullet)
				&& !bullet.AlreadyHitMe(this))
			{
				ApplyForce(bullet.VelX * PHYSICS_BULLETFORCEFACTOR, 0);

				if (descriptor.destructible && invincibleTime <= 0)
				{
					// Damage is scaled by a random factor from 0.3 to 1.2, so a bullet dealing 10
					// takes off between 3 and 12 health.
					health -= bullet.GetDamage() * FRandom.RndFloat(0.3f, 1.2f);
				}

				bullet.RegisterHit(this);
			}
		}

		void checkWaterCollision()
		{
			IPhysicsWater water = physics.WaterCollision.CheckPhysicsWaterCollision(CenterX - Width / 2,
				CenterY - Height / 2, Width, Height);

			if (water != null)
				hitWater(water);
		}

		void hitWater(IPhysicsWater water)
		{
			if (lastFloatWater == null)
				makeSplash(water);

			switch (descriptor.waterBehavior)
			{
				case PhysicsObjectWaterEnum.Destroy:
					Kill();
					break;
				case PhysicsObjectWaterEnum.Float:
					lastFloatWater = water;
					break;
				default:
					break;
			}
		}

		void makeSplash(IPhysicsWater water)
		{
			// The level is truncated, so weight 0.5 gives 2; a sound plays only when weight is
			// above 1.
			int splashLevel = (int)(descriptor.weight * 5);
			water.WaveAndSplash(CenterX, water.Rect.Top + 20, 2, splashLevel, descriptor.blood);
			if (descriptor.weight > 1)
				playSound("water");
		}

		void playSound(string name)
		{
			// Created on the first sound, then positioned again on each Update.
			if (soundSource == null)
			{
				soundSource = new XNASoundSource();
				soundSource.Update(CenterX, CenterY, 1000);
			}

			soundSource.PlaySound(name);
		}

		void checkTimeToLive(float timeFactor)
		{
			if (TimeToLive < float.MaxValue)
			{
				TimeToLive -= timeFactor;

				if (descriptor.fadeOutStyle == PhysicsObjectFadeOutStyle.FadeOut
					&& TimeToLive < descriptor.fadeOutTime)
				{
					// For example, fadeOutTime 2 and TimeToLive 0.5 give alpha 0.25.
					alpha = TimeToLive / descriptor.fadeOutTime;
				}

				if (TimeToLive <= 0)
				{
					Dispose = true;
				}
			}

			invincibleTime -= timeFactor;

			// Health is checked after the countdown, so Kill can still fire destruction effects in
			// the frame the time runs out.
			if (descriptor.destructible && health <= 0)
			{
				Kill();
			}
		}

		public void Kill()
		{
			// Each destruction effect fires at the current center and rotation; the body stays in
			// the world until Destroy.
			foreach (string effectID in descriptor.destructionEffects)
			{
				refEmitterEffects.CreateEffectAndFire(CenterX, CenterY, flip, flip, Rotation, effectID,
					 PhysicsParticleEffectType.none);
			}

			Dispose = true;
		}

		public void ApplyForce(float forceX, float forceY)
		{
			// The values go straight to Farseer with no scaling.
			Body.ApplyLinearImpulse(new Vector2(forceX, forceY));
		}

		public void ApplyTorque(float torque)
		{
			Body.ApplyAngularImpulse(torque);
		}

		public void ApplyDamage(float damage)
		{
            // Unlike HurtByEnemy and bullet damage, this ignores invincibleTime.
            if (descriptor.destructible)
            {
                health -= damage;
            }
		}

		internal void SetRotation(float rot)
		{
			Body.Rotation = rot;
		}

		public void HurtByEnemy()
		{
			if (descriptor.destructible && invincibleTime <= 0f)
			{
				health -= descriptor.damageByEnemy;
			}
		}
	}
}
