/*
 * Owns the Farseer world, the physics object prototypes loaded from XML and the live physics
 * objects. The constructor scans a directory tree for prototypes, then creates the world; spawning
 * builds one object per prototype descriptor, joins them and trims the live list to the limit.
 * Update removes disposed objects, updates the rest and steps the world at most twice per call,
 * while Draw and the query methods read the same list. Entities spawned through
 * CreatePhysicsEntity are recorded so LoadState can rebuild them.
 */
namespace Telrato.FPhysics
{
	using Telrato.FEmitterEffects;
	using DorneMex;
	using global::FarseerPhysics.Collision;
	using global::FarseerPhysics.Common;
	using global::FarseerPhysics.Dynamics;
	using global::FarseerPhysics.Factories;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;
	using System.Xml.Serialization;

	public class PhysicsSystem
	{
		private const float PHYSICS_TIMESTEP = 0.0166666675f;

		private const float PHYSICS_TIMESTEP_FACTOR = 5f;

		private const float PHYSICS_TIMEFACTOR = 0.5f;

		/// <summary>
		/// Passed as the world's y gravity, so objects accelerate toward positive y.
		/// </summary>
		private const float PHYSICS_GRAVITY = 0.15f;

		/// <summary>
		/// Friction given to every level collision fixture.
		/// </summary>
		private const float PHYSICS_FRICTION_COEFFICIENT = 0.5f;

		/// <summary>
		/// Fixtures of the level collision bodies, kept so ClearLevelCollision can remove their
		/// bodies.
		/// </summary>
		private List<Fixture> staticBodies;

		/// <summary>
		/// Descriptor cache keyed by file path, filled by GetPhysicsObjectDescriptor and emptied by
		/// ReloadObjects.
		/// </summary>
		private Dictionary<string, PhysicsObjectDescriptor> phoDescriptors;

		/// <summary>
		/// Prototypes keyed by path relative to the objects directory, e.g. 'props/' plus the
		/// file's GetName result.
		/// </summary>
		private Dictionary<string, CompositePhysicsObjectDescriptor> phoPrototypes;

		private List<PhysicsObject> phObjects;

		/// <summary>
		/// Entities recorded by CreatePhysicsEntity; LoadState respawns them.
		/// </summary>
		private List<SavedPhysicsObject> savedObjects;

		/// <summary>
		/// Time accumulated but not yet consumed by world steps.
		/// </summary>
		private float physicsDelta;

		private int maxPhysicsObjects;

		private string physicsObjectsPath;

		/// <summary>
		/// World steps run by the last Update: 0, 1 or 2.
		/// </summary>
		public int PhysicsSteps
		{
			get;
			private set;
		}

		public int PhysicsObjects
		{
			get
			{
				return this.phObjects.Count;
			}
		}

		public Telrato.FEmitterEffects.EmitterEffects EmitterEffects
		{
			get;
			set;
		}

		public ICollidesWithBullet BulletCollision
		{
			get;
			set;
		}

		public ICollidesWithWater WaterCollision
		{
			get;
			set;
		}

		public World World
		{
			get;
			private set;
		}

		public ResourceLoadFuncs ResourceLoadFuncs
		{
			get;
			private set;
		}

		/// <summary>
		/// Prototypes are loaded here, so malformed XML or a duplicate key makes construction
		/// throw.
		/// </summary>
		public PhysicsSystem(string physicsObjectsDir, int maxPhysicsObjects, float worldWidth, float worldHeight, ResourceLoadFuncs resourceFuncs)
		{
			this.maxPhysicsObjects = maxPhysicsObjects;
			this.physicsObjectsPath = physicsObjectsDir;
			this.ResourceLoadFuncs = resourceFuncs;
			this.physicsDelta = 0f;
			this.phObjects = new List<PhysicsObject>(maxPhysicsObjects);
			this.savedObjects = new List<SavedPhysicsObject>();
			this.phoDescriptors = new Dictionary<string, PhysicsObjectDescriptor>();
			this.phoPrototypes = new Dictionary<string, CompositePhysicsObjectDescriptor>();
			this.loadPhysicsObjects(physicsObjectsDir, "");
			this.precacheSounds();
			// The world is built after loading, so descriptors cannot touch it.
			this.World = new World(new Microsoft.Xna.Framework.Vector2(0f, PHYSICS_GRAVITY));
			this.staticBodies = new List<Fixture>();
		}

