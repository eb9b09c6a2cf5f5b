/*
 * Enumerations for joint, collision shape, fade-out, water behaviour and attached particle
 * effects, with the XML spellings where they differ from the member names.
 */
namespace Telrato.FPhysics
{
	using System.Xml.Serialization;

	public enum PhysicsJointType
	{
		[XmlEnum("angleJoint")]
		Revolute,
		[XmlEnum("distance")]
		Distance
	}

	public enum PhysicsObjectCollisionShape
	{
		[XmlEnum("rectangle")]
		Rectangle,
		[XmlEnum("ellipse")]
		Ellipse
	}

	public enum PhysicsObjectFadeOutStyle
	{
		[XmlEnum("disappear")]
		Disappear,
		[XmlEnum("fadeOut")]
		FadeOut
	}

	public enum PhysicsObjectWaterEnum
	{
		[XmlEnum("float")]
		Float,
		[XmlEnum("destroy")]
		Destroy,
		[XmlEnum("nothing")]
		Nothing
	}

	/// <summary>
	/// Non-zero values are distinct bits: 1, 2, 4 and 8.
	/// </summary>
	public enum PhysicsParticleEffectType
	{
		none,
		fire,
		electro,
		lantern_light = 4,
		spawn_light = 8
	}
}
