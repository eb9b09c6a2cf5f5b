/*
 * Builds a bitmap font from an XML description. Each letter element names an image file, loaded
 * through the caller's delegate, and lists the characters that share it; a letter marked
 * otherchars becomes the fallback for unlisted characters. DrawText lays text out from a left/top
 * origin and bottom-aligns glyphs to the tallest one. It also applies optional per-letter offsets
 * and wraps at spaces when the next word would cross the right edge. GetTextWidth measures with
 * the same per-character spacing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DorneMex.Fonts
{
    public class Font
    {
        private float charDist;
        private float spaceWidth;
        private float maxCharWidth;
        private float maxCharHeight;
        private Dictionary<char, Texture2D> charImages;
        private Texture2D texForOtherChars;

        public Font(XDocument fontDocument, LoadTextureDelegate loadFunc)
        {
            charImages = new Dictionary<char, Texture2D>();

            XElement fontXMLObject = fontDocument.Root;
            fontXMLObject.WithAttributes("charDist", a => charDist = a.ValueAsFloat());
            fontXMLObject.WithAttributes("spaceWidth", a => spaceWidth = a.ValueAsFloat());

            IEnumerable<XElement> letterElements = fontXMLObject.Elements("letter");
            foreach (XElement letterElement in letterElements)
            {
                XElement fileElement = letterElement.Element("file");
                Texture2D sprite = loadFunc(fileElement.Value);
                XElement otherCharsElement = letterElement.Element("otherchars");
                if (otherCharsElement != null)
                    texForOtherChars = sprite;

                IEnumerable<XElement> charsElement = letterElement.Elements("char");
                foreach (XElement charElement in charsElement)
                {
                    // Only the first character of each char element is used. A character listed
                    // twice maps to the later sprite.
                    charImages[charElement.Value[0]] = sprite;
                }
            }

            // Max throws on an empty dictionary, so the document needs at least one char element.
            // A fallback sprite with no char entries is not counted.
            maxCharWidth = charImages.Values.Max(tex => tex.Width);
            maxCharHeight = charImages.Values.Max(tex => tex.Height);
        }

        private Texture2D texForChar(char c)
        {
            Texture2D tex;

            // This returns null when the character is unmapped and no fallback was loaded.
            if (!charImages.TryGetValue(c, out tex))
                tex = texForOtherChars;

            return tex;
        }

        internal void DrawText(float left, float top, float width, float height, string text, TextAlignmentEnum alignment, float alpha, LetterOffsetDelegate letterOffset, DorneMex.FVideo.XNAVideo video)
        {
            float x = left, y = top;
            // The shift uses the whole string measured as one line, so wrapped lines are not
            // realigned separately.
            if (alignment == TextAlignmentEnum.Right)
                x -= GetTextWidth(text);
            else if (alignment == TextAlignmentEnum.Center)
                x -= GetTextWidth(text) / 2;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                float xoffset = 0, yoffset = 0;
                if (letterOffset != null)
                    letterOffset(i, out xoffset, out yoffset);

                if (c != ' ')
                {
                    // A character without a texture is left out.
                    Texture2D texForChar = drawChar(x + xoffset, y + yoffset, c, alpha);
                    if (texForChar != null)
                        x += texForChar.Width + charDist;
                }
                else
                {
                    // The substring starts at the space, and Split drops that leading space, so
                    // this measures the word that follows. With left 0, width 100, x at 80 and a
                    // next word 30 wide, 110 exceeds 100 and the line wraps. The space itself then
                    // adds no width.
                    string nextWord = getFirstWordFromString(text.Substring(i));
                    if (x + GetTextWidth(nextWord) > left + width)
                    {
                        x = left;
                        y += maxCharHeight;
                    }
                    else
                        x += spaceWidth;
                }
            }
        }

        private Texture2D drawChar(float posX, float posY, char ch, float alpha)
        {
            Texture2D tex = texForChar(ch);
            if (tex == null)
                return null;

            float posYOffset = tex.Height;
            // This aligns glyph bottoms. With a tallest glyph of 20, a 12-high glyph is drawn 8
            // lower than posY.
            float correctedPosY = posY + maxCharHeight - posYOffset;

            DorneMex.FVideo.XNAVideo.Instance.Draw(tex, posX, correctedPosY, 0, 0, 1, alpha);

            return tex;
        }

        /// <summary>
        /// Single-line width. Each drawn non-space character adds its trailing charDist, so "ab" gives
        /// w(a) + w(b) + 2·charDist.
        /// </summary>
        public float GetTextWidth(string str)
        {
            float width = 0;

            foreach (var c in str)
            {
                if (c != ' ')
                    width += texForChar(c) != null ? texForChar(c).Width + charDist : 0;
                else
                    width += spaceWidth;
            }

            return width;
        }

        /// <summary>
        /// This is the tallest glyph's height, which DrawText also uses as the line advance when
        /// wrapping.
        /// </summary>
        public float GetCharHeight()
        {
            return maxCharHeight;
        }

        private string getFirstWordFromString(string str)
        {
            // An empty string or one of only spaces yields "".
            string[] words = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
                return words.First();
            else
                return "";
        }
    }
}
