/*
 * Represents a rotated rectangle by its center, size and rotation, and tests overlap with the
 * separating axis theorem. Intersects uses this box's width and height directions as projection
 * axes, then the other box's. On each axis the four corners of both boxes are projected, and the
 * two intervals are compared. A gap on any axis ends the test with false. Projections are divided
 * by the axis length, so the axis vectors need not be unit length.
 */
using Microsoft.Xna.Framework;

namespace DorneMex
{
    /// <summary>
    /// Class that represents a rectangle in 2D space with width,height and rotation
    /// </summary>
    public class OrientedBoundingBox
    {
        public float CenterX { get; set; }

        public float CenterY { get; set; }

        public float Rotation { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public bool Intersects(OrientedBoundingBox other)
        {
            return this.DoProjectionsIntersectOnMyAxes(other) 
                && other.DoProjectionsIntersectOnMyAxes(this);
        }

        internal bool DoProjectionsIntersectOnMyAxes(OrientedBoundingBox other)
        {
            float width_x, width_y;
            // With Width 4 and Rotation 0 the axis is (4, 0). Its length only scales the
            // projections, and getDistOnAxis divides that back out.
            GameMath.RotateVector(Width, 0, Rotation, out width_x, out width_y);

            bool doIntersect1 = this.doProjectionsIntersectOnAxis(width_x, width_y, other);
            // Returning early skips the height axis once a separating axis is found.
            if (!doIntersect1)
                return false;

            float height_x, height_y;
            GameMath.RotateVector(0, Height, Rotation, out height_x, out height_y);

            bool doIntersect2 = this.doProjectionsIntersectOnAxis(height_x, height_y, other);
            if (!doIntersect2)
                return false;

            return true;
        }

        /// <remarks>Will return false if boxes just touch their edges</remarks>
        private bool doProjectionsIntersectOnAxis(float axisX, float axisY, OrientedBoundingBox other)
        {
            // The intervals overlap only when each one starts before the other one ends.
            float minOfThisAxis, maxOfThisAxis;
            this.GetMaxExtentsOnAxis(axisX, axisY, out minOfThisAxis, out maxOfThisAxis);

            float minOfOtherAxis, maxOfOtherAxis;
            other.GetMaxExtentsOnAxis(axisX, axisY, out minOfOtherAxis, out maxOfOtherAxis);

            // Strict comparisons: projections meeting at a single point do not overlap.
            bool doIntersectOnAxis = (minOfThisAxis < maxOfOtherAxis  && maxOfThisAxis > minOfOtherAxis);

            return doIntersectOnAxis;
        }

        internal void GetMaxExtentsOnAxis(float axisX, float axisY, out float minProjExtent, out float maxProjExtent)
        {
            // Projects the center plus and minus the rotated half width and half height together,
            // the four corners, and keeps the smallest and largest.
            float width_x, width_y;
            GameMath.RotateVector(Width / 2.0f, 0, Rotation, out width_x, out width_y);

            float height_x, height_y;
            GameMath.RotateVector(0, Height / 2.0f, Rotation, out height_x, out height_y);

            // Example: center (10, 0), Width 4, Height 2, Rotation 0, axis (1, 0). The corner
            // offsets are (2, 1), (-2, -1), (2, -1) and (-2, 1), so the projections are 12, 8, 12
            // and 8, and the extents are 8 and 12.
            float dist1 = this.getDistOnAxis(CenterX, CenterY, width_x + height_x, width_y + height_y, axisX, axisY);

            float smallestDist = dist1;
            float biggestDist = dist1;

            float dist2 = this.getDistOnAxis(CenterX, CenterY, -width_x - height_x, -width_y - height_y, axisX, axisY);

            if (dist2 < smallestDist)
                smallestDist = dist2;
            if (dist2 > biggestDist)
                biggestDist = dist2;

            float dist3 = this.getDistOnAxis(CenterX, CenterY, width_x - height_x, width_y - height_y, axisX, axisY);

            if (dist3 < smallestDist)
                smallestDist = dist3;
            if (dist3 > biggestDist)
                biggestDist = dist3;

            float dist4 = this.getDistOnAxis(CenterX, CenterY, -width_x + height_x, -width_y + height_y, axisX, axisY);

            if (dist4 < smallestDist)
                smallestDist = dist4;
            if (dist4 > biggestDist)
                biggestDist = dist4;

            minProjExtent = smallestDist;
            maxProjExtent = biggestDist;
        }

        private float getDistOnAxis(
            float originX, float originY,
            float vectorX, float vectorY,
            float axisX, float axisY)
        {
            // Projection is linear, so a corner's place on the axis is the center's projection
            // plus the projection of the offset.
            float posDist    = this.getDistOnAxis(originX, originY, axisX, axisY);
            float vectorDist = this.getDistOnAxis(vectorX, vectorY, axisX, axisY);

            float totalDist = posDist + vectorDist;

            return totalDist; // negative or positive depending on axis
        }

        private float getDistOnAxis(float vectorX, float vectorY, float axisX, float axisY)
        {
            float dotted = GameMath.DotProduct(vectorX, vectorY, axisX, axisY);
            // A zero Width or Height makes the axis (0, 0). Every projection is then 0/0, which is
            // NaN, and the strict comparisons report no overlap.
            float distOnAxis = dotted / GameMath.GetDistance(axisX, axisY);

            return distOnAxis;
        }
    }
}
