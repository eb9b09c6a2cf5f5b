/*
 * Holds the offset and size of a shape as two Vec2 values.
 */
using System.Xml.Serialization;

namespace Telrato.FPhysics
{
    public class CustomShape
    {
        public Vec2 offset; 
        public Vec2 size;        
    }
}
