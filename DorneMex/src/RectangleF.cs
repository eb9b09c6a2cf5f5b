/*
 * A float rectangle stored as its upper-left corner plus its size; the edges and center are
 * computed from these two vectors on each read. The constructor turns negative sizes positive so
 * that Dimensions stays non-negative, and DoesIntersect counts shared edges as overlap.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DorneMex
{
    public struct RectangleF
    {
        public Vector2 UpperLeft;
        public Vector2 Dimensions;

        public Vector2 LowerRight
        {
            get { return UpperLeft + Dimensions; }
        }

        /// <summary>
        /// Setting Top or Left moves the rectangle without changing its size, so Bottom and Right
        /// move with it.
        /// </summary>
        public float Top
        {
            get { return UpperLeft.Y; }
            set { UpperLeft.Y = value; }
        }

        public float Bottom
        {
            get { return UpperLeft.Y + Dimensions.Y; }
        }

        public float Height
        {
            get { return Dimensions.Y; }
            set { Dimensions.Y = value; }
        }

        public float Left
        {
            get { return UpperLeft.X; }
            set { UpperLeft.X = value; }
        }

        public float Right
        {
            get { return UpperLeft.X + Dimensions.X; }
        }

        public float Width
        {
            get { return Dimensions.X; }
            set { Dimensions.X = value; }
        }

        public float CenterX
        {
            get { return UpperLeft.X + Dimensions.X / 2; }
        }

        public float CenterY
        {
            get { return UpperLeft.Y + Dimensions.Y / 2; }
        }

        public RectangleF(float x, float y, float width, float height)
        {
            // Example: x 10 and width -4 give Left 6 and Width 4, the same rectangle as x 6 and
            // width 4.
            this.UpperLeft = new Vector2(Math.Min(x, x+width), Math.Min(y, y + height));
            this.Dimensions = new Vector2(Math.Abs(width), Math.Abs(height));
        }

        public bool DoesIntersect(RectangleF other)
        {
            return this.Right >= other.Left &&
                   this.Left <= other.Right &&
                   this.Bottom >= other.Top &&
                   this.Top <= other.Bottom;
        }

        /// <summary>
        /// Turns edge coordinates into a size. Swapped edges still work, because the constructor
        /// corrects them.
        /// </summary>
        public static RectangleF CreateWithAbsolutes(float left, float top, float right, float bottom)
        {
            return new RectangleF(
                left, top,
                right - left, bottom - top);
        }
    }
}
