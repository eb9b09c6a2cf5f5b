/*
 * Enumerates every integer point inside a Rectangle, column by column. The right and bottom edges
 * are excluded, and an empty rectangle yields nothing.
 */
using DorneMex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Collections;

namespace DorneMex 
{
    public static class RectHelp
    {
        public static IEnumerable<Point> Iterate(this Rectangle r)
        {
            for (int x = r.Left; x < r.Right; x++)
                for (int y = r.Top; y < r.Bottom; y++)
                    yield return new Point(x, y);
        }
    }
}
