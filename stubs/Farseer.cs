// Stand-in for the Farseer Physics engine, which no registry serves: only the members that Telrato
// calls. Enabled dynamic bodies fall under the world's gravity, move by their velocity, take
// impulses, and stop against static fixtures whose bounding boxes they meet. Joints are recorded
// with their anchors but not solved.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices) { }
    }

    public static class PolygonTools
    {
        public static Vertices CreateRectangle(float hx, float hy)
        {
            return new Vertices(new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) });
        }

        public static Vertices CreateEllipse(float xRadius, float yRadius, int numberOfEdges)
        {
            return new Vertices(Enumerable.Range(0, numberOfEdges).Select(i => new Vector2(
                xRadius * (float)Math.Cos(2 * Math.PI * i / numberOfEdges),
                yRadius * (float)Math.Sin(2 * Math.PI * i / numberOfEdges))));
        }
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    public abstract class Shape
    {
        public Vertices Vertices { get; protected set; }
        public float Density { get; protected set; }

        /// <summary>Area of the polygon (shoelace formula).</summary>
        internal float Area
        {
            get
            {
                return Math.Abs(Enumerable.Range(0, Vertices.Count).Sum(i =>
                {
                    Vector2 a = Vertices[i], b = Vertices[(i + 1) % Vertices.Count];
                    return a.X * b.Y - b.X * a.Y;
                })) / 2;
            }
        }
    }

    public class PolygonShape : Shape
    {
        public PolygonShape(Vertices vertices, float density)
        {
            Vertices = vertices;
            Density = density;
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
    }
}

namespace FarseerPhysics.Dynamics
{
    [Flags]
    public enum Category
    {
        None = 0,
        Cat1 = 1,
        Cat2 = 2,
        All = int.MaxValue
    }

    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class World
    {
        internal readonly List<Body> BodyList = new List<Body>();

        internal Vector2 Gravity { get; private set; }
        public List<Joint> JointList { get; } = new List<Joint>();

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        /// <summary>Takes the body and the joints attached to it out of the world.</summary>
        public void RemoveBody(Body body)
        {
            BodyList.Remove(body);
            JointList.RemoveAll(j => j.BodyA == body || j.BodyB == body);
        }

        /// <summary>
        /// Farseer also moves kinematic bodies by their velocity, and it collides dynamic bodies
        /// with each other as well as with static ones. This Step moves only enabled dynamic bodies
        /// and tests them only against static fixtures, so Friction and Restitution never have any
        /// effect.
        /// </summary>
        public void Step(float dt)
        {
            List<Fixture> staticFixtures = BodyList.Where(b => b.IsStatic && b.Enabled).SelectMany(b => b.FixtureList).ToList();
            foreach (Body body in BodyList.Where(b => b.BodyType == BodyType.Dynamic && b.Enabled).ToList())
                body.Step(dt, staticFixtures);
        }
    }

    public class Body
    {
        private readonly World world;
        private readonly HashSet<Fixture> touching = new HashSet<Fixture>();

