using System;
using Microsoft.Xna.Framework;

namespace DorneMex
{
    public static class GameMath
    {
        /// <summary>
        /// Four-digit approximations; RotateVector's PI shortcut matches only this exact value,
        /// e.g. DegreesToRadians(180).
        /// </summary>
        public const float PI = 3.1415f;
        public const float HalfPI = 1.57f;

        public static bool BoxCollision(
            float x1, float y1, float width1, float height1, 
            float x2, float y2, float width2, float height2)
        {
            // Inclusive bounds: boxes whose edges just touch count as colliding.
            return x1 + width1 >= x2 && x1 <= x2 + width2 && y1 + height1 >= y2 && y1 <= y2 + height2;
        }

        public static float GetDistance (float x1, float y1, float x2, float y2)
        {
 	        float distX = x2 - x1;
            float distY = y2 - y1;

	        return (float) Math.Sqrt(distX*distX + distY*distY);
        }

        public static float GetDistance(float distX, float distY)
        {
	        return (float) Math.Sqrt(distX*distX + distY*distY);
        }

        public static float AdjustSpeed(
            float curSpeed, float targetSpeed, 
            float acceleration, 
            float deceleration)
        {
            // Moves curSpeed one step toward targetSpeed without overshooting: cur 5, target 2,
            // deceleration 1 gives 4; cur 2.5 gives 2.
            if (curSpeed == targetSpeed)
                return curSpeed;

            float thisAccel;
            if (curSpeed > targetSpeed)
            {
                // Deceleration applies while speed shrinks toward zero, acceleration while it
                // grows away; from exactly zero, speeding up either way uses acceleration.
                thisAccel = (curSpeed > 0) ? deceleration : acceleration;
            }
            else 
            {
                thisAccel = (curSpeed >= 0) ? acceleration : deceleration;
            }

            if (curSpeed < targetSpeed)
            {
                curSpeed += thisAccel;
                if (curSpeed > targetSpeed)
                    curSpeed = targetSpeed;
            }
            else
            {
                curSpeed -= thisAccel;
                if (curSpeed < targetSpeed)
                    curSpeed = targetSpeed;
            }

            return curSpeed;
        }

        public static float GetAngleFromVector(float x, float y)
        {
            // Angle 0 points up (0,-1) and grows clockwise with y pointing down: (1,0) gives about
            // HalfPI.
            return (float)Math.Atan2(y, x) + HalfPI;
        }

        public static float GetAngleFromVector(Vector2 vec)
        {
            return GetAngleFromVector(vec.X, vec.Y);
        }

        public static float DotProduct(float x1, float y1, float x2, float y2)// dot product is commutative
        {
            return x1 * x2 + y1 * y2;
        }

        public static void GetVectorFromAngle(float angle, float speed, out float x, out float y)
        {
            Vector2 vec = GetVectorFromAngle(angle, speed);
            x = vec.X; y = vec.Y;
        }

        public static Vector2 GetVectorFromAngle(float angle, float speed)
        {
            // Here angle 0 points along +X, unlike GetAngleFromVector and RotateVector.
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
        }

        public static float GetGradientFromAngle(float angle)
        {
            float tangentAngle = PI / 2.0f - angle;

            return (float)Math.Tan(tangentAngle);
        }

        public static Vector2 RotateVector(Vector2 vec, float angle)
        {
            float newX, newY;
            RotateVector(vec.X, vec.Y, angle, out newX, out newY);
            
            return new Vector2(newX, newY);
        }

        public static void RotateVector(float vecX, float vecY, float angle, out float newVecX, out float newVecY)
        {
            // Exact-match shortcuts return the input unchanged or negated without trigonometric
            // rounding.
            if (angle == 0.0f)
            {
                newVecX = vecX;
                newVecY = vecY;

                return;
            }

            if (angle == PI)
            {
                newVecX = -vecX;
                newVecY = -vecY;

                return;
            }

            // get angle
            float rotAngle = GetAngleFromVector(vecX, vecY);

            //get distance
            float dist = GameMath.GetDistance(vecX, vecY);

            // Rebuilds the vector from the up-based angle and its length; a zero vector stays
            // zero.
            float newAngle = rotAngle + angle;

            newVecX = (float)(Math.Sin(newAngle) * dist);
            newVecY = -(float)(Math.Cos(newAngle) * dist);
        }

