/*
 * Pairs a rectangle with an effect and the value written to that effect's effectFactor parameter,
 * and orders such pairs: entries without an effect come first, the rest by rising factor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DorneMex.FVideo
{
	public class RenderTargetRect
	{
		public RectangleF Rect { get; private set; }
		public Effect Effect { get; private set; }
		public float EffectFactor { get; private set; }

		public RenderTargetRect(RectangleF rect, Effect effect, float effectFactor)
		{
			Rect = rect;
			Effect = effect;
			EffectFactor = effectFactor;
		}

		public void SetEffectFactor()
		{
			Effect.Parameters["effectFactor"].SetValue(EffectFactor);
		}
	}

	public class RenderTargetRectComparer : IComparer<RenderTargetRect>
	{
		#region IComparer<RenderTargetRect> Members

		/// <summary>
		/// Factors are compared only when both entries have an effect. An entry with none therefore
		/// sorts before any entry with one, whatever its factor.
		/// </summary>
		public int Compare(RenderTargetRect x, RenderTargetRect y)
		{
			if (x.Effect == null && y.Effect == null)
				return 0;
			if (x.Effect == null)
				return -1;
			if (y.Effect == null)
				return 1;

			if (x.EffectFactor < y.EffectFactor)
				return -1;
			if (x.EffectFactor > y.EffectFactor)
				return 1;
			return 0;
		}

		#endregion
	}
}
