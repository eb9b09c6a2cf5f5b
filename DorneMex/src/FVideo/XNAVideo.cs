/*
 * Wraps one GraphicsDevice and one SpriteBatch in a singleton that is created on first access and
 * draws textures, parts of textures, text and render targets. Init must run first, and then each
 * frame runs BeginFrame, the draws and EndFrame. The Draw and DrawPart overloads fill in default
 * values and all end in the full DrawPart. That method restarts the batch when the shader changes
 * and sets the device blend state through activateBlendEffect. The fields curEffect,
 * curBlendEffect and standardBlend record what the batch and device hold, so switches that change
 * nothing are skipped. RenderRenderTarget opens and closes its own batch, so it needs no batch to
 * be open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DorneMex.Fonts;

namespace DorneMex.FVideo
{
    public partial class XNAVideo
    {
        private GraphicsDevice graphicsDevice;
        private SpriteBatch spriteBatch;
        private FontEngine fontEngine;
        /// <summary>
        /// Null means the back buffer. SetRenderTarget compares against this field to skip switches
        /// that change nothing.
        /// </summary>
        private RenderTarget2D curRenderTarget;
        /// <summary>
        /// The blend effect last put on the device. It starts as None, the enum's default value.
        /// </summary>
        private BlendEffect curBlendEffect;
        /// <summary>
        /// Chosen in BeginFrame from NonPremultiplied. BlendEffect.None and restartSpriteBatch both
        /// put it back on the device.
        /// </summary>
        private BlendState standardBlend;
        /// <summary>
        /// Built once in Init and reused for every LightSpot draw.
        /// </summary>
        private BlendState lightEffectBlend;

        private static XNAVideo inst;
        /// <summary>
        /// The shader of the open batch, where null means none. DrawPart restarts the batch only
        /// when a draw asks for a different one.
        /// </summary>
        private Effect curEffect;

        public bool ShaderSupport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Read from the device on each call, so it follows any change to the back buffer size.
        /// </summary>
        public int ResX
        {
            get
            {
                return graphicsDevice.PresentationParameters.BackBufferWidth;
            }
        }

        public int ResY
        {
            get
            {
                return graphicsDevice.PresentationParameters.BackBufferHeight;
            }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return graphicsDevice;
            }
        }

        public RenderTarget2D CurrentRenderTarget
        {
            get
            {
                return curRenderTarget;
            }
        }

        /// <summary>
        /// Read only in BeginFrame, so a change takes effect from the next frame on.
        /// </summary>
        public bool NonPremultiplied { get; set; }

        public static XNAVideo Instance
        {
            get
            {
                return inst ?? (inst = new XNAVideo());
            }
        }

        /// <summary>
        /// Must run before any drawing. The SpriteBatch needs the device, and FontEngine is given
        /// this instance. standardBlend stays null until the first BeginFrame.
        /// </summary>
        public void Init(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            spriteBatch = new SpriteBatch(graphicsDevice);
            fontEngine = new FontEngine(this);
            lightEffectBlend = createLightEffectBlend();
        }

        /// <summary>
        /// Disposes the device that was handed to Init. If Init never ran, it does nothing.
        /// </summary>
        public void Destroy()
        {
            if (graphicsDevice != null)
                graphicsDevice.Dispose();
        }

        public void Clear(Color color)
        {
            graphicsDevice.Clear(color);
        }

        public void BeginFrame()
        {
            // Immediate mode sends each draw at once, so device blend state set just before a draw
            // applies to that draw alone. The frame's blend is the one BlendEffect.None restores.
            standardBlend = NonPremultiplied ? BlendState.NonPremultiplied : BlendState.AlphaBlend;
            spriteBatch.Begin(SpriteSortMode.Immediate, standardBlend);
            // Matches the Begin above, which passes no effect. The first draw with a shader
            // restarts the batch, and a draw with null does not.
            curEffect = null;
            // If curBlendEffect is already None this returns at once, and the blend that Begin set
            // stays in place.
            activateBlendEffect(graphicsDevice, BlendEffect.None);
        }

        public void EndFrame()
        {
            // fontEngine.Render runs before End, while the frame's batch is still open.
            fontEngine.Render();
            spriteBatch.End();
        }

        public void PresentScene()
        {
            graphicsDevice.Present();
        }

        /// <summary>
        /// Draws the whole texture by passing the full rectangle (0, 0, Width, Height) as the part.
        /// </summary>
        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha, float brightness, Effect effect, float scaleX,
            float scaleY, BlendEffect blendEffect, bool soft)
        {
            DrawPart(tex, x, y, z, 0, 0, tex.Width, tex.Height, rotationangle, flip, alpha, brightness, effect, scaleX, scaleY, blendEffect, soft);
        }

        public void DrawPart(Texture2D myTex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip, float alpha,
            float brightness, Effect effect, float scaleX, float scaleY, BlendEffect blendEffect, bool soft)
        {
            // Alpha is clamped to 0..1, and brightness is scaled by alpha for RGB. For example,
            // brightness 0.5 and alpha 1 give RGB 127 and A 255, which darkens the sprite. Alpha
            // 0.5 with brightness 1 gives 127 on every channel.
            float a = Math.Max(0, Math.Min(1, alpha));
            byte b = (byte)(255f * brightness * a);
            Color color = new Color(b, b, b, (byte)(255f * a));
            // A flip above 0 draws the sprite as it is. A flip of 0 or below mirrors it
            // horizontally. The short overloads pass 1.
            var spriteEffect = (flip > 0) ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
            // The pivot is the centre of the part, and the destination is moved by the same half
            // size. So x and y stay the top-left corner of the sprite when it is not rotated or
            // scaled, and rotation and scale act around the centre. For example, a 32x16 part at
            // (100, 50) gives a destination of (116, 58) and an origin of (16, 8).
            float ox = partwidth / 2f;
            float oy = partheight / 2f;
            Vector2 destOrg = new Vector2(x + ox, y + oy);
            Vector2 origin = new Vector2(ox, oy);

            // When soft is false, the destination and origin are cut to whole pixels, so 116.7
            // becomes 116. The cast rounds toward zero, so -3.5 becomes -3.
            if (!soft)
            {
                destOrg = new Vector2((int)destOrg.X, (int)destOrg.Y);
                origin = new Vector2((int)origin.X, (int)origin.Y);
            }
            
            if (effect != curEffect)
                restartSpriteBatch(effect);
            curEffect = effect;
            // Runs after any restart, which set curBlendEffect to None. So a LightSpot request is
            // put on the device again even if the previous draw also used it.
            activateBlendEffect(graphicsDevice, blendEffect);
            spriteBatch.Draw(myTex, destOrg, new Rectangle(partleft, parttop, partwidth, partheight), color,
                rotationangle, origin, new Vector2(scaleX, scaleY), spriteEffect, 0);
        }

        private void restartSpriteBatch(Effect effect)
        {
            spriteBatch.End();
            beginSpriteBatch(effect);
            // The new batch put its own blend on the device; the frame's blend goes back on.
            graphicsDevice.BlendState = standardBlend;
            // Keeps the cache in step with the device after the restart put standardBlend back on.
            curBlendEffect = BlendEffect.None;
        }

        private void beginSpriteBatch(Effect effect)
        {
            // The batch begins with AlphaBlend, whatever NonPremultiplied selected in BeginFrame;
            // restartSpriteBatch then puts the frame's blend back on.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effect);
        }

        public void RenderRenderTarget(RenderTarget2D fromRenderTarget, Effect shader, float alpha, float left, float top, float width, float height)
        {
            // All four channels take the clamped alpha. For example, alpha 0.5 gives 127 on each
            // channel, which fades the target evenly.
            float a = Math.Max(0, Math.Min(1, alpha));
            byte b = (byte)(255f * a);
            Color color = new Color(b, b, b, b);
            // The float bounds are cut to whole pixels. The same rectangle is used as source and
            // destination, so the region is copied 1:1 in place.
            Rectangle rect = new Rectangle((int)left, (int)top, (int)width, (int)height);
            // Opens its own batch. A batch that is already open must be ended first, because
            // SpriteBatch does not allow Begin twice.
            beginSpriteBatch(shader);
            // If curBlendEffect is already None, this returns and the AlphaBlend from Begin stays
            // in place. Otherwise it puts standardBlend on the device.
            activateBlendEffect(graphicsDevice, BlendEffect.None);
            spriteBatch.Draw(fromRenderTarget, rect, rect, color);
            spriteBatch.End();
        }

        public void RenderRenderTarget(RenderTarget2D fromRenderTarget, float alpha, List<RenderTargetRect> areas)
        {
            // Sorts the caller's list in place. Each area is then drawn in its own Begin/End pass
            // with the same alpha. An empty list draws nothing.
            areas.Sort(new RenderTargetRectComparer());
            foreach (var rtRect in areas)
            {
                // The factor is applied before the rect's effect is handed to the batch; areas without
                // an effect (sorted first) have none to set.
                if (rtRect.Effect != null)
                    rtRect.SetEffectFactor();
                RenderRenderTarget(fromRenderTarget, rtRect.Effect, alpha, rtRect.Rect.Left, rtRect.Rect.Top, rtRect.Rect.Width, rtRect.Rect.Height);
            }
        }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            // Does not touch the device when the target is already current. Passing null here
            // switches to the back buffer without clearing it.
            if (renderTarget != curRenderTarget)
            {
                graphicsDevice.SetRenderTarget(renderTarget);
                curRenderTarget = renderTarget;
            }
        }

        public void SetRenderTargetBackBuffer()
        {
            // Clears to black only when it actually leaves a render target. When the back buffer
            // is already current, nothing is cleared.
            if (curRenderTarget != null)
            {
                graphicsDevice.SetRenderTarget(null);
                graphicsDevice.Clear(Color.Black);
                curRenderTarget = null;
            }
        }

        public RenderTarget2D CreateRenderTarget(int width, int height)
        {
            // Uses the RenderTarget2D constructor's defaults for format, mipmaps and depth.
            return new RenderTarget2D(graphicsDevice, width, height);
        }

        public Effect CloneEffect(Effect effect)
        {
            // Effect.Clone returns a separate instance, so parameters set on the copy do not
            // change the source effect.
            return effect.Clone();
        }

        public void DrawSpriteFont(string text, float x, float y, Color color, SpriteFont font, float alpha)
        {
            // Multiplying the color by alpha scales all four channels, which matches the
            // premultiplied colors DrawPart builds.
            DrawSpriteFont(text, x, y, color * alpha, font);
        }

        public void DrawSpriteFont(string text, float x, float y, Color color, SpriteFont font)
        {
            // Draws into the batch that is currently open, so it belongs between BeginFrame and
            // EndFrame.
            spriteBatch.DrawString(font, text, new Vector2(x, y), color);
        }

        public void DrawText(string text, float x, float y, float width, float height, Font font, TextAlignmentEnum align, float alpha, LetterOffsetDelegate letterOffset)
        {
            fontEngine.DrawText(text, x, y, width, height, font, align, alpha, letterOffset);
        }

        public void RestartRenderer()
        {
            // Passes the current back buffer size for both pairs of arguments.
            RestartRenderer(ResX, ResY, ResX, ResY);
        }

        /// <summary>
        /// Each Draw overload adds one default and calls the next: rotation 0, flip 1 (not
        /// mirrored), alpha 1, brightness 1, no shader, scale 1 on both axes, BlendEffect.None, and
        /// soft false (snapped to whole pixels).
        /// </summary>
        public void Draw(Texture2D tex, float x, float y, float z)
        {
            Draw(tex, x, y, z, 0);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle)
        {
            Draw(tex, x, y, z, rotationangle, 1);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip)
        {
            Draw(tex, x, y, z, rotationangle, flip, 1);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha)
        {
            Draw(tex, x, y, z, rotationangle, flip, alpha, 1);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha, float brightness)
        {
            Draw(tex, x, y, z, rotationangle, flip, alpha, brightness, null);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha, float brightness, Effect effect)
        {
            Draw(tex, x, y, z, rotationangle, flip, alpha, brightness, effect, 1);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha, float brightness, Effect effect, float scale)
        {
            Draw(tex, x, y, z, rotationangle, flip, alpha, brightness, effect, scale, scale);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha, float brightness, Effect effect, float scaleX,
            float scaleY)
        {
            Draw(tex, x, y, z, rotationangle, flip, alpha, brightness, effect, scaleX, scaleY, BlendEffect.None);
        }

        public void Draw(Texture2D tex, float x, float y, float z, float rotationangle, int flip, float alpha, float brightness, Effect effect, float scaleX,
            float scaleY, BlendEffect blendEffect)
        {
            Draw(tex, x, y, z, rotationangle, flip, alpha, brightness, effect, scaleX, scaleY, blendEffect, false);
        }

        /// <summary>
        /// Same chain of defaults as Draw, ending with BlendEffect.None and pixel snapping.
        /// </summary>
        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, 0);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, 1);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, flip, 1);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip,
            float alpha)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, flip, alpha, 1);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip,
            float alpha, float brightness)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, flip, alpha, brightness, null);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip,
            float alpha, float brightness, Effect effect)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, flip, alpha, brightness, effect, 1);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip,
            float alpha, float brightness, Effect effect, float scale)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, flip, alpha, brightness, effect, scale, scale);
        }

        public void DrawPart(Texture2D tex, float x, float y, float z, int partleft, int parttop, int partwidth, int partheight, float rotationangle, int flip,
            float alpha, float brightness, Effect effect, float scaleX, float scaleY)
        {
            DrawPart(tex, x, y, z, partleft, parttop, partwidth, partheight, rotationangle, flip, alpha, brightness, effect, scaleX, scaleY, BlendEffect.None, false);
        }

        /// <summary>
        /// Defaults are Left alignment, alpha 1 and no per-letter offset callback.
        /// </summary>
        public void DrawText(string text, float x, float y, float width, float height, Font font)
        {
            DrawText(text, x, y, width, height, font, TextAlignmentEnum.Left);
        }

        public void DrawText(string text, float x, float y, float width, float height, Font font, TextAlignmentEnum align)
        {
            DrawText(text, x, y, width, height, font, align, 1f);
        }

        public void DrawText(string text, float x, float y, float width, float height, Font font, TextAlignmentEnum align, float alpha)
        {
            DrawText(text, x, y, width, height, font, align, alpha, null);
        }

        /// <summary>
        /// Copies the whole screen area with no shader and full alpha.
        /// </summary>
        public void RenderRenderTarget(RenderTarget2D fromRenderTarget)
        {
            RenderRenderTarget(fromRenderTarget, null);
        }

        public void RenderRenderTarget(RenderTarget2D fromRenderTarget, Effect shader)
        {
            RenderRenderTarget(fromRenderTarget, shader, 1);
        }

        public void RenderRenderTarget(RenderTarget2D fromRenderTarget, Effect shader, float alpha)
        {
            // Covers the rectangle from (0, 0) to the current back buffer size.
            RenderRenderTarget(fromRenderTarget, shader, alpha, 0, 0, ResX, ResY);
        }

        private void activateBlendEffect(GraphicsDevice device, BlendEffect blendEffect)
        {
            // The cached value skips setting a state the device already holds. This only holds if
            // every other blend change also updates curBlendEffect, as restartSpriteBatch does.
            if (blendEffect == curBlendEffect)
                return;
            switch (blendEffect)
            {
                case BlendEffect.None:
                    graphicsDevice.BlendState = standardBlend;
                    break;

                case BlendEffect.LightSpot:
                    graphicsDevice.BlendState = lightEffectBlend;
                    break;
            }
            curBlendEffect = blendEffect;
        }

        /// <summary>
        /// Color takes the larger of source and destination on each channel, and alpha takes the
        /// smaller. For example, a source of (100, 20, 0) over a destination of (40, 40, 40) gives
        /// (100, 40, 40), so overlapping lights never add up past the brightest one.
        /// </summary>
        private BlendState createLightEffectBlend()
        {
            BlendState blend = new BlendState();
            blend.ColorBlendFunction = BlendFunction.Max;
            blend.ColorSourceBlend = Blend.One;
            blend.ColorDestinationBlend = Blend.One;
            blend.AlphaBlendFunction = BlendFunction.Min;
            blend.AlphaSourceBlend = Blend.One;
            blend.AlphaDestinationBlend = Blend.One;
            return blend;
        }
    }
}
