/*
 * Converts between game units and Farseer physics units with a factor of 0.01, so 250 game units
 * become 2.5; the vector forms are extension methods.
 */
using Microsoft.Xna.Framework;

namespace Telrato.FPhysics
{
    static class Conversion
    {
        const float FarseerUnitFactor = 0.01f;

        public static Vector2 ToFarseer(this Vector2 this_)
        {
            return this_ * FarseerUnitFactor;
        }

        public static Vector2 FromFarseer(this Vector2 this_)
        {
            return this_ / FarseerUnitFactor;
        }

        public static float ToFarseer(float val)
        {
            return val * FarseerUnitFactor;
        }

        public static float FromFarseer(float val)
        {
            return val / FarseerUnitFactor;
        }

    }
}
