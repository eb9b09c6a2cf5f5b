/*
 * Turns one emitter descriptor into particles or physics objects over time. Fire arms an emitter
 * and samples its start delay and lifetime. Update counts those down, then spawns either a single
 * burst or a steady stream whose spawn points are spread along the segment from the effect's
 * previous position to its current one. spawnParticle samples, mirrors and rotates velocity and
 * offset, then hands them to emitObject, which PhysicsEmitter and ParticleEmitter implement.
 * Nothing spawns until Fire has set Active; Stop and Destroy both just clear it.
 */
using Telrato.FEmitterEffects;
using DorneMex;
using Telrato.FPhysics;
using Telrato.FParticles;

namespace Telrato.FEmitterEffects
{
    internal abstract class Emitter
    {
        public bool Active { get; private set; }

        private readonly EmitterDescriptor descriptor;
        private readonly float delayBetweenParticles;
        private float activationDelay;
        /// <summary>
        /// Time accumulated toward the next stream particles. It only grows while active and past
        /// the activation delay, so time spent waiting never builds up a backlog.
        /// </summary>
        private float curDelay;
        private float curTTL;

        protected Emitter(EmitterDescriptor descriptor)
        {
            this.descriptor = descriptor;
            this.delayBetweenParticles = 1f / descriptor.particleRate;
        }

        public void Fire(float posX, float posY, float oldX, float oldY, float dirFactor, int flip, float angle, 
            EmitterEffect effect)
        {
            // A second Fire on a running emitter is ignored, so its timers are not restarted.
            if (this.Active) return;

            this.activationDelay = this.descriptor.activationDelay.GetValue();
            if (this.descriptor.activeTime.active)
            {
                this.curTTL = this.descriptor.activeTime.GetValue();
            }
            // Starting at one gap means the first particle comes as soon as the delay has elapsed.
            this.curDelay = this.delayBetweenParticles;
            this.Active = true;
            // Running Update with zero time spawns the burst, or the first stream particle, in
            // this same call when the sampled delay is already zero or less.
            this.Update(0, posX, posY, oldX, oldY, dirFactor, flip, angle, effect);
        }

        public void Update(float timeFactor, float posX, float posY, float oldX, float oldY, 
            float dirFactor, int flip, float angle, EmitterEffect effect)
        {
            this.activationDelay -= timeFactor;
            if (this.Active && this.activationDelay <= 0)
            {
                
                // A burst spawns the whole integer part of particleRate at once and deactivates,
                // e.g. rate 3 from old (0,0) to new (8,0): offsets are 2 each and spawns land at
                // 2, 4, 6.
                if (this.descriptor.emitOnce)
                {
                    int amountParticles = (int)this.descriptor.particleRate;
                    float dX = posX - oldX;
                    float dY = posY - oldY;
                    float offsetX = dX / (amountParticles + 1);
                    float offsetY = dY / (amountParticles + 1);
                    for (int i = 1; i <= amountParticles; i++)
                    {
                        this.spawnParticle(oldX + offsetX * i, oldY + offsetY * i, dirFactor, flip, angle, effect);
                    }
                    this.Active = false;
                    return;
                }

                // Trace with rate 10, so the gap is 0.1: Fire emits 1 and leaves curDelay at 0. An
                // update of 0.25 emits 0 and stores 0.25. The next update of 0.25 emits floor(2.5)
                // = 2 and keeps 0.05 + 0.25, so time is spent one call after it accumulates.
                int dueParticles = (int)(this.curDelay / this.delayBetweenParticles);
                float streamDX = posX - oldX;
                float streamDY = posY - oldY;
                float streamOffsetX = streamDX / (dueParticles + 1);
                float streamOffsetY = streamDY / (dueParticles + 1);
                for (int i = 1; i <= dueParticles; i++)
                {
                    this.spawnParticle(oldX + streamOffsetX * i, oldY + streamOffsetY * i, dirFactor, flip, angle, effect);
                }
                // Subtracting only what was spent keeps the fractional remainder, so rates that do
                // not divide the frame time even out across frames.
                this.curDelay -= dueParticles * this.delayBetweenParticles;
                this.curDelay += timeFactor;

                if (this.descriptor.activeTime.active)
                {
                    this.curTTL -= timeFactor;
                    if (this.curTTL <= 0)
                    {
                        this.Active = false;
                    }
                }
            }
        }

