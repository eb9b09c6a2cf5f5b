/*
 * Describes one physics object as read from XML and, once FinishLoading runs, turns it into a
 * Farseer collision polygon. FinishLoading loads the texture, takes the size from customShape if
 * given or else from the texture, builds a rectangle or ellipse around the body origin, shifts it
 * by customShape's offset and stores it in Shape with weight as density.
 */
namespace Telrato.FPhysics
{
	using FarseerPhysics;
	using FarseerPhysics.Collision.Shapes;
	using FarseerPhysics.Common;
	using FarseerPhysics.Factories;
	using DorneMex;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using System.Linq;
	using System.Xml.Serialization;

	[XmlRoot("physicsObject")]
	public class PhysicsObjectDescriptor
	{
		private const int EllipseEdges = 8;

		[XmlIgnore]
		public string TypeID;

		/// <summary>
		/// Names the object within its prototype so joints and mainObjectID can refer to it;
		/// unnamed objects cannot be joined.
		/// </summary>
		[XmlAttribute]
		public string id;

		public bool enemyCollision;

		public bool onlyLevelCollision = true;

		public float damageByEnemy;

		public bool bulletCollision;

		public bool destructible;

		public float health = 1.0f;

		public RandomValue timeToLive;

		public float fadeOutTime = 2.0f;

		public float weight;

		public float frictionCoefficient = 0.5f;

		public bool isInfluencedByForce = true;

		/// <summary>
		/// Offset from the spawn point; PhysicsSystem multiplies x by flip, so flip -1 mirrors it.
		/// </summary>
		public Vec2 offset = new Vec2();

		public bool kickable = true;

		public DrawingOrder drawingOrder = DrawingOrder.Background;

		public PhysicsObjectCollisionShape collisionShape = PhysicsObjectCollisionShape.Ellipse;

		[XmlElement("tex")]
		public string texturePath;

		[XmlArrayItem("destructionEffect")]
		[XmlArray]
		public string[] destructionEffects = new string[0];

		public bool ignoreGravity;

		public PhysicsObjectFadeOutStyle fadeOutStyle = PhysicsObjectFadeOutStyle.FadeOut;

		public bool blood;

		public string hitSound;

		public bool lowPriority;

		public bool highPriority;

		[XmlIgnore]
		public Texture2D texture;

		public CustomShape customShape;

		[XmlArrayItem("effect")]
		[XmlArray]
		public PhysicsObjectParticleEffectDescriptor[] particleEffects;

		public PhysicsObjectWaterEnum waterBehavior;

		[XmlIgnore]
		public Shape Shape;

		/// <summary>
		/// Width and Height read the texture, so they fail until FinishLoading has loaded it.
		/// </summary>
		public float Width
		{
			get
			{
				return this.texture.Width;
			}
		}

		public float Height
		{
			get
			{
				return this.texture.Height;
			}
		}

		public void FinishLoading(ResourceLoadFuncs resourceFuncs, string dir)
		{
			this.texture = resourceFuncs.LoadTexture(DorneMex.StringHelp.AppendPath(dir, this.texturePath));
			Microsoft.Xna.Framework.Vector2 size;
			if (this.customShape == null)
			{
				size = Conversion.ToFarseer(new Microsoft.Xna.Framework.Vector2(this.texture.Width, this.texture.Height));
			}
			else
			{
				size = Conversion.ToFarseer(new Microsoft.Xna.Framework.Vector2(this.customShape.size.x, this.customShape.size.y));
			}
			Vertices vertices;
			if (this.collisionShape == PhysicsObjectCollisionShape.Rectangle)
			{
				// Half-extents: a converted size of 4 × 2 gives corners at (±2, ±1).
				vertices = PolygonTools.CreateRectangle(size.X / 2f, size.Y / 2f);
			}
			else
			{
				// The ellipse is approximated by an 8-sided polygon.
				vertices = PolygonTools.CreateEllipse(size.X / 2f, size.Y / 2f, EllipseEdges);
			}
			if (this.customShape != null)
			{
				Microsoft.Xna.Framework.Vector2 shapeOffset = Conversion.ToFarseer(this.customShape.offset.ToXna());
				vertices = new Vertices((
					from v in vertices
						select (v + shapeOffset)).ToList());
			}
			// Farseer takes the second argument as density, so weight scales mass with area.
			this.Shape = new PolygonShape(vertices, this.weight);
		}
	}
}
