/*
 * Defers text drawing. DrawText records each request as a Text snapshot, and Render draws the
 * queued texts in the order they were added, then empties the queue. Each request therefore
 * appears in exactly one Render pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace DorneMex.Fonts
{
    public class FontEngine
    {
        private List<Text> textsToDraw;
        private FVideo.XNAVideo video;

        public FontEngine(FVideo.XNAVideo video)
        {
            this.video = video;
            textsToDraw = new List<Text>();
        }

        public void DrawText(string text, float x, float y, float width, float height, Font font, TextAlignmentEnum align, float alpha, LetterOffsetDelegate letterOffset)
        {
            // Position and box are truncated to int here, so x = 10.7 is drawn at 10.
            Text textToRender = new Text(font, (int)x, (int)y, (int)width, (int)height, text, align, alpha, letterOffset);
            textsToDraw.Add(textToRender);
        }

        public void Render()
        {
            // The letter-offset delegate is called during this pass, not when the text was queued.
            foreach (var text in textsToDraw)
            {
                text.Font.DrawText(text.Left, text.Top, text.Width, text.Height, text.TextString, text.Alignment, text.Alpha, text.LetterOffset, video);
            }

            // Because the queue is cleared, a text must be queued again before every Render to
            // stay visible.
            textsToDraw.Clear();
        }
    }

    /// <summary>
    /// Holds one queued draw request. The font and offset delegate are kept by reference, so
    /// changes to them before Render still take effect.
    /// </summary>
    class Text
    {
        public string TextString { get; private set; }
        public Font Font { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public float Alpha { get; private set; }
        public TextAlignmentEnum Alignment { get; private set; }
        public LetterOffsetDelegate LetterOffset { get; private set; }

        public Text(Font font, int left, int top, int width, int height, string text, TextAlignmentEnum alignment, float alpha, LetterOffsetDelegate letterOffset)
        {
            Font = font;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            TextString = text;
            Alignment = alignment;
            Alpha = alpha;
            LetterOffset = letterOffset;
        }
    }
}
