/*
 * Bundles the particle, physics and emitter-effect systems behind one object. The particle and
 * physics systems are built first, because EmitterEffects loads its effect files through the
 * particle system. Both systems are then pointed back at the emitter effects. Each Update runs
 * physics, then particles, then effects. Each Draw handles one drawing order, particles before
 * physics objects.
 */
using Telrato.FParticles;
using DorneMex.FVideo;
using Telrato.FPhysics;
using Telrato.FEmitterEffects;

namespace Telrato
{
    public class Particles
    {
        public ParticlesSystem ParticlesSystem { get; private set; }
        public PhysicsSystem PhysicsSystem { get; private set; }
        public EmitterEffects EmitterSystem { get; private set; }

        public Particles(string particleDescriptorsPath, int maxParticles, string physicsObjectsPath,
            int maxPhysicsObjects, string effectFilesPath, float worldWidth, float worldHeight,
            IControllerRumble controllerRumble, int availableProcessors, ResourceLoadFuncs resourceFuncs)
        {
            this.ParticlesSystem = new ParticlesSystem(particleDescriptorsPath, controllerRumble,
                maxParticles, availableProcessors, resourceFuncs);
            this.PhysicsSystem = new PhysicsSystem(physicsObjectsPath, maxPhysicsObjects,
                worldWidth, worldHeight, resourceFuncs);
            this.EmitterSystem = new EmitterEffects(effectFilesPath, this.ParticlesSystem,
                this.PhysicsSystem);

            // The particle system already got this link inside the EmitterEffects constructor; the
            // physics system gets it only here.
            this.ParticlesSystem.EmitterEffects = this.EmitterSystem;
            this.PhysicsSystem.EmitterEffects = this.EmitterSystem;
        }

        /// <summary>
        /// Supplies the collision, camera-shake and bullet services the systems consult; water
        /// collision goes to both.
        /// </summary>
        public void SetContext(ICamShake camShake, ICollidesWithLevel levelCollision,
            ICollidesWithWater waterCollision, ICollidesWithShelter shelterCollision, ICollidesWithBullet bulletCollision)
        {
            this.ParticlesSystem.SetContext(camShake, levelCollision, waterCollision, shelterCollision);
            this.PhysicsSystem.BulletCollision = bulletCollision;
            this.PhysicsSystem.WaterCollision = waterCollision;
        }

        public void Update(float timeFactor, float spectatorPosX, float camX, float camY)
        {
            this.PhysicsSystem.Update(timeFactor, spectatorPosX);
            this.ParticlesSystem.Update(timeFactor, camX, camY);
            // Effects update last, so anything their emitters spawn in this call comes after this
            // frame's physics and particle updates.
            this.EmitterSystem.Update(timeFactor);
        }

        public void Draw(DrawingOrder order, float camX, float camY, float bloodBrightness,
            float brightness)
        {
            this.ParticlesSystem.Draw(order, camX, camY, bloodBrightness, brightness);
            // Physics objects are drawn after particles of the same order.
            this.PhysicsSystem.Draw(order, camX, camY, bloodBrightness, brightness);
        }
    }
}