		private void precacheSounds()
		{
			new List<string>().ForEach((string s) => {
				this.ResourceLoadFuncs.LoadSound(s);
			});
		}

		public void CreatePhysicsEntity(float posX, float posY, string id)
		{
			this.createPhysicsEntity(posX, posY, id, true);
		}

		/// <summary>
		/// posX, posY are the top-left corner; half the prototype's size is added to get the
		/// centre. Only with save set is the entity recorded, so LoadState's respawns add no
		/// duplicates.
		/// </summary>
		private void createPhysicsEntity(float posX, float posY, string id, bool save)
		{
			CompositePhysicsObjectDescriptor item = this.phoPrototypes[id];
			this.CreatePhysicsObject(id, posX + item.Width / 2f, posY + item.Height / 2f, 0f, 0f, 0f, 1f, 1, PhysicsParticleEffectType.none);
			if (save)
			{
				this.savedObjects.Add(new SavedPhysicsObject()
				{
					PosX = posX,
					PosY = posY,
					Type = id
				});
			}
		}

		public PhysicsObject CreatePhysicsObject(string physicsObjectID, float posX, float posY, float forcex, float forcey, float torque, float initialRotation, int flip, PhysicsParticleEffectType modifiers)
		{
			// An unknown ID throws KeyNotFoundException.
			return this.CreatePhysicsObjectFromPrototype(this.phoPrototypes[physicsObjectID], posX, posY, forcex, forcey, torque, initialRotation, flip, modifiers);
		}

		/// <summary>
		/// Spawns every descriptor of the prototype and returns the main object: the first one
		/// unless another's id equals mainObjectID. The prototype needs at least one object, or
		/// SetRotation is reached with null.
		/// </summary>
		internal PhysicsObject CreatePhysicsObjectFromPrototype(CompositePhysicsObjectDescriptor prototypeCollection, float posX, float posY, float forcex, float forcey, float torque, float initialRotation, int flip, PhysicsParticleEffectType modifiers)
		{
			PhysicsObject physicsObject = null;
			Dictionary<string, PhysicsObject> objectsByID = new Dictionary<string, PhysicsObject>();
			foreach (PhysicsObjectDescriptor obj in prototypeCollection.objects)
			{
				// Objects with isInfluencedByForce off start with no force or torque.
				float objForceX = (obj.isInfluencedByForce ? forcex : 0f);
				float objForceY = (obj.isInfluencedByForce ? forcey : 0f);
				float objTorque = (obj.isInfluencedByForce ? torque : 0f);
				// flip mirrors only the x offset: offset x 10 with flip -1 places the object at
				// posX - 10.
				PhysicsObject newObject = new PhysicsObject(obj, posX + obj.offset.x * flip, posY + obj.offset.y, objForceX, objForceY, objTorque, flip, modifiers, this, this.EmitterEffects);
				this.phObjects.Add(newObject);
				if (physicsObject == null)
				{
					physicsObject = newObject;
				}
				else if (prototypeCollection.mainObjectID != null && obj.id == prototypeCollection.mainObjectID)
				{
					physicsObject = newObject;
				}
				if (obj.id != null)
				{
					// A repeated id within one prototype makes Add throw.
					objectsByID.Add(obj.id, newObject);
				}
			}
			// Joint ends are matched by id; an unknown child stays null, and a joint without a
			// found parent is skipped.
			foreach (PhysicsJointDescriptor joint in prototypeCollection.joints)
			{
				PhysicsObject parent = null;
				if (joint.parent != null)
				{
					objectsByID.TryGetValue(joint.parent, out parent);
				}
				PhysicsObject child = null;
				if (joint.child != null)
				{
					objectsByID.TryGetValue(joint.child, out child);
				}
				if (parent != null)
				{
					joint.CreateJoint(this.World, parent, child, posX, posY, flip);
				}
			}
			physicsObject.SetRotation(initialRotation);
			// The limit is checked after all parts are added, so freshly added parts count toward
			// it.
			this.enforcePhysicsLimit();
			return physicsObject;
		}

