/*
 * Plain XML-serializable 2D vector; ToXna converts it to an XNA Vector2 and FromElement
 * deserializes an element, which must be named vec2.
 */
namespace Telrato
{
	using System.Xml.Linq;
	using System.Xml.Serialization;

	[XmlRoot("vec2")]
	public class Vec2
	{
		public float x;

		public float y;

		public Microsoft.Xna.Framework.Vector2 ToXna()
		{
			return new Microsoft.Xna.Framework.Vector2(this.x, this.y);
		}

		public static Vec2 FromElement(XElement el)
		{
			return (new XmlSerializer(typeof(Vec2))).Deserialize(el.CreateReader()) as Vec2;
		}
	}
}