        public void Stop()
        {
            this.Active = false;
        }

        /// <summary>
        /// velX is scaled by dirFactor, while offsetX only takes its sign. So dirFactor 0.5 halves
        /// the horizontal speed but keeps the offset size.
        /// </summary>
        private void spawnParticle(float posX, float posY, float dirFactor, int flip, float angle, 
            EmitterEffect effect)
        {
            float velX = this.descriptor.velX.GetValue();
            float velY = this.descriptor.velY.GetValue();
            float relPosX = this.descriptor.offsetX.GetValue();
            float relPosY = this.descriptor.offsetY.GetValue();
            velX *= dirFactor;
            int curFlipFactor = dirFactor < 0 ? -1 : 1;

            relPosX *= curFlipFactor;

            if (angle != 0)
            {
                float newX, newY;

                // Both rotated components come from the unrotated pair, and the flags choose per
                // axis. For example, rotateVelY false keeps the vertical speed while X takes its
                // rotated value.
                GameMath.RotateVector(velX, velY, angle, out newX, out newY);
                if (this.descriptor.rotateVelX) velX = newX;
                if (this.descriptor.rotateVelY) velY = newY;

                float rotRelPosX, rotRelPosY;
                GameMath.RotateVector(relPosX, relPosY, angle, out rotRelPosX, out rotRelPosY);
                if (this.descriptor.rotateOffsetX) relPosX = rotRelPosX;
                if (this.descriptor.rotateOffsetY) relPosY = rotRelPosY;
            }

            // With relativePosition, only the offset and the effect are passed on, and
            // ParticleEmitter lets the particle add the effect's live position. Otherwise the
            // absolute spawn point plus the offset is used and no effect is passed.
            this.emitObject((this.descriptor.relativePosition ? 0 : posX) + relPosX,
                (this.descriptor.relativePosition ? 0 : posY) + relPosY, dirFactor, flip, velX, velY, 
                angle, this.descriptor, this.descriptor.relativePosition ? effect : null, 
                effect.Modifiers);
        }

        protected abstract void emitObject(float posX, float posY, float dirFactor, int flip, 
            float velX, float velY, float angle, EmitterDescriptor desc, EmitterEffect relativePosition,
            PhysicsParticleEffectType modifiers);

        public void Destroy()
        {
            this.Active = false;
        }
    }

    /// <summary>
    /// Sends each spawn to the physics system as an object type picked at random from
    /// physicsObjectIDs.
    /// </summary>
    internal class PhysicsEmitter : Emitter
    {
        private PhysicsSystem refPhysics;

        public PhysicsEmitter(EmitterDescriptor descriptor, PhysicsSystem physics)
            : base(descriptor)
        {
            this.refPhysics = physics;
        }

        protected override void emitObject(float posX, float posY, float dirFactor, int flip,
            float velX, float velY, float angle, EmitterDescriptor desc, EmitterEffect relativePosition, PhysicsParticleEffectType modifiers)
        {
            float curTorque = desc.torque.GetValue();
            // velX already carries dirFactor and any rotation, and dirFactor is applied again on
            // creation. Example: torque 2 and velX -3 after dirFactor -1 give -6, which is passed
            // on as 6.
            if (desc.torqueDependantOnVelX) curTorque *= velX;
            // desc.flip inverts the effect's flip for this emitter only.
            if (desc.flip) flip *= -1;
            string objectID = FRandom.RandomChoice(desc.physicsObjectIDs);

            this.refPhysics.CreatePhysicsObject(objectID, posX, posY, velX, velY,
                curTorque * dirFactor, desc.initialRotation.GetValue(), flip, modifiers);
        }
    }

    /// <summary>
    /// Sends each spawn to the particle system; flip becomes the particle's fallback facing when
    /// velX is zero.
    /// </summary>
    internal class ParticleEmitter : Emitter
    {
        private ParticlesSystem refParticles;

        public ParticleEmitter(EmitterDescriptor descriptor, ParticlesSystem particles)
            : base(descriptor)
        {
            this.refParticles = particles;
        }

        protected override void emitObject(float posX, float posY, float dirFactor, int flip, 
            float velX, float velY, float angle, EmitterDescriptor desc, EmitterEffect relativePosition,
            PhysicsParticleEffectType modifiers)
        {
            this.refParticles.CreateParticle(posX, posY, velX, velY, flip, relativePosition, desc.particleDescriptor);
        }
    }
}