		/// <summary>
		/// Sort key for culling: low-priority objects come first (-1), high-priority last
		/// (MaxValue), others by TimeToLive, smallest first.
		/// </summary>
		private float orderByTTL(PhysicsObject obj)
		{
			if (obj.HighPriority)
			{
				return float.MaxValue;
			}
			if (obj.LowPriority)
			{
				return -1f;
			}
			return obj.TimeToLive;
		}

		/// <summary>
		/// Nothing happens until the count exceeds the limit. Objects more than 5 over it disappear
		/// at once and the rest of the excess fades out, both in orderByTTL order. E.g. limit 100,
		/// count 108: 3 disappear (108 - 105), count drops to 105, then 5 fade, leaving 100 not
		/// culled.
		/// </summary>
		private void enforcePhysicsLimit()
		{
			int objCountWithNewOnes = this.phObjects.Count;
			if (objCountWithNewOnes < this.maxPhysicsObjects)
			{
				return;
			}
			// The query is deferred, so it is sorted anew each time it is enumerated.
			IEnumerable<PhysicsObject> physicsObjects = 
				from o in this.phObjects
				orderby this.orderByTTL(o)
				select o;
			int disappearCount = Math.Max(0, objCountWithNewOnes - (this.maxPhysicsObjects + 5));
			if (disappearCount > 0)
			{
				foreach (PhysicsObject physicsObject in physicsObjects.Take(disappearCount))
				{
					physicsObject.Disappear();
					objCountWithNewOnes--;
				}
			}
			physicsObjects = physicsObjects.Skip(disappearCount);
			foreach (PhysicsObject physicsObject in physicsObjects.TakeWhile(pho => objCountWithNewOnes > this.maxPhysicsObjects))
			{
				objCountWithNewOnes--;
				physicsObject.FadeOut();
			}
		}

		/// <summary>
		/// Joins parent and child with an angle joint at (relPosX, relPosY) from the parent's
		/// centre, swinging through maxAngle degrees as descriptor angle joints do. softness is
		/// dropped: the physics engine's angle joint has no setting it could map to.
		/// </summary>
		public void CreateJoint(PhysicsObject parent, PhysicsObject child, float relPosX, float relPosY, float maxAngle, float softness)
		{
			PhysicsJointDescriptor angleJoint = new PhysicsJointDescriptor()
			{
				type = PhysicsJointType.Revolute,
				offset = new Vec2() { x = relPosX, y = relPosY },
				maxAngle = maxAngle
			};
			angleJoint.CreateJoint(this.World, parent, child, parent.CenterX, parent.CenterY, 1);
		}

		/// <summary>
		/// posX, posY are the centre of the box, converted to Farseer units along with its size.
		/// The fixture is in category 1 and collides only with category 2.
		/// </summary>
		public void CreateStaticObject(float posX, float posY, float width, float height)
		{
			Microsoft.Xna.Framework.Vector2 position = Conversion.ToFarseer(new Microsoft.Xna.Framework.Vector2(posX, posY));
			Microsoft.Xna.Framework.Vector2 size = Conversion.ToFarseer(new Microsoft.Xna.Framework.Vector2(width, height));
			Body body = new Body(this.World)
			{
				IsStatic = true,
				Position = position
			};
			// Density 100 with no offset from the body's position.
			Fixture fixture = FixtureFactory.AttachRectangle(size.X, size.Y, 100f, new Microsoft.Xna.Framework.Vector2(0f, 0f), body);
			fixture.Body.IsStatic = true;
			fixture.CollisionCategories = Category.Cat1;
			fixture.CollidesWith = Category.Cat2;
			fixture.Friction = PHYSICS_FRICTION_COEFFICIENT;
			this.staticBodies.Add(fixture);
		}

