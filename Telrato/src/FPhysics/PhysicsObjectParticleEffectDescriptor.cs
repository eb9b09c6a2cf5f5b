/*
 * Pairs an effect type from the type attribute with an effect ID from the element text.
 */
namespace Telrato.FPhysics
{
	using DorneMex;
	using System.Xml.Serialization;

	public class PhysicsObjectParticleEffectDescriptor
	{
		[XmlAttribute]
		public PhysicsParticleEffectType type;

		[XmlText]
		public string effectID;
	}
}
