using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace DorneMex.FVideo
{
	public static class FontHelp
	{
		/// <summary>
		/// Splits on single spaces only; each line keeps a trailing space, and a single word wider
		/// than width still gets its own line.
		/// </summary>
		public static List<string> WordWrap(this SpriteFont font, string text, float width)
		{
			List<string> lines = new List<string>();

			string[] words = text.Split(' ');
			string currLine = "";

			for (int i = 0; i < words.Length; i++)
			{
				// The width check leaves out the space that will follow the word.
				if (currLine != "" && font.MeasureString(currLine + words[i]).X >= width)
				{
					lines.Add(currLine); //add the line to the list
					currLine = ""; //reset our line
				}

				//add that word and a space to our current line
				//then loop back around
				currLine += words[i] + " ";
			}

			//stick the last line in the list
			lines.Add(currLine);

			//return the list
			return lines;
		}
	}
}