		/// <summary>
		/// Destroy is called on each flagged object before the helper drops flagged entries from
		/// phObjects.
		/// </summary>
		private void removeDisposedObjects()
		{
			foreach (PhysicsObject phObject in this.phObjects)
			{
				if (!phObject.Dispose)
				{
					continue;
				}
				phObject.Destroy();
			}
			DorneMex.CollectionHelp.RemoveAll(this.phObjects, pho => pho.Dispose);
		}

		/// <summary>
		/// Disposed objects are cleared before the per-object updates, so flagged objects are not
		/// updated.
		/// </summary>
		public void Update(float timefactor, float spectatorPosX)
		{
			this.removeDisposedObjects();
			for (int i = 0; i < this.phObjects.Count; i++)
			{
				this.phObjects[i].Update(timefactor, spectatorPosX);
			}
			// Elapsed time is halved before being split into 1/60 s steps.
			this.physicsDelta += timefactor * PHYSICS_TIMEFACTOR;
			// At most two steps per call; leftover time stays in physicsDelta. E.g. delta 0 and
			// timefactor 0.05: delta 0.025, 1 step, 0.00833 left.
			int steps = Math.Min((int)(this.physicsDelta / PHYSICS_TIMESTEP), 2);
			for (int j = 0; j < steps; j++)
			{
				// Each step advances the world by 5 × 1/60 s, not by the accumulated time.
				this.World.Step(PHYSICS_TIMESTEP * PHYSICS_TIMESTEP_FACTOR);
			}
			this.physicsDelta -= steps * PHYSICS_TIMESTEP;
			this.PhysicsSteps = steps;
		}

		public void CreateLevelCollision(List<PhysicsCollisionRect> collisionRects)
		{
			foreach (PhysicsCollisionRect collisionRect in collisionRects)
			{
				// Rects are given by corner, so half the size is added to pass the centre.
				this.CreateStaticObject(collisionRect.X + collisionRect.Width / 2f, collisionRect.Y + collisionRect.Height / 2f, collisionRect.Width, collisionRect.Height);
			}
		}

		/// <summary>
		/// Only level collision bodies are removed; physics objects stay.
		/// </summary>
		public void ClearLevelCollision()
		{
			foreach (Fixture staticBody in this.staticBodies)
			{
				this.World.RemoveBody(staticBody.Body);
			}
			this.staticBodies.Clear();
		}

		/// <summary>
		/// Recursive scan: files with an XML extension in any case and a physicsObjectDescriptor
		/// root become prototypes keyed by prefix plus name; each subdirectory extends the prefix
		/// with its name and '/'. A duplicate key throws.
		/// </summary>
		public void loadPhysicsObjects(string path, string prefix)
		{
			foreach (string file in this.ResourceLoadFuncs.EnumerateFiles(path))
			{
				if (DorneMex.StringHelp.GetExtension(file).ToUpper() != "XML")
				{
					continue;
				}
				XDocument xDocument = XDocument.Load(this.ResourceLoadFuncs.LoadStream(file));
				if (xDocument.Root.Name != "physicsObjectDescriptor")
				{
					continue;
				}
				string key = string.Concat(prefix, DorneMex.StringHelp.GetName(file));
				CompositePhysicsObjectDescriptor compositePhysicsObjectDescriptor = new CompositePhysicsObjectDescriptor(xDocument, this.ResourceLoadFuncs, path);
				this.phoPrototypes.Add(key, compositePhysicsObjectDescriptor);
			}
			foreach (string dir in this.ResourceLoadFuncs.EnumerateDirectories(path))
			{
				string name = DorneMex.StringHelp.GetName(dir);
				this.loadPhysicsObjects(dir, string.Concat(prefix, name, "/"));
			}
		}

