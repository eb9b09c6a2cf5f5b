/*
 * An immutable rectangle; X, Y, Width and Height are set once in the constructor and can only be
 * read after that.
 */
using System.Xml.Serialization;

namespace Telrato.FPhysics
{
    public class PhysicsCollisionRect
    {
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        public PhysicsCollisionRect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