        internal object UserData { get; private set; }
        internal List<Fixture> FixtureList { get; } = new List<Fixture>();
        public BodyType BodyType { get; set; }
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 LinearVelocity { get; set; }
        internal float AngularVelocity { get; private set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Nothing reads SleepingAllowed here, so bodies never sleep. In Farseer, a body allowed to
        /// sleep stops being simulated once it comes to rest.
        /// </summary>
        public bool SleepingAllowed { get; set; } = true;
        public bool IgnoreGravity { get; set; }

        public bool IsStatic
        {
            get { return BodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        /// <summary>Area times density of the fixtures; a body without mass counts as 1.</summary>
        internal float Mass
        {
            get
            {
                float mass = FixtureList.Sum(f => f.Shape.Area * f.Shape.Density);
                return mass > 0 ? mass : 1;
            }
        }

        /// <summary>Mass times the mean squared distance of the vertices from the body's origin.</summary>
        internal float Inertia
        {
            get
            {
                float spread = FixtureList.SelectMany(f => f.Shape.Vertices).Select(v => v.LengthSquared()).DefaultIfEmpty(1).Average();
                return Mass * (spread > 0 ? spread : 1);
            }
        }

        public Body(World world, object userData = null)
        {
            this.world = world;
            UserData = userData;
            world.BodyList.Add(this);
        }

        public Fixture CreateFixture(Shape shape, object userData = null)
        {
            Fixture fixture = new Fixture(this, shape, userData);
            FixtureList.Add(fixture);
            return fixture;
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            LinearVelocity += impulse / Mass;
        }

        public void ApplyAngularImpulse(float impulse)
        {
            AngularVelocity += impulse / Inertia;
        }

        internal Vector2 GetWorldPoint(Vector2 localPoint)
        {
            return Position + Vector2.Transform(localPoint, Matrix.CreateRotationZ(Rotation));
        }

        internal void Step(float dt, List<Fixture> staticFixtures)
        {
            if (!IgnoreGravity)
                LinearVelocity += world.Gravity * dt;
            Position += LinearVelocity * dt;
            Rotation += AngularVelocity * dt;

            HashSet<Fixture> nowTouching = new HashSet<Fixture>();
            foreach (Fixture mine in FixtureList)
            {
                foreach (Fixture other in staticFixtures.Where(o => mine.CollidesWithFixture(o)))
                {
                    Vector2 minA, maxA, minB, maxB;
                    mine.GetBounds(out minA, out maxA);
                    other.GetBounds(out minB, out maxB);
                    float overlapX = Math.Min(maxA.X - minB.X, maxB.X - minA.X);
                    float overlapY = Math.Min(maxA.Y - minB.Y, maxB.Y - minA.Y);
                    if (overlapX <= 0 || overlapY <= 0)
                        continue;

                    // Pushed out along the shallower axis; the body stops against the fixture.
                    if (overlapX < overlapY)
                        Position += new Vector2(minA.X + maxA.X < minB.X + maxB.X ? -overlapX : overlapX, 0);
                    else
                        Position += new Vector2(0, minA.Y + maxA.Y < minB.Y + maxB.Y ? -overlapY : overlapY);
                    LinearVelocity = Vector2.Zero;
                    AngularVelocity = 0;

                    nowTouching.Add(other);
                    if (!touching.Contains(other))
                    {
                        Contact contact = new Contact();
                        // The handler's bool result is ignored here. In Farseer, returning false
                        // from OnCollision cancels that contact.
                        mine.OnCollision?.Invoke(mine, other, contact);
                        other.OnCollision?.Invoke(other, mine, contact);
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(nowTouching);
        }
    }

    public class Fixture
    {
        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        internal object UserData { get; private set; }
        public float Friction { get; set; }
        public float Restitution { get; set; }
        public Category CollisionCategories { get; set; } = Category.Cat1;
        public Category CollidesWith { get; set; } = Category.All;
        public OnCollisionEventHandler OnCollision;

        internal Fixture(Body body, Shape shape, object userData)
        {
            Body = body;
            Shape = shape;
            UserData = userData;
        }

        internal bool CollidesWithFixture(Fixture other)
        {
            return (CollisionCategories & other.CollidesWith) != 0 && (other.CollisionCategories & CollidesWith) != 0;
        }

        /// <summary>World-space bounding box of the shape.</summary>
        internal void GetBounds(out Vector2 min, out Vector2 max)
        {
            List<Vector2> points = Shape.Vertices.Select(v => Body.GetWorldPoint(v)).ToList();
            min = new Vector2(points.Min(p => p.X), points.Min(p => p.Y));
            max = new Vector2(points.Max(p => p.X), points.Max(p => p.Y));
        }
    }
}

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        private readonly Vector2 localAnchorA;

        public Body BodyA { get; private set; }
        public Body BodyB { get; private set; }
        public bool CollideConnected { get; set; }

        public Vector2 WorldAnchorA
        {
            get { return BodyA.GetWorldPoint(localAnchorA); }
        }

        protected Joint(Body bodyA, Body bodyB, Vector2 localAnchorA)
        {
            BodyA = bodyA;
            BodyB = bodyB;
            this.localAnchorA = localAnchorA;
        }
    }

    public class RevoluteJoint : Joint
    {
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool LimitEnabled { get; set; }

        internal RevoluteJoint(Body bodyA, Body bodyB, Vector2 localAnchorA) : base(bodyA, bodyB, localAnchorA) { }
    }

    public class DistanceJoint : Joint
    {
        public float DampingRatio { get; set; }
        public float Frequency { get; set; }
        public float Length { get; set; }

        internal DistanceJoint(Body bodyA, Body bodyB, Vector2 localAnchorA) : base(bodyA, bodyB, localAnchorA) { }
    }
}

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateBody(World world, Vector2 position)
        {
            return new Body(world) { Position = position };
        }
    }

    public static class FixtureFactory
    {
        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            Vertices rectangle = new Vertices(PolygonTools.CreateRectangle(width / 2, height / 2).Select(v => v + offset));
            return body.CreateFixture(new PolygonShape(rectangle, density));
        }
    }

    public static class JointFactory
    {
        /// <summary>The anchor is given in bodyB's local space, and is the same point for bodyA.</summary>
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchor)
        {
            Vector2 localAnchorA = Vector2.Transform(bodyB.GetWorldPoint(anchor) - bodyA.Position, Matrix.CreateRotationZ(-bodyA.Rotation));
            RevoluteJoint joint = new RevoluteJoint(bodyA, bodyB, localAnchorA);
            world.JointList.Add(joint);
            return joint;
        }

        /// <summary>
        /// anchorB is ignored here and Length stays 0. Farseer's factory sets Length from the
        /// distance between the two anchors in world space.
        /// </summary>
        public static DistanceJoint CreateDistanceJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA, Vector2 anchorB)
        {
            DistanceJoint joint = new DistanceJoint(bodyA, bodyB, anchorA);
            world.JointList.Add(joint);
            return joint;
        }
    }
}