        /// <summary>
        /// Rotates a position around any point
        /// </summary>
        /// <param name="posX">X-Position to rotate</param>
        /// <param name="posY">Y-Position to rotate</param>
        /// <param name="width">Width of the object to rotate in pixel units (needed to adjust the rotation point to the objects center)</param>
        /// <param name="height">Height of the object to rotate in pixel units (needed to adjust the rotation point to the objects center)</param>
        /// <param name="rotPointRelX">The x-position of the rotation point relative to the objects upperLeft corner.</param>
        /// <param name="rotPointRelY">The y-position of the rotation point relative to the objects upperLeft corner.</param>
        /// <param name="angle">The rotation angle in radians</param>
        public static void RotateAroundPoint(
            float posX, float posY, 
            float width, float height,
            float rotPointRelX, float rotPointRelY,
            float angle,
            out float newPosX, out float newPosY)
        {
            float halfWidth = width / 2.0f;
            float halfHeight = height / 2.0f;

            // Vector from the rotation point to the center; rotating it and taking the center's
            // shift moves the position. Width and height 10, point (0,0), angle 0: (5,5) maps back
            // to (5,5), position unchanged.
            float origRotPointX = halfWidth - rotPointRelX;
            float origRotPointY = halfHeight - rotPointRelY;

            float dist = (float)Math.Sqrt(origRotPointX * origRotPointX + origRotPointY * origRotPointY);
            float origAngle = GameMath.GetAngleFromVector(origRotPointX, origRotPointY);

            origAngle = origAngle + angle;

            // rotate the newly stored vector
            float newRotPointX = rotPointRelX + (float)Math.Sin(origAngle) * dist;
            float newRotPointY = rotPointRelY - (float)Math.Cos(origAngle) * dist;

            // adjust the new vector to match the centered rotation point
            float diffX = newRotPointX - halfWidth;
            float diffY = newRotPointY - halfHeight;

            // use this new vector to modify the position
            newPosX = posX + diffX;
            newPosY = posY + diffY;
        }

        /// <summary>
        /// Gets a parabolic vector from one point to another
        /// </summary>
        /// <param name="from">Start Vector</param>
        /// <param name="to">Destination Vector</param>
        /// <param name="speed">Speed in x direction</param>
        /// <param name="grav">Gravity of the ball</param>
        public static Vector2 GetBallisticVector(Vector2 from, Vector2 to, float speed, float grav)
        {
            Vector2 dif = to - from;

            float time = Math.Abs(dif.X) / speed;

            // speedFactor is 1/time, so ySpeed = dy/time - grav*time/2: (0,0) to (100,0) at speed
            // 50, grav 10 gives time 2 and (50,-10).
            float speedFactor = speed / Math.Abs(dif.X);

            int dir = (from.X < to.X) ? 1 : -1;

            // x speed
            float xSpeed = speed * dir;

            // y speed
            float ySpeed = ((to.Y - from.Y) * speedFactor) - 0.5f * grav * time;

            // return
            return new Vector2(xSpeed, ySpeed);
        }

        public static float DegreesToRadians(float degrees)
        {
            return (degrees / 180.0f) * GameMath.PI;
        }

        public static float RadiansToDegrees(float radians)
        {
            return (radians / GameMath.PI) * 180.0f;
        }

        /// <summary>
        /// Projects vector one onto vector two.
        /// </summary>
        /// <param name="projectionX">Projected X-Component</param>
        /// <param name="projectionY">Projected Y-Component</param>
        public static void ProjectVector(
            float vectorX, float vectorY,
            float onVectorX, float onVectorY, 
            out float projectionX, out float projectionY)
        {
            float dotShadow = DotProduct(vectorX, vectorY, onVectorX, onVectorY);
            // Squared length of onVector, so it need not be unit length: (3,4) onto (2,0) gives
            // 6/4*(2,0) = (3,0).
            float onLengthSquared = onVectorX * onVectorX + onVectorY * onVectorY;
            projectionX = dotShadow / onLengthSquared * onVectorX;
            projectionY = dotShadow / onLengthSquared * onVectorY;
        }

        /// <summary>
        /// Gets value above a threshold by passing an offset and a repetition interval
        /// </summary>
        public static float GetValueAbove(float above, float offset, float interval)
        {
            // Equal counts as reached: offset 1, interval 3, above 8 gives 10; an offset already
            // at or above is returned as is.
            float val = offset;

            while (val < above)
                val += interval;

            return val;
        }

        public static int Clamp(int val, int lower, int upper)
        {
            // When lower exceeds upper the result is lower.
            return Math.Max(Math.Min(val, upper), lower);
        }

        public static float Clamp(float val, float lower, float upper)
        {
            return Math.Max(Math.Min(val, upper), lower);
        }


        public static int DivRem(int a, int b, out int result)
        {
            // Both truncate toward zero: DivRem(-7, 2) returns -3 with remainder -1.
            result = a % b;
            return a / b;
        }
        

        public static float ProperModulo(float a, float b)
        {
            // Shifts C#'s sign-of-dividend remainder into [0, b) for positive b: -1 mod 3 gives 2.
            float res = a % b;

            if (res < 0)
                res += b;

            return res;
        }

        public static int ProperModulo(int a, int b)
        {
            int res = a % b;

            if (res  < 0)
                res += b;

            return res;
        }

        public static float Pow(float x, float y)
        {
            return (float) Math.Pow(x, y);
        }
    }
}
