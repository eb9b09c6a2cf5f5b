/*
 * Keeps a fixed pool of Particle objects and tracks which slots are in use, with one list of
 * indices per drawing layer and one list of free slots. CreateParticle takes a free slot, sets up
 * the particle and files its index under the particle's layer. Update runs every active particle
 * and then returns each slot whose Dispose flag is set to the free list. Draw walks one layer.
 * Descriptors are read from XML on first request and cached by ID. SetContext must run before any
 * weather particle is created, LoadDispersionEffects before SpawnDispersion, and EmitterEffects
 * must be set before PlayEmitterEffect.
 */
using Telrato.FEmitterEffects;
using Telrato.FPhysics;
using DorneMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Telrato.FParticles
{
    /*
     * Verwaltet und zeichnet Partikel
     */
    public class ParticlesSystem
    {
		internal EmitterEffects EmitterEffects { get; set; }

		/// <summary>
		/// Cache keyed by the ID given to GetParticleDescriptor, which is a path relative to
		/// particleDescriptorsPath.
		/// </summary>
		Dictionary<string, ParticleDescriptor> particleDescriptors;
		string particleDescriptorsPath;

		internal ResourceLoadFuncs ResourceFuncs { get; private set; }

		// Array mit allen verfügbaren Partikel
		Particle[] allParticles;
		// pro Ebene gibt es eine Liste mit aktiven Partikeln, auf die in Allparticles verwiesen wird
		Dictionary<DrawingOrder, List<int>> activeParticles;
		// verweist auf freie Slots in allParticles
		List<int> inactiveParticles;

		internal ICamShake RefCamShake;
		internal IControllerRumble RefControllerRumble;
		internal ICollidesWithLevel RefLevelCollision;
		internal ICollidesWithWater RefWaterCollision;
		internal ICollidesWithShelter RefShelterCollision;

		/// <summary>
		/// These stay null until LoadDispersionEffects runs, and SpawnDispersion hands them to
		/// CreateParticle unchecked, so that order of calls is required.
		/// </summary>
		ParticleDescriptor descDispGrass;
		ParticleDescriptor descDispSwampGrass;
		ParticleDescriptor descDispHollow;
		ParticleDescriptor descDispCrops;
		ParticleDescriptor descDispGuts;
		ParticleDescriptor descDispBonesOnly;

		/**
		 * maxParticles ist die maximale Anzahl der Partikel.
		 */
		internal ParticlesSystem(string particleDescriptorsPath, IControllerRumble controllerRumble,
			int maxParticles, int availableProcessors, ResourceLoadFuncs resourceFuncs)
        {
            this.particleDescriptorsPath = particleDescriptorsPath;

            particleDescriptors = new Dictionary<string, ParticleDescriptor>();

			// Every Particle is created up front and its slot is reused, so maxParticles caps how
			// many can be alive at once.
			allParticles = Enumerable.Range(0, maxParticles).Select(i => new Particle()).ToArray();

			activeParticles = createActiveParticlesList(maxParticles);

			// All slots start free, for example [0, 1, 2] when maxParticles is 3.
			inactiveParticles = Enumerable.Range(0, maxParticles).ToList();

			RefControllerRumble = controllerRumble;

			ResourceFuncs = resourceFuncs;
		}

		/// <summary>
		/// Each layer list gets room for maxParticles entries, because a single layer may hold
		/// every particle.
		/// </summary>
		Dictionary<DrawingOrder, List<int>> createActiveParticlesList(int maxParticles)
		{
			Dictionary<DrawingOrder, List<int>> result = new Dictionary<DrawingOrder, List<int>>();

			foreach (DrawingOrder drawingOrder in GetDrawingOrders())
			{
				result.Add(drawingOrder, new List<int>(maxParticles));
			}

			return result;
		}

		public void SetContext(ICamShake camShake, ICollidesWithLevel levelCollision, 
			ICollidesWithWater waterCollision, ICollidesWithShelter shelterCollision)
		{
			RefCamShake = camShake;
			RefLevelCollision = levelCollision;
			RefWaterCollision = waterCollision;
			RefShelterCollision = shelterCollision;
		}

		public void LoadDispersionEffects()
		{
			// Going through GetParticleDescriptor also puts these descriptors into the cache.
			descDispGrass = GetParticleDescriptor("dispersion/dispersionGrass.xml");
			descDispSwampGrass = GetParticleDescriptor("dispersion/dispersionSwampGrass.xml");
			descDispHollow = GetParticleDescriptor("dispersion/dispersionHollow.xml");
			descDispCrops = GetParticleDescriptor("dispersion/dispersionCrops.xml");
			descDispGuts = GetParticleDescriptor("dispersion/dispersionGuts.xml");
			descDispBonesOnly = GetParticleDescriptor("dispersion/dispersionBonesOnly.xml");
		}

		/*
		 * aktualisiert alle Partikel (und entfernt tote)
		 */
		public void Update(float timeFactor, float camX, float camY)
		{
			// Particles are updated in place here and removed only afterwards in destroyParticles.
			// Each layer is walked over a copy, because a particle's disappear effect can create
			// particles in that same layer; those are first updated next frame.
			foreach (List<int> particles in activeParticles.Values)
			{
				foreach(int i in particles.ToArray())
				{
					allParticles[i].Update(timeFactor, camX, camY, this);
				}
			}

			// Slots are freed only after all updates, so the index lists stay unchanged while
			// particles are being updated.
			destroyParticles();
		}

		void destroyParticles()
		{
			foreach (List<int> particles in activeParticles.Values)
			{
				// The loop walks backwards so that RemoveAt does not shift entries that have not
				// been checked yet. Freed slots go to the end of the free list and CreateParticle
				// takes from the front, so the slot freed earliest is reused first.
				for (int i = particles.Count - 1; i >= 0; i--)
				{
					if (allParticles[particles[i]].Dispose)
					{
						inactiveParticles.Add(particles[i]);
						particles.RemoveAt(i);
                        // Nothing else changes or reads particleCount; ClearParticles does not
                        // touch it.
                        particleCount--;
					}
				}
			}
		}

		/*
		 * Löscht alle existierenden Partikel sofort
		 */
		public void ClearParticles()
		{
			// Only the index lists change here; each Particle keeps its state until Create reuses
			// its slot.
			foreach (List<int> particles in activeParticles.Values)
			{
				clearParticlesFromList(particles);
			}
		}

		void clearParticlesFromList(List<int> particles)
		{
			foreach (int i in particles)
			{
				inactiveParticles.Add(i);
			}
			particles.Clear();
		}

		public void Destroy()
		{
			// With the layer keys removed, Draw cannot be called again, and CreateParticle returns
			// at once because no slot is free.
			activeParticles.Clear();
			inactiveParticles.Clear();
		}

		public void Draw(DrawingOrder drawingOrder, float camX, float camY, float bloodBrightness, float brightness)
		{
			// The layer must be a key created in the constructor. Newest particles sit at the
			// front, so they are drawn first.
			List<int> particleList = activeParticles[drawingOrder];
			for (int i = 0; i < particleList.Count; i++)
			{
				allParticles[particleList[i]].Draw(camX, camY, bloodBrightness, brightness, this);
			}
		}

        int particleCount;

		public void CreateParticle(float posX, float posY, float velX, float velY, int dir,
            EmitterEffect relativePosition, ParticleDescriptor particleDescriptor)
		{
			// When the pool is full the request is dropped; no existing particle is replaced.
			if (inactiveParticles.Count <= 0)
			{
				return;
			}

            // Weather particles are not created where a 2 by 2 box at the position touches
            // shelter. This needs RefShelterCollision from SetContext.
            if (particleDescriptor.weatherParticle && RefShelterCollision.CollidesWithShelter(posX, posY, 2f, 2f))
            {
                return;
            }

			int index = inactiveParticles[0];
			inactiveParticles.RemoveAt(0);
			allParticles[index].Create(posX, posY, velX, velY, relativePosition, particleDescriptor, this, dir);
			// The layer is read from the particle after Create has set it up with the descriptor.
			// The index goes to the front of the list.
			activeParticles[allParticles[index].DrawingOrder].Insert(0, index);
		}

		public void CreateParticle(float posX, float posY, float velX, float velY, int dir,
			EmitterEffect relativePosition, string particleID)
		{
			// Loads and caches the descriptor on first use.
			ParticleDescriptor pd = GetParticleDescriptor(particleID);
			CreateParticle(posX, posY, velX, velY, dir, relativePosition, pd);
		}

		internal void SpawnDispersion(float posX, float posY, float velX, float velY,
			TileDispersion dispType)
		{
			ParticleDescriptor pd;
			switch (dispType)
			{
				case TileDispersion.Grass:
					pd = descDispGrass;
					break;
				case TileDispersion.SwampGrass:
					pd = descDispSwampGrass;
					break;
				case TileDispersion.Hollow:
					pd = descDispHollow;
					break;
				case TileDispersion.Crops:
					pd = descDispCrops;
					break;
				case TileDispersion.Guts:
					pd = descDispGuts;
					break;
				case TileDispersion.BonesOnly:
					pd = descDispBonesOnly;
					break;
				default:
					throw new Exception("unknown dispersion");
			}

			// Dispersion always uses direction 1 and no relative emitter.
			CreateParticle(posX, posY, velX, velY, 1, null, pd);
		}

		ParticleDescriptor loadParticleDescriptor(string particleID)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ParticleDescriptor));
			// For example, the ID "dispersion/dispersionGrass.xml" is read from under
			// particleDescriptorsPath, and FinishLoading receives the "dispersion" directory under
			// that path, so the descriptor's textures can be loaded from its own folder.
			string fn = StringHelp.AppendPath(particleDescriptorsPath, particleID);
			ParticleDescriptor result = (ParticleDescriptor)serializer.Deserialize(ResourceFuncs.LoadStream(fn));
			string dir = StringHelp.AppendPath(particleDescriptorsPath, StringHelp.GetDirectory(particleID));
			result.FinishLoading(dir, ResourceFuncs.LoadTexture);
			return result;
		}

		public ParticleDescriptor GetParticleDescriptor(string particleID)
		{
			ParticleDescriptor result;
			// Each ID is loaded once, and later calls return the same instance. If loading throws,
			// nothing is cached.
			if (!particleDescriptors.TryGetValue(particleID, out result))
			{
				result = loadParticleDescriptor(particleID);
				particleDescriptors.Add(particleID, result);
			}

			return result;
		}

		public void ReloadDescriptors()
		{
			// The new entries go into a fresh dictionary, so the cache being enumerated is not
			// modified. If any load throws, the old cache stays as it was. Only IDs that are
			// already cached get reloaded.
			Dictionary<string, ParticleDescriptor> newDescriptors = new Dictionary<string, ParticleDescriptor>();

			foreach (string key in particleDescriptors.Keys)
			{
				newDescriptors.Add(key, loadParticleDescriptor(key));
			}

			particleDescriptors = newDescriptors;
		}

		public void PlayEmitterEffect(float posX, float posY, int dirFactor, string effectID)
		{
			// dirFactor is passed for both direction arguments, with angle 0 and no modifiers.
			EmitterEffects.CreateEffectAndFire(posX, posY, dirFactor, dirFactor, 0f, effectID, 
				PhysicsParticleEffectType.none);
		}

		public static IEnumerable<Enum> GetDrawingOrders()
		{
			List<Enum> values = new List<Enum>();

			// The public static fields of an enum type are exactly its named members, so each
			// DrawingOrder value is returned boxed as Enum.
			foreach (System.Reflection.FieldInfo field in
				 DrawingOrder.Foreground.GetType().GetFields(
				 System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
			{
				values.Add((Enum)field.GetValue(DrawingOrder.Foreground));
			}

			return values;
		}
		
    }   
}
