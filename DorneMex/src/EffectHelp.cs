/*
 * Extension methods for XNA effects that find parameters by their shader semantic instead of their
 * name and set them. Update keeps a running TIME value by adding each call's factor to the
 * parameter's current value, and leaves effects without such a parameter alone.
 */
using Microsoft.Xna.Framework.Graphics;

namespace DorneMex
{
    public static class EffectHelp
    {
        public static void SetEffectFactor(this Effect e, float factor)
        {
            e.GetParameterBySemantic("EFFECT_FACTOR").SetValue(factor);
        }

        public static void SetSemantic(this Effect e, string semantic, Texture2D tex)
        {
            e.GetParameterBySemantic(semantic).SetValue(tex);
        }

        public static EffectParameter GetParameterBySemantic(this Effect e, string semantic)
        {
            // Linear scan that returns the first parameter whose semantic matches exactly, or null
            // when none does.
            foreach (var p in e.Parameters)
            {
                if (p.Semantic == semantic)
                    return p;
            }

            return null;
        }

        public static void Update(this Effect e, float timeFactor)
        {
            var time_param = e.GetParameterBySemantic("TIME");
            if (time_param != null)
                time_param.SetValue(time_param.GetValueSingle() + timeFactor);
        }
    }
}
