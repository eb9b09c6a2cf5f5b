/*
 * A joint between two parts of a composite body, read from XML, which CreateJoint turns into a
 * Farseer joint. The Distance type becomes a distance joint between the parent and a new static
 * body; every other type becomes an angle-limited revolute joint between child and parent. All
 * positions are in game units and are converted, with the X offset mirrored by flip.
 */
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Telrato.FPhysics
{
	[XmlRoot("physicsJoint")]
	public class PhysicsJointDescriptor
	{
		[XmlAttribute]
		public PhysicsJointType type;
		public string parent;
		public string child;
		public Vec2 offset = new Vec2();
		public float baseAngle;
		public float maxAngle;
		public float frequency;
		public float damping;
		public float distance;
		public Vec2 fixture;

		public Joint CreateJoint(World world, PhysicsObject parent, PhysicsObject child, float posX, float posY, int flip)
		{
			// The anchor is taken relative to the parent's center. For example, posX 100, offset.x
			// 10, flip -1 and parent.CenterX 95 give x = -5, which is -0.05 in Farseer units.
			float x = posX + offset.x * flip - parent.CenterX;
			float y = posY + offset.y - parent.CenterY;
			Vector2 localAnchor = new Vector2(x, y).ToFarseer();
			if (type == PhysicsJointType.Distance)
			{
				return createDistanceJoint(world, parent, posX, posY, localAnchor, flip);
			}
			else
			{
				return createRevoluteJoint(world, parent, child, localAnchor, flip);
			}
		}

		RevoluteJoint createRevoluteJoint(World world, PhysicsObject parent, PhysicsObject child, 
			Vector2 anchor, int flip)
		{
			RevoluteJoint joint = JointFactory.CreateRevoluteJoint(world, child.Body, parent.Body, anchor);
			joint.CollideConnected = false;
			// Degrees become radians, and the limits sit around baseAngle with a total swing of
			// maxAngle. For example, baseAngle 0 and maxAngle 90 give limits of about -0.785 and
			// 0.785 radians.
			float baseRad = baseAngle * DorneMex.GameMath.PI / 180f;
			float halfSwingRad = maxAngle * DorneMex.GameMath.PI / 180f * 0.5f;
			joint.LowerLimit = baseRad - halfSwingRad;
			joint.UpperLimit = baseRad + halfSwingRad;
			joint.LimitEnabled = true;

			return joint;
		}

		DistanceJoint createDistanceJoint(World world, PhysicsObject parent, float posX, float posY, Vector2 anchor, int flip)
		{
			// offset.x is mirrored by flip, as in CreateJoint.
			float x = posX + offset.x * flip;
			float y = posY + offset.y;
			Vector2 fixedPos = new Vector2(x, y).ToFarseer();
			Vector2 localAnchor;
			// If fixture is set, it replaces the computed anchor; it is converted from game units
			// and is not mirrored by flip.
			if (fixture != null)
			{
				localAnchor = fixture.ToXna().ToFarseer();
			}
			else
			{
				localAnchor = anchor;
			}
			// The static body at fixedPos is the fixed end of the joint, attached at its own
			// origin.
			Body temporaryBody = BodyFactory.CreateBody(world, fixedPos);
			temporaryBody.IsStatic = true;

			// Keeps the parent awake so the joint goes on acting on it while it is at rest.
			parent.Body.SleepingAllowed = false;
			DistanceJoint distanceJoint = JointFactory.CreateDistanceJoint(
				world, temporaryBody, parent.Body, new Vector2(), localAnchor);
			distanceJoint.CollideConnected = false;
			distanceJoint.DampingRatio = damping;
			distanceJoint.Frequency = frequency;
			distanceJoint.Length = Conversion.ToFarseer(distance);

			return distanceJoint;
		}
	}
}
