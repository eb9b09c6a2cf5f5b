/*
 * Groups the emitters of one effect, loads effect definitions from XML, and tracks live effects.
 * EmitterEffect forwards its shared position, previous position, direction, flip and angle to each
 * emitter on Fire and Update, and counts as active while any emitter is. EmitterDescriptor is
 * deserialized from each emitter element and finished by resolving its particle descriptor.
 * EmitterEffects maps relative file paths to descriptors and creates effects from them. Each of
 * its Updates destroys inactive fire-and-forget effects before updating every effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorneMex;
using Telrato.FEmitterEffects;
using System.Xml.Serialization;
using System.IO;
using Telrato.FParticles;
using System.Xml.Linq;
using Telrato.FPhysics;

namespace Telrato.FEmitterEffects
{
    /// <summary>
    /// Holds the emitters built from one EmitterEffectDescriptor, in descriptor order.
    /// </summary>
    public class EmitterEffect
    {
        private List<Emitter> emitters;
        private ParticlesSystem refParticles;
        private PhysicsSystem refPhysics;
        private int flip;
        private float dirFactor;
        /// <summary>
        /// The previous position. Emitters spread spawns between it and PosX/PosY, so a moving
        /// caller must refresh both through SetPosition to get spawns along its path.
        /// </summary>
        private float oldX, oldY;
        private float angle;

        /// <summary>
        /// An effect with no emitters is never active, so a managed one is removed on the next
        /// EmitterEffects.Update.
        /// </summary>
        public bool Active
        {
            get
            {
                foreach (Emitter em in emitters)
                {
                    if (em.Active) return true;
                }
                return false;
            }
        }

        public float PosX { get; private set; }
        public float PosY { get; private set; }

        public PhysicsParticleEffectType Modifiers { get; set; }

        public EmitterEffect(float posX, float posY, float dirFactor, EmitterEffectDescriptor descriptor, ParticlesSystem particles, PhysicsSystem physics)
        {
            emitters = new List<Emitter>();
            PosX = posX;
            PosY = posY;
            // Old equals new at construction, so a Fire before any SetPosition places every burst
            // particle on the same point.
            oldX = posX;
            oldY = posY;
            this.dirFactor = dirFactor;
            angle = 0;
            flip = 1;
            this.refParticles = particles;
            this.refPhysics = physics;

            foreach (EmitterDescriptor desc in descriptor.emitterDescriptors)
            {
                // A type matching neither case adds no emitter.
                switch (desc.emitterType)
                {
                    case EmitterType.particles:
                        this.emitters.Add(new ParticleEmitter(desc, this.refParticles));
                        break;
                    case EmitterType.physics:
                        this.emitters.Add(new PhysicsEmitter(desc, this.refPhysics));
                        break;
                }
            }
        }

        public void Fire()
        {
            foreach (Emitter em in this.emitters)
            {
                // Passing this lets relative-position particles follow the effect and gives
                // emitters its current Modifiers.
                em.Fire(this.PosX, this.PosY, this.oldX, this.oldY, this.dirFactor, this.flip, this.angle, this);
            }
        }

        public void Update(float timeFactor)
        {
            foreach (Emitter em in this.emitters)
            {
                // oldX/oldY are not advanced here; the same segment is reused until SetPosition
                // changes it.
                em.Update(timeFactor, this.PosX, this.PosY, this.oldX, this.oldY, this.dirFactor, this.flip, this.angle, this);
            }
        }

        public void Stop()
        {
            if (this.emitters != null)
            {
                foreach (Emitter em in this.emitters)
                {
                    em.Stop();
                }
            }
        }

        public void Destroy()
        {
        }

        public void SetPosition(float x, float y, float oldX, float oldY)
        {
            this.PosX = x;
            this.PosY = y;
            this.oldX = oldX;
            this.oldY = oldY;
        }

        public void SetPosition(float x, float y)
        {
            // Old is set equal to new, so the next spawns are not spread across a jump.
            this.SetPosition(x, y, x, y);
            
        }

        public void SetDirection(float dirFactor)
        {
            this.dirFactor = dirFactor;
        }

        public void SetFlip(int flip)
        {
            // Any non-positive value, including 0, becomes -1.
            if (flip > 0)
            {
                this.flip = 1;
            }
            else
            {
                this.flip = -1;
            }
        }

        public void SetAngle(float angle)
        {
            this.angle = angle;
        }
    }

    #region descriptions

    [XmlRoot("emitter")]
    public class EmitterDescriptor
    {
        /// <summary>
        /// type and emitOnce are attributes; the other public fields are read from child elements
        /// of the same name.
        /// </summary>
        [XmlAttribute("type")]
        public EmitterType emitterType;

        [XmlAttribute("emitOnce")]
        public bool emitOnce = true;
        /// <summary>
        /// A RandomValue the file leaves out stays inactive; a stream without activeTime runs
        /// until Stop.
        /// </summary>
        public RandomValue activationDelay = new RandomValue();
        public RandomValue activeTime;
        /// <summary>
        /// In burst mode only the integer part counts, so 2.7 gives 2. In stream mode it is
        /// particles per unit of the time passed to Update.
        /// </summary>
        public float particleRate = 1;
        public bool rotateOffsetX = true;
        public bool rotateOffsetY = true;
        public RandomValue offsetX = new RandomValue();
        public RandomValue offsetY = new RandomValue();
        public RandomValue velX = new RandomValue();
        public bool rotateVelX = true;
        public RandomValue velY = new RandomValue();
        public bool rotateVelY = true;
        public RandomValue torque = new RandomValue();
        public bool torqueDependantOnVelX;
        public RandomValue initialRotation = new RandomValue();
        /// <summary>
        /// Read from a physicsObjectIDs element holding physicsObjectID children; PhysicsEmitter
        /// picks one of them at random per spawn.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("physicsObjectID")]
        public string[] physicsObjectIDs;
        public bool flip;
        [XmlIgnore]
        public ParticleDescriptor particleDescriptor;

        public string particleFile;
        public bool relativePosition;
        /// <summary>
        /// Must run before emitters are built, since ParticleEmitter hands particleDescriptor to
        /// every particle; physics emitters leave it null.
        /// </summary>
        public void FinishLoading(ParticlesSystem particles)
        {
            if (this.emitterType == EmitterType.particles)
            {
                this.particleDescriptor = particles.GetParticleDescriptor(this.particleFile);
            }
        }
    }

    public class EmitterEffectDescriptor
    {
        public List<EmitterDescriptor> emitterDescriptors;

        public EmitterEffectDescriptor(XDocument doc, ParticlesSystem particles)
        {
            XmlSerializer emitterSerializer = new XmlSerializer(typeof(EmitterDescriptor));

            // Each emitter element under the root is deserialized on its own with the shared
            // serializer, which accepts it because the root name is emitter. Document order
            // becomes emitter order.
            this.emitterDescriptors = doc.Root.Elements("emitter").Select(emEl =>
                (EmitterDescriptor)emitterSerializer.Deserialize(emEl.CreateReader())).ToList();

            foreach (EmitterDescriptor desc in emitterDescriptors)
            {
                desc.FinishLoading(particles);
            }
        }
    }

    #endregion 


    /// <summary>
    /// Effects from CreateEffect stay until DestroyEffect or ClearEffects. Effects from
    /// CreateEffectAndFire are also listed in effectsManagedBySystem and are destroyed once
    /// inactive.
    /// </summary>
    public class EmitterEffects
    {
        private Dictionary<string, EmitterEffectDescriptor> effectDescriptors;
        private List<EmitterEffect> allEffects;
        private List<EmitterEffect> effectsManagedBySystem;
        private string effectFilesPath;
        private ParticlesSystem refParticles;
        private PhysicsSystem refPhysics;

        /// <summary>
        /// Counts every live effect, managed or held by a caller.
        /// </summary>
        public int EffectCount
        {
            get
            {
                return this.allEffects.Count;
            }
        }

        public EmitterEffects(string effectFilesPath, ParticlesSystem particles, PhysicsSystem physics)
        {
            this.refParticles = particles;
            this.refParticles.EmitterEffects = this;
            this.refPhysics = physics;
            this.effectDescriptors = new Dictionary<string, EmitterEffectDescriptor>();
            this.allEffects = new List<EmitterEffect>();
            this.effectsManagedBySystem = new List<EmitterEffect>();
            this.effectFilesPath = effectFilesPath;
            // Loading reads refParticles.ResourceFuncs and its particle descriptors, so the
            // particle system must be set up before this constructor runs.
            this.loadEffectDescriptors(effectFilesPath);
        }

        /// <summary>
        /// Inactive managed effects are removed first, iterating backwards so removal does not
        /// shift unvisited entries; the rest are then updated, over a copy of the list, because an
        /// emitter's new physics object adds its own effects; those are first updated next frame.
        /// </summary>
        public void Update(float timeFactor)
        {
            for (int i = this.effectsManagedBySystem.Count - 1; i >= 0; i--)
            {
                if (!this.effectsManagedBySystem[i].Active)
                {
                    this.DestroyEffect(this.effectsManagedBySystem[i]);
                }
            }

            foreach (EmitterEffect em in this.allEffects.ToArray())
            {
                em.Update(timeFactor);
            }
        }

        private void loadEffectDescriptors(string effectFilesDirectory)
        {
            this.effectDescriptors.Clear();
            this.recursiveLoadEffectDescriptors(effectFilesDirectory, "");
        }

        /// <summary>
        /// Keys are file names without extension prefixed by their subfolder path, e.g. a file in
        /// "blood" named "splash" becomes the "blood" + "splash" path key, written Windows-style
        /// as CreateEffect looks it up; a duplicate key makes Add throw.
        /// </summary>
        private void recursiveLoadEffectDescriptors(string curDirectory, string prefix)
        {
            ResourceLoadFuncs resourceFuncs = this.refParticles.ResourceFuncs;

            foreach (string path in resourceFuncs.EnumerateFiles(curDirectory))
            {
                // The extension is compared upper-cased, so both xml and XML files load; any other
                // file is skipped.
                if (StringHelp.GetExtension(path).ToUpper() == "XML")
                {
                    Stream file = resourceFuncs.LoadStream(path);

                    EmitterEffectDescriptor descriptor = new EmitterEffectDescriptor(
                        XDocument.Load(file), this.refParticles);
                    this.effectDescriptors.Add(StringHelp.AppendPath(prefix, StringHelp.GetName(path)).ToWindowsPath(), descriptor);
                }
            }

            foreach (string dir in resourceFuncs.EnumerateDirectories(curDirectory))
            {
                recursiveLoadEffectDescriptors(dir, StringHelp.AppendPath(prefix, StringHelp.GetName(dir)));
            }
        }

        public void ClearEffects()
        {
            foreach (EmitterEffect effect in this.allEffects)
            {
                effect.Destroy();
            }
            this.allEffects.Clear();
            this.effectsManagedBySystem.Clear();
        }

        public EmitterEffect CreateEffect(float posX, float posY, float dirFactor, 
            string effectFile)
        {
            // The name goes through ToWindowsPath to match the keys built at load. A name with no
            // loaded descriptor makes the dictionary indexer throw KeyNotFoundException.
            EmitterEffect newEffect = new EmitterEffect(
                posX, posY, dirFactor, this.effectDescriptors[
                StringHelp.ToWindowsPath(effectFile)], this.refParticles, this.refPhysics);
            this.allEffects.Add(newEffect);
            return newEffect;
        }

        public void DestroyEffect(EmitterEffect effect)
        {
            // A null is ignored, and an effect that is in only one list is still removed from it.
            if (effect != null)
            {
                this.allEffects.Remove(effect);
                if (this.effectsManagedBySystem.Contains(effect)) this.effectsManagedBySystem.Remove(effect);
                effect.Destroy();
            }
        }

        public void CreateEffectAndFire(float posX, float posY, float dirFactor, string effectFile)
        {
            // flip is dirFactor truncated toward zero: -1 gives -1 and 1 gives 1, but 0.9 gives 0,
            // which SetFlip turns into -1.
            this.CreateEffectAndFire(posX, posY, dirFactor, (int)dirFactor, 0, effectFile, 
                PhysicsParticleEffectType.none);
        }

        public void CreateEffectAndFire(float posX, float posY, float dirFactor, float angle,
            string effectFile)
        {
            this.CreateEffectAndFire(posX, posY, dirFactor, (int)dirFactor, angle, effectFile, 
                PhysicsParticleEffectType.none);
        }

        public void CreateEffectAndFire(float posX, float posY, float dirFactor, int flip, 
            float angle, string effectFile, PhysicsParticleEffectType modifiers)
        {
            EmitterEffect newEffect = this.CreateEffect(posX, posY, dirFactor, effectFile);
            // Angle and flip are set before Fire because Fire can spawn at once when an emitter
            // has no activation delay.
            newEffect.SetAngle(angle);
            newEffect.SetFlip(flip);
            // OR-ing adds the given flags to any the effect already carries.
            newEffect.Modifiers |= modifiers;
            newEffect.Fire();
            // It is registered after Fire, so an effect whose emitters are all zero-delay bursts
            // is already inactive and is removed on the next Update.
            this.effectsManagedBySystem.Add(newEffect);
        }

        public void SpawnDispersion(float posX, float posY, float velX, float velY, 
            TileDispersion dispType)
        {
            this.refParticles.SpawnDispersion(posX, posY, velX, velY, dispType);
        }

        public void ReloadDescriptors()
        {
            // Effects created earlier keep the descriptor objects their emitters were built with.
            this.effectDescriptors.Clear();
            this.loadEffectDescriptors(this.effectFilesPath);
        }
    }
}
