/*
 * Chains render passes over a source image, each pass drawing the previous pass's output. Passes
 * run in the order added. Two owned targets of the constructor's size take turns as intermediates,
 * so a pass never draws into the texture it reads.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq;

namespace DorneMex.FVideo
{
	public class PostProcessQueue
	{
		RenderTarget2D[] renderTargets = new RenderTarget2D[2];
		List<KeyValuePair<Func<bool>, Action<RenderTarget2D>>> funcs = new List<KeyValuePair<Func<bool>, Action<RenderTarget2D>>>();

		public PostProcessQueue(int width, int height)
		{
			for (int i = 0; i < renderTargets.Length; i++)
				renderTargets[i] = new RenderTarget2D(XNAVideo.Instance.GraphicsDevice, width, height);
		}

		public void AddFunc(Func<bool> checkFunc, Action<RenderTarget2D> renderFunc)
		{
			funcs.Add(new KeyValuePair<Func<bool>, Action<RenderTarget2D>>(checkFunc, renderFunc));
		}

		public void Render(RenderTarget2D fromTarget, RenderTarget2D toTarget)
		{
			int currTarget = 0;
			RenderTarget2D nextTarget = fromTarget;

			// A pass whose check is false leaves the input unchanged. With A and B enabled and C
			// last, A reads fromTarget into target 0, B reads target 0 into target 1, and C reads
			// target 1 into toTarget, its check never called.
			for (int i = 0; i < Math.Max(0, funcs.Count - 1); i++) // we don't want to include the last item
			{
				var pass = funcs[i];

				if (pass.Key())
				{
					XNAVideo.Instance.SetRenderTarget(renderTargets[currTarget]);
					pass.Value(nextTarget);

					nextTarget = renderTargets[currTarget];
					currTarget = 1 - currTarget;
				}
			}

			XNAVideo.Instance.SetRenderTarget(toTarget);
			funcs.Last().Value(nextTarget);
		}
	}
}
