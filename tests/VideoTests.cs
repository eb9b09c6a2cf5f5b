/*
 * Exercises the XNAVideo drawing singleton against a real graphics device. Each test runs inside
 * Gfx.Run, renders small scenes through Gfx.Render or into render targets, and checks single pixel
 * colors or the extents of lit pixels. MakeEffect builds an MGFX effect in memory, with no
 * shaders, that has effectFactor, time and tex parameters, so effect paths can be checked without
 * compiled shaders. The font tests load a bitmap font from XML and again from generated .xnb
 * content, and build a SpriteFont from hand-made glyph data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DorneMex;
using DorneMex.Fonts;
using DorneMex.FVideo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class VideoTests
{
    /// <summary>
    /// Every test draws through this one shared instance, so blend, effect and render-target state
    /// can carry from one draw or frame to the next; several assertions depend on that.
    /// </summary>
    static XNAVideo Video => XNAVideo.Instance;

    /// <summary>
    /// An effect without shaders (MGFX, shared/notes/monogame.md) with effectFactor (EFFECT_FACTOR), time (TIME) and tex (TEX0);
    /// given channels, its pass has a blend state that writes only those.
    /// </summary>
    public static Effect MakeEffect(ColorWriteChannels? write = null)
    {
        var body = new MemoryStream();
        var w = new BinaryWriter(body);
        // Writes one parameter record. The trailing float is present only when a value is given,
        // and the two bytes before it are 1 exactly in that case.
        void parameter(byte type, string name, string semantic, float? value)
        {
            w.Write((byte)(value.HasValue ? 0 : 3));
            w.Write(type);
            w.Write(name);
            w.Write(semantic);
            w.Write(0);
            w.Write((byte)(value.HasValue ? 1 : 0));
            w.Write((byte)(value.HasValue ? 1 : 0));
            w.Write(0L);
            if (value.HasValue)
                w.Write(value.Value);
        }
        w.Write(0L);
        w.Write(3);
        // effectFactor starts at 0.25 and time at 0, so reading any other value later shows that a
        // call changed them. tex has no default.
        parameter(3, "effectFactor", "EFFECT_FACTOR", 0.25f);
        parameter(3, "time", "TIME", 0);
        parameter(7, "tex", "TEX0", null);
        w.Write(1);
        w.Write("");
        w.Write(0L + (1L << 32));
        w.Write("");
        w.Write(0);
        w.Write(-1L);
        w.Write(write.HasValue);
        // The blend-state block is written only when channels are given, and the channel mask is
        // its one variable byte.
        if (write.HasValue)
        {
            w.Write(new byte[] { 0, 1, 0, 255, 255, 255, 255, 0, 1, 0, (byte)write.Value, 15, 15, 15 });
            w.Write(-1);
        }
        w.Write(new byte[2]);
        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        // Header and body are joined into the single byte array that the Effect constructor reads.
        // The header's last int adds the channel value, so it differs for each channel set.
        byte[] header = Encoding.ASCII.GetBytes("MGFX").Concat(new byte[] { 10, 0 }).Concat(BitConverter.GetBytes(0x07654321 + (int)(write ?? 0))).ToArray();
        return new Effect(Gfx.Device, header.Concat(body.ToArray()).ToArray());
    }

    /// <summary>
    /// Slices row y out of a row-major pixel array. For example, Row(px, 8, 3) returns px[24]
    /// through px[31].
    /// </summary>
    static Color[] Row(Color[] px, int width, int y) => px.Skip(y * width).Take(width).ToArray();

    [Fact]
    public void D1_DrawAndDrawPart() => Gfx.Run(() =>
    {
        var pair = Gfx.Texture(2, 1, Color.Red);
        pair.SetData(new[] { Color.Red, Color.Lime });
        var white = Gfx.Texture(2, 2, Color.White);
        var grey = Gfx.Texture(2, 2, new Color(128, 128, 128));
        // Each draw in this 32x4 scene gets its own columns, and only row 0 is read back.
        var px = Row(Gfx.Render(32, 4, () =>
        {
            Video.Draw(pair, 0, 0, 0);
            // With -1 the pair is mirrored, so the assertions expect lime at column 3 and red at
            // column 4.
            Video.Draw(pair, 3, 0, 0, 0, -1);
            // Half alpha on the red texel gives R 127 over black. Columns 6 and 9 use different
            // half arguments and both give 127, while the lime texel at column 7 keeps R 0.
            Video.Draw(pair, 6, 0, 0, 0, 1, 0.5f);
            Video.Draw(pair, 9, 0, 0, 0, 1, 1, 0.5f);
            // Takes only the second texel, lime, so column 13 stays black.
            Video.DrawPart(pair, 12, 0, 0, 1, 0, 1, 1);
            // At 15.75 the white texture covers columns 15 and 16 and leaves 17 black, so the
            // position is not rounded up to 16.
            Video.Draw(white, 15.75f, 0, 0);
            Video.Draw(white, 22, 0, 0);
            // LightSpot grey over white keeps 255, whereas the plain grey draw at 25 replaces
            // white with 128.
            Video.Draw(grey, 22, 0, 0, 0, 1, 1, 1, null, 1, 1, BlendEffect.LightSpot);
            Video.Draw(white, 25, 0, 0);
            Video.Draw(grey, 25, 0, 0);
            // Columns 28 and 30 check that a draw through an Effect, and the plain draw after it,
            // both still put white on screen.
            Video.Draw(white, 28, 0, 0, 0, 1, 1, 1, MakeEffect());
            Video.Draw(white, 30, 0, 0);
        }), 32, 0);
        Assert.Equal((Color.Red, Color.Lime, Color.Lime, Color.Red), (px[0], px[1], px[3], px[4]));
        Assert.Equal((127, 127, 0), (px[6].R, px[9].R, px[7].R));
        Assert.Equal((Color.Lime, Color.Black), (px[12], px[13]));
        Assert.Equal((255, 255, 0), (px[15].R, px[16].R, px[17].R));
        Assert.Equal((255, 128), (px[22].R, px[25].R));
        Assert.Equal((255, 255), (px[28].R, px[31].R));
        // Soft positions are not snapped to whole pixels.
        var soft = Row(Gfx.Render(8, 4, () => Video.Draw(white, 1.75f, 0, 0, 0, 1, 1, 1, null, 1, 1, BlendEffect.None, true)), 8, 0);
        // Column 1 stays 0 while columns 2 and 3 are full, unlike the snapped draw at 15.75.
        Assert.Equal((0, 255, 255), (soft[1].R, soft[2].R, soft[3].R));
    });

    [Fact]
    public void D1_BlendAndEffectAcrossDrawsAndFrames() => Gfx.Run(() =>
    {
        Texture2D blue = Gfx.Texture(1, 1, Color.Blue), white = Gfx.Texture(1, 1, Color.White),
            grey = Gfx.Texture(1, 1, new Color(100, 100, 100)), orange = Gfx.Texture(1, 1, new Color(200, 50, 0));
        Effect effect = MakeEffect(), redOnly = MakeEffect(ColorWriteChannels.Red);
        void halfWhiteOverBlue()
        {
            Video.Draw(blue, 0, 0, 0);
            Video.Draw(white, 0, 0, 0, 0, 1, 0.5f);
        }
        // Drawn at column 3, away from column 0, the only column checked.
        void light() => Video.Draw(grey, 3, 0, 0, 0, 1, 1, 1, null, 1, 1, BlendEffect.LightSpot);
        // None draws with the frame's blend after a LightSpot draw, in the same frame and the next.
        var px = Gfx.Render(4, 1, () =>
        {
            light();
            halfWhiteOverBlue();
            light();
        });
        // (127,127,255) is half-alpha white blended normally over blue. It must come out the same
        // around LightSpot draws and in a fresh frame.
        Assert.Equal(new Color(127, 127, 255), px[0]);
        Assert.Equal(new Color(127, 127, 255), Gfx.Render(4, 1, halfWhiteOverBlue)[0]);
        // LightSpot holds when the same draw switches Effect, and for the next draw through it.
        px = Gfx.Render(4, 1, () =>
        {
            Video.Draw(orange, 1, 0, 0);
            Video.Draw(orange, 2, 0, 0);
            Video.Draw(grey, 1, 0, 0, 0, 1, 1, 1, effect, 1, 1, BlendEffect.LightSpot);
            Video.Draw(grey, 2, 0, 0, 0, 1, 1, 1, effect, 1, 1, BlendEffect.LightSpot);
        });
        // The expected colors are per-channel maxima of orange and grey: max(200,100)=200,
        // max(50,100)=100, max(0,100)=100. Both LightSpot draws through the effect must blend this
        // way.
        Assert.Equal((new Color(200, 100, 100), new Color(200, 100, 100)), (px[1], px[2]));
        // An Effect drawn last in one frame and first in the next is used in both.
        for (int frame = 0; frame < 2; frame++)
            Assert.Equal(Color.Red, Gfx.Render(4, 1, () => Video.Draw(white, 0, 0, 0, 0, 1, 1, 1, redOnly))[0]);
    });

    [Fact]
    public void D1_RenderTargets() => Gfx.Run(() =>
    {
        var source = Video.CreateRenderTarget(8, 4);
        Video.SetRenderTarget(source);
        Assert.Same(source, Video.CurrentRenderTarget);
        Video.Clear(Color.White);
        var copy = Video.CreateRenderTarget(8, 4);
        Video.SetRenderTarget(copy);
        Video.Clear(Color.Black);
        // Copies source at half strength into columns 2 and 3 over the full height, so row 3 reads
        // 127 there.
        Video.RenderRenderTarget(source, null, 0.5f, 2, 0, 2, 4);
        var effect = MakeEffect();
        var areas = new List<RenderTargetRect>
        {
            new RenderTargetRect(new RectangleF(5, 0, 2, 4), effect, 0.75f),
            new RenderTargetRect(new RectangleF(0, 0, 1, 4), null, 0),
        };
        // Columns 5 and 6, drawn through the effect, and column 0, drawn without one, come out
        // white. Columns 1, 4 and 7 keep the black clear.
        Video.RenderRenderTarget(source, 1, areas);
        // After the call the rect's Effect is null, and the effect holds the rect's factor 0.75 in
        // place of its 0.25 default.
        Assert.Null(areas[0].Effect);
        Assert.Equal(0.75f, effect.Parameters["effectFactor"].GetValueSingle());
        var whole = Video.CreateRenderTarget(8, 4);
        Video.SetRenderTarget(whole);
        // With no rect the whole source is drawn, so every pixel of whole is white.
        Video.RenderRenderTarget(source);
        Video.SetRenderTargetBackBuffer();
        Assert.Null(Video.CurrentRenderTarget);
        var px = new Color[32];
        copy.GetData(px);
        Assert.Equal(new byte[] { 255, 0, 127, 127, 0, 255, 255, 0 }, Row(px, 8, 3).Select(c => c.R));
        whole.GetData(px);
        Assert.All(px, c => Assert.Equal(Color.White, c));
    });

    [Fact]
    public void D2_BitmapFontsFromFilesAndContent() => Gfx.Run(() =>
    {
        Font font = Resource.LoadFont(Path.Combine(Gfx.Content, "fonts", "font.xml"));
        Assert.Equal((14f, 4f, 6f), (font.GetTextWidth("il w"), font.GetTextWidth("x"), font.GetCharHeight()));
        (int, int, int, int, int) text(string s, TextAlignmentEnum align, float width = 100, LetterOffsetDelegate offset = null)
        {
            // Queued here, drawn by EndFrame.
            Video.DrawText(s, 20, 2, width, 20, font, align, 1, offset);
            // Returns Scene.Lit of the next frame, which holds only the text queued just before.
            return Scene.Lit(Gfx.Render(64, 32, () => { }), 127, 64);
        }
        // Glyphs sit on the tallest glyph's baseline.
        Assert.Equal((20, 4, 24, 7, 16), text("il", TextAlignmentEnum.Left));
        // Right and Center shift the same 4-pixel-wide result: the left edge 20 becomes 14 and 17,
        // and the right edge 24 becomes 18 and 21.
        Assert.Equal((14, 4, 18, 7, 16), text("il", TextAlignmentEnum.Right));
        Assert.Equal((17, 4, 21, 7, 16), text("il", TextAlignmentEnum.Center));
        // A width of 8 wraps "ii ww" onto a second line. The bottom edge moves from 7 to 13, and
        // four times as many pixels light up (64 against 16).
        Assert.Equal((20, 4, 28, 13, 64), text("ii ww", TextAlignmentEnum.Left, 8));
        // The offset moves letter i down by 5*i, so the second letter's bottom goes from 7 to 12.
        // Left, right and count stay as they are without the offset.
        Assert.Equal((20, 4, 24, 12, 16), text("il", TextAlignmentEnum.Left, 100, (int i, out float x, out float y) => { x = 0; y = i * 5; }));
        // A further empty frame lights nothing, so text drawn in one frame is not repeated in the
        // next.
        Assert.Equal(0, Scene.Lit(Gfx.Render(64, 32, () => { }), 127, 64).count);
        // Without an otherchars letter, characters no letter lists are left out.
        var plain = new Font(XDocument.Parse("<font charDist='1'><letter><file>narrow.png</file><char>i</char></letter></font>"),
            p => Resource.LoadTex(Path.Combine(Gfx.Content, "fonts", p)));
        Video.DrawText("ixi", 20, 2, 100, 20, plain);
        // x adds neither width nor lit pixels, so the width 6 and the lit box come from the two i
        // letters alone.
        Assert.Equal((6f, (20, 2, 24, 5, 16)), (plain.GetTextWidth("ixi"), Scene.Lit(Gfx.Render(64, 32, () => { }), 127, 64)));

        // The same font as content, under an absolute root and under one relative to the program:
        // its XML as a stream asset, each letter a Texture2D asset.
        string root = ContentTests.TempDir(), relative = Path.GetRandomFileName();
        string[] dirs = { Path.Combine(root, "ui", "fonts", "tiny"), Path.Combine(AppContext.BaseDirectory, relative, "ui", "fonts", "small") };
        foreach (string dir in dirs)
        {
            Directory.CreateDirectory(dir);
            // font.xnb wraps the same XML bytes that the file-based load read.
            File.WriteAllBytes(Path.Combine(dir, "font.xnb"), ContentTests.Xnb(File.ReadAllBytes(Path.Combine(Gfx.Content, "fonts", "font.xml"))));
            foreach (string png in Directory.GetFiles(Path.Combine(Gfx.Content, "fonts"), "*.png"))
            {
                Texture2D letter = Resource.LoadTex(png);
                var texture = new MemoryStream();
                var w = new BinaryWriter(texture);
                // Writes the texture header ints, then width*height*4 zero bytes of pixel data.
                // The checks that follow read only widths and heights, not pixels.
                foreach (int i in new[] { 0, letter.Width, letter.Height, 1, letter.Width * letter.Height * 4 })
                    w.Write(i);
                w.Write(new byte[letter.Width * letter.Height * 4]);
                File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(png) + ".xnb"),
                    ContentTests.Xnb(texture.ToArray(), "Microsoft.Xna.Framework.Content.Texture2DReader"));
            }
        }
        Font fromContent = Resource.LoadFont("ui/fonts/tiny/font", new ContentManager(Gfx.Services, root));
        Assert.Equal((14f, 6f), (fromContent.GetTextWidth("il w"), fromContent.GetCharHeight()));
        // Here the content root is relative, resolved against the program directory where the
        // small copy was written.
        Assert.Equal(14f, Resource.LoadFont("ui/fonts/small/font", new ContentManager(Gfx.Services, relative)).GetTextWidth("il w"));
        // Removes the copy under the program directory once it has been loaded.
        Directory.Delete(Path.Combine(AppContext.BaseDirectory, relative), true);
    });

    [Fact]
    public void D2_SpriteFontWordWrapAndDraw() => Gfx.Run(() =>
    {
        // The glyph rects sit side by side in a 16x8 white texture: space is 3 wide, a and b are 5
        // wide. Each kerning vector carries the glyph's width in its middle component.
        var glyphs = new List<Rectangle> { new Rectangle(0, 0, 3, 8), new Rectangle(3, 0, 5, 8), new Rectangle(8, 0, 5, 8) };
        var font = new SpriteFont(Gfx.Texture(16, 8, Color.White), glyphs, glyphs.Select(g => new Rectangle(0, 0, g.Width, 8)).ToList(),
            new List<char> { ' ', 'a', 'b' }, 10, 0, glyphs.Select(g => new Vector3(0, g.Width, 1)).ToList(), null);
        // At 20 no two words share a line, while at 30 two do, so the wrap limit falls between one
        // word with its space and two.
        Assert.Equal(new[] { "ab ", "ab ", "ab " }, font.WordWrap("ab ab ab", 20));
        Assert.Equal(new[] { "ab ab ", "ab " }, font.WordWrap("ab ab ab", 30));
        var drawn = Scene.Lit(Gfx.Render(16, 8, () => Video.DrawSpriteFont("ab", 0, 0, Color.White, font, 0.5f)), 100, 16);
        // 80 lit pixels are 10 columns by 8 rows, the full 5+5 width of a and b at glyph height.
        Assert.Equal((0, 10, 80), (drawn.left, drawn.right, drawn.count));
    });

    [Fact]
    public void D3_PostProcessQueueAndEffectHelp() => Gfx.Run(() =>
    {
        var queue = new PostProcessQueue(8, 8);
        RenderTarget2D from = Video.CreateRenderTarget(8, 8), to = Video.CreateRenderTarget(8, 8);
        var seen = new List<(RenderTarget2D input, RenderTarget2D output)>();
        // Each pass records the texture it was given and the render target current while it runs.
        Action<RenderTarget2D> pass = input => seen.Add((input, Video.CurrentRenderTarget));
        queue.AddFunc(() => true, pass);
        queue.AddFunc(() => false, pass);
        queue.AddFunc(() => true, pass);
        queue.AddFunc(() => false, pass);
        // The queue threads targets through the passes: the first input is from, each later input
        // is the previous output, intermediate outputs differ, and the last output is to.
        queue.Render(from, to);
        Video.SetRenderTargetBackBuffer();
        Assert.Equal(3, seen.Count);
        Assert.Same(from, seen[0].input);
        Assert.Same(seen[0].output, seen[1].input);
        Assert.NotSame(seen[0].output, seen[1].output);
        Assert.Equal((seen[1].output, to), seen[2]);

        var effect = MakeEffect();
        var tex = Gfx.Texture(1, 1, Color.White);
        effect.SetEffectFactor(0.6f);
        effect.SetSemantic("TEX0", tex);
        // Update adds its argument to time: 0 + 0.5 + 0.25 = 0.75.
        effect.Update(0.5f);
        effect.Update(0.25f);
        Assert.Equal((0.6f, 0.75f), (effect.Parameters["effectFactor"].GetValueSingle(), effect.Parameters["time"].GetValueSingle()));
        Assert.Same(tex, effect.Parameters["tex"].GetValueTexture2D());
        // Lookup goes by semantic, so the parameter's name finds nothing, while "TEX0" above did
        // find tex.
        Assert.Null(effect.GetParameterBySemantic("effectFactor"));
        var clone = Video.CloneEffect(effect);
        // Only the clone's factor becomes 2, and the original keeps 0.6, so the clone holds its
        // own parameter values.
        new RenderTargetRect(new RectangleF(), clone, 2).SetEffectFactor();
        Assert.Equal((0.6f, 2f), (effect.Parameters["effectFactor"].GetValueSingle(), clone.Parameters["effectFactor"].GetValueSingle()));
    });
}