		/// <summary>
		/// Each path is deserialized once; later calls return the same cached instance.
		/// </summary>
		internal PhysicsObjectDescriptor GetPhysicsObjectDescriptor(string filePath)
		{
			PhysicsObjectDescriptor physicsObjectDescriptor;
			if (!this.phoDescriptors.TryGetValue(filePath, out physicsObjectDescriptor))
			{
				physicsObjectDescriptor = (PhysicsObjectDescriptor)(new XmlSerializer(typeof(PhysicsObjectDescriptor))).Deserialize(this.ResourceLoadFuncs.LoadStream(filePath));
				this.phoDescriptors.Add(filePath, physicsObjectDescriptor);
			}
			return physicsObjectDescriptor;
		}

		/// <summary>
		/// Every object gets the call with the layer forwarded, whatever layer it belongs to.
		/// </summary>
		public void Draw(DrawingOrder order, float camX, float camY, float bloodBrightness, float brightness)
		{
			for (int i = 0; i < this.phObjects.Count; i++)
			{
				this.phObjects[i].Draw(order, camX, camY, bloodBrightness, brightness);
			}
		}

		/// <summary>
		/// Draws jointTex centred on each joint's first world anchor, converted back from Farseer
		/// units and offset by the camera.
		/// </summary>
		public void DrawJoints(float camX, float camY, Texture2D jointTex)
		{
			foreach (FarseerPhysics.Dynamics.Joints.Joint joint in this.World.JointList)
			{
				Microsoft.Xna.Framework.Vector2 anchor = Conversion.FromFarseer(joint.WorldAnchorA);
				DorneMex.FVideo.XNAVideo.Instance.Draw(jointTex, anchor.X - camX - jointTex.Width / 2f, anchor.Y - camY - jointTex.Height / 2f, 0f);
			}
		}

		/// <summary>
		/// Objects are boxed from centre and size and kept if the box overlaps the area.
		/// </summary>
		public List<PhysicsObject> getObjectsInArea(float left, float top, float width, float height)
		{
			List<PhysicsObject> physicsObjects = new List<PhysicsObject>();
			foreach (PhysicsObject phObject in this.phObjects)
			{
				if (!DorneMex.GameMath.BoxCollision(left, top, width, height, phObject.CenterX - phObject.Width / 2f, phObject.CenterY - phObject.Height / 2f, phObject.Width, phObject.Height))
				{
					continue;
				}
				physicsObjects.Add(phObject);
			}
			return physicsObjects;
		}

		public void SaveState()
		{
		}

		/// <summary>
		/// Destroys and drops all live objects, then respawns each recorded entity without
		/// recording it again.
		/// </summary>
		public void LoadState()
		{
			foreach (PhysicsObject phObject in this.phObjects)
			{
				phObject.Destroy();
			}
			this.phObjects.Clear();
			this.removeDisposedObjects();
			foreach (SavedPhysicsObject savedObject in this.savedObjects)
			{
				this.createPhysicsEntity(savedObject.PosX, savedObject.PosY, savedObject.Type, false);
			}
		}

		/// <summary>
		/// Level collision and recorded entities are kept.
		/// </summary>
		public void ClearPhysics()
		{
			foreach (PhysicsObject phObject in this.phObjects)
			{
				phObject.Destroy();
			}
			this.phObjects.Clear();
		}

		/// <summary>
		/// Empties both caches and rescans the same directory; the world and level collision are
		/// kept.
		/// </summary>
		public void ReloadObjects()
		{
			this.ClearPhysics();
			this.phoPrototypes.Clear();
			this.phoDescriptors.Clear();
			this.loadPhysicsObjects(this.physicsObjectsPath, "");
		}

		private struct SavedPhysicsObject
		{
			public string Type;

			public float PosX;

			public float PosY;
		}
	}
}
