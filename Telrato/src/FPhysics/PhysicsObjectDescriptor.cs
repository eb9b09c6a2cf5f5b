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

	/// <summary>
	/// Deserialized from a &lt;physicsObject&gt; XML element; FinishLoading must run before Width,
	/// Height or Shape are used.
	/// </summary>
	[XmlRoot("physicsObject")]
	public class PhysicsObjectDescriptor
	{
		private const int EllipseEdges = 8;

		[XmlIgnore]
		public string TypeID;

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

		/// <summary>
		/// Loads the texture relative to dir and builds Shape, so texture must resolve before the
		/// size is derived.
		/// </summary>
		public void FinishLoading(ResourceLoadFuncs resourceFuncs, string dir)
		{
			this.texture = resourceFuncs.LoadTexture(DorneMex.StringHelp.AppendPath(dir, this.texturePath));
			Microsoft.Xna.Framework.Vector2 vec2;
			// Without a custom shape the collision size is the texture size, converted to physics
			// units.
			if (this.customShape == null)
			{
				vec2 = Conversion.ToFarseer(new Microsoft.Xna.Framework.Vector2((float)this.texture.Width, (float)this.texture.Height));
			}
			else
			{
				vec2 = Conversion.ToFarseer(new Microsoft.Xna.Framework.Vector2(this.customShape.size.x, this.customShape.size.y));
			}
			Vertices vertex;
			if (this.collisionShape == PhysicsObjectCollisionShape.Rectangle)
			{
				vertex = PolygonTools.CreateRectangle(vec2.X / 2f, vec2.Y / 2f);
			}
			else
			{
				// The ellipse is approximated by an 8-sided polygon, the same count as
				// EllipseEdges.
				vertex = PolygonTools.CreateEllipse(vec2.X / 2f, vec2.Y / 2f, 8);
			}
			// Custom offsets shift every vertex, so the body origin stays where the texture is
			// drawn.
			if (this.customShape != null)
			{
				Microsoft.Xna.Framework.Vector2 vector2 = Conversion.ToFarseer(this.customShape.offset.ToXna());
				vertex = new Vertices((
					from v in vertex
						select (v + vector2)).ToList());
			}
			// The polygon's density is taken from weight.
			this.Shape = new PolygonShape(vertex, this.weight);
		}
	}
}
