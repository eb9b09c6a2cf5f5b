/*
 * Simulates and draws one particle. Create samples the particle's texture, lifetime, alpha and
 * motion from a ParticleDescriptor. Update then moves, rotates, scales and fades it, and flags
 * Dispose when its lifetime ends, when it hits the level, or when it sinks past its vanish line.
 * Stored positions are the texture's top-left corner. They are offsets from an EmitterEffect when
 * one is given, and ActualPosX/ActualPosY add that effect's current position. The ParticlesSystem
 * owner is passed into each call for level collision, camera shake, rumble and follow-up effects.
 */
using System;
using System.Linq;
using DorneMex.FVideo;
using Microsoft.Xna.Framework.Graphics;
using DorneMex;
using Telrato.FEmitterEffects;

namespace Telrato.FParticles
{
    /// <summary>
    /// Create sets the per-particle state from a descriptor; Update and Draw then read and advance
    /// it.
    /// </summary>
    public struct Particle
    {
        private Texture2D Tex;

        /// <summary>
        /// Set when the lifetime ends, on level collision, through Kill, or once the particle's top
        /// passes disappearBelowY; Draw skips disposed particles.
        /// </summary>
        public bool Dispose;
        public DrawingOrder DrawingOrder;

        private ParticleDescriptor descriptor;
        private float curShowDelay;
        private float initialTimeToLive;
        private float curTimeToLive;
        private float posX, posY;
        private float rotation;
        private float initialTorque;
        private int dir;
        private ParticleMovementStyle movementStyle;
        private float velX, velY;
        private float distanceMoved;
        /// <summary>
        /// Direction of the current sinFloat leg; it flips at each end of the sinFloatDistX span.
        /// </summary>
        private SinFloatDirection curDirection;
        private float sinFloatCurX, sinFloatCurY;
        private float sinFloatSpeed;
        private float sinFloatDistX, sinFloatDistY;

        private float alpha;
        private float curScale;

        /// <summary>
        /// A world-space Y line. The particle is clipped as its bottom edge passes the line and
        /// disposed once its top edge does.
        /// </summary>
        private float disappearBelowY;
        private bool playedDisappearEffects;

        private float randomAlpha;
        private EmitterEffect positionRelativeTo;

        private float ActualPosX
        {
            get
            {
                return this.posX + (this.positionRelativeTo != null ? this.positionRelativeTo.PosX : 0);
            }
        }

        private float ActualPosY
        {
            get
            {
                return this.posY + (this.positionRelativeTo != null ? this.positionRelativeTo.PosY : 0);
            }
        }

        public void Create(float posX, float posY, float velX, float velY,
            EmitterEffect positionRelativeTo,
            ParticleDescriptor descriptor, ParticlesSystem owner, int dir)
        {
            this.descriptor = descriptor;

            // Facing follows the sign of velX; only an exactly zero velX falls back to the dir
            // passed in.
            if (velX == 0) this.dir = dir;
            else this.dir = velX <= 0 ? -1 : 1;

            this.Tex = FRandom.RandomChoice(descriptor.particleTextures);
            // Subtracting half the texture size centres the texture on the spawn point: a 16x8
            // texture spawned at (100, 50) stores (92, 46).
            this.posX = posX - this.Tex.Width / 2f;
            this.posY = posY - this.Tex.Height / 2f;
            this.positionRelativeTo = positionRelativeTo;
            this.distanceMoved = 0;

            this.randomAlpha = this.descriptor.randomAlpha.active
                ? this.descriptor.randomAlpha.GetValue() : 1;

            this.curShowDelay = descriptor.showDelay;
            this.initialTimeToLive = descriptor.timeToLive.GetValue();
            this.curTimeToLive = this.initialTimeToLive;
            this.alpha = descriptor.initialAlpha;
            // With a fade-in, the particle starts invisible and Update raises alpha toward
            // initialAlpha.
            if (this.descriptor.fadeInTime > 0) this.alpha = 0;

            this.curScale = 1;

            this.movementStyle = descriptor.movement.style;
            switch (this.movementStyle)
            {
                case ParticleMovementStyle.sinFloat:
                    // sinFloat ignores the spawn velocity. Its drawn position comes from
                    // sinFloatCurX/Y, while posX/posY stay fixed as the anchor of the float path.
                    this.velX = 0;
                    this.velY = 0;
                    this.sinFloatDistX = descriptor.movement.sinFloatDistX.GetValue();
                    this.sinFloatDistY = descriptor.movement.sinFloatDistY.GetValue();
                    this.sinFloatSpeed = descriptor.movement.sinFloatSpeed.GetValue();
                    // Starts at a random point along the span, taken from RndFloat(sinFloatDistX),
                    // rather than at its left end.
                    this.sinFloatCurX = this.posX + DorneMex.FRandom.RndFloat(this.sinFloatDistX);
                    this.sinFloatCurY = this.posY;
                    break;
                default:
                    this.velX = velX;
                    this.velY = velY;
                    break;
            }

            this.initialTorque = descriptor.movement.torque.GetValue();
            this.rotation = 0;
            if (descriptor.movement.torque.randomInitialRotation)
            {
                this.rotation = DorneMex.FRandom.RndFloat(6.283f);
            }
            else if (this.descriptor.movement.torque.style == ParticleTorqueBehavior.pointInDirection)
            {
                // Sets the initial rotation from the spawn velocity; a random initial rotation
                // takes precedence over this.
                this.rotatePointInDirection();
            }

            if (descriptor.disappearBelow.active)
            {
                // The vanish line is measured from the spawn Y before the texture centring, so the
                // offset is relative to the emitter point; through ActualPosY it includes the
                // position of the effect the particle is relative to.
                this.disappearBelowY = this.ActualPosY + this.Tex.Height / 2f + descriptor.disappearBelow.GetValue();
            }

            this.Dispose = false;
            this.playedDisappearEffects = false;
            this.DrawingOrder = descriptor.drawingOrder;

            // Checking at creation kills a particle spawned inside level geometry before it is
            // ever drawn.
            this.checkLevelCollision(owner);
        }

        public void Update(float timefactor, float camX, float camY, ParticlesSystem owner)
        {
            if (this.movementStyle == ParticleMovementStyle.sinFloat)
            {
                // Off-window sinFloat particles skip the whole update, including the lifetime
                // countdown, so they do not age outside the camX to camX + 1280 range.
                if (this.posX > camX + 1280 || this.posX + this.Tex.Width < camX)
                {
                    return;
                }
            }

            // A style not listed here leaves the particle unmoved.
            switch (this.movementStyle)
            {
                case ParticleMovementStyle.ballistic:
                    this.moveBallistic(timefactor);
                    break;
                case ParticleMovementStyle.straight:
                    this.moveStraight(timefactor);
                    break;
                case ParticleMovementStyle.sinFloat:
                    this.moveSinFloat(camX, camY, timefactor, owner);
                    break;
                case ParticleMovementStyle.slowDown:
                    this.moveSlowDown(timefactor);
                    break;
            }

            switch (this.descriptor.movement.torque.style)
            {
                case ParticleTorqueBehavior.rotateInDirection:
                    this.rotateInDirection(timefactor);
                    break;
                case ParticleTorqueBehavior.rotateWithVelX:
                    this.rotateWithVelX(timefactor);
                    break;
                case ParticleTorqueBehavior.pointInDirection:
                    this.rotatePointInDirection();
                    break;
            }

            // Growth is linear: growFactor 0.5 with timefactor 2 adds 1 to the scale.
            this.curScale += descriptor.growFactor * timefactor;

            if (this.curShowDelay > 0)
            {
                this.curShowDelay -= timefactor;
            }

            this.checkLevelCollision(owner);

            // Fade-in uses the time since the show delay ended. With lifetime 10, fadeInTime 2 and
            // initialAlpha 0.8, after 1 unit alpha is (10 - 9) / 2 * 0.8 = 0.4. A fadeInTime of 0
            // never enters this branch.
            if (this.initialTimeToLive - this.curTimeToLive < this.descriptor.fadeInTime)
            {
                this.alpha = (this.initialTimeToLive - this.curTimeToLive) / this.descriptor.fadeInTime * this.descriptor.initialAlpha;
            }
            else this.alpha = this.descriptor.initialAlpha;

            // The lifetime runs only when timeToLive is active and the show delay is over.
            // Otherwise the particle ends only through collision, Kill or disappearBelow.
            if (this.descriptor.timeToLive.active && this.curShowDelay <= 0)
            {
                this.curTimeToLive -= timefactor;
                // Fade-out overrides fade-in: with fadeOutTime 1 and 0.5 left, alpha is 0.5 *
                // initialAlpha.
                if (this.curTimeToLive < this.descriptor.fadeOutTime)
                {
                    this.alpha = this.curTimeToLive / this.descriptor.fadeOutTime * this.descriptor.initialAlpha;
                }

                if (this.curTimeToLive <= 0)
                {
                    this.Dispose = true;
                }
            }

            this.checkDisappear(owner);
        }

        private void checkDisappear(ParticlesSystem owner)
        {
            if (this.descriptor.disappearBelow.active &&
                (this.ActualPosY + Tex.Height) > this.disappearBelowY)
            {
                // Fires once, on the first update where the bottom edge is past the line. It needs
                // disappearPlayEffect to be set, and that name also gates the camera shake and
                // rumble.
                if (!this.playedDisappearEffects && this.descriptor.disappearPlayEffect != null)
                {
                    this.onDisappearEmitterEffect(owner);
                    this.onDisappearCamShake(owner);
                    this.onDisappearRumble(owner);
                    this.playedDisappearEffects = true;
                }

                // While only the bottom edge is past the line, the particle stays alive and Draw
                // cuts it off at the line.
                if (this.ActualPosY > this.disappearBelowY)
                {
                    this.Dispose = true;
                }
            }
        }

        private void onDisappearEmitterEffect(ParticlesSystem owner)
        {
            // The follow-up effect starts at the texture centre and uses dir as its direction.
            owner.PlayEmitterEffect(this.ActualPosX + this.Tex.Width / 2f,
                this.ActualPosY + this.Tex.Height / 2f,
                this.dir, this.descriptor.disappearPlayEffect);
        }

        private void onDisappearCamShake(ParticlesSystem owner)
        {
            if (this.descriptor.onDisappearCamShake)
            {
                owner.RefCamShake.Shake(this.descriptor.onDisappearCamShakeIntensity,
                    this.descriptor.onDisappearCamShakeDuration);
            }
        }

        private void onDisappearRumble(ParticlesSystem owner)
        {
            if (this.descriptor.onDisappearRumble)
            {
                owner.RefControllerRumble.Rumble(this.descriptor.onDisappearRumbleLowFreqIntensity,
                    this.descriptor.onDisappearRumbleHighFreqIntensity,
                    this.descriptor.onDisappearRumbleDuration);
            }
        }

        private void checkLevelCollision(ParticlesSystem owner)
        {
            if (this.descriptor.levelCollision)
            {
                // Also kills particles whose right edge is at or left of x = 0.
                if (this.ActualPosX + this.Tex.Width <= 0 ||
                    owner.RefLevelCollision.CollidesWithLevel(
                    this.ActualPosX, this.ActualPosY, this.Tex.Width, this.Tex.Height))
                {
                    this.Kill();
                }
            }
        }

        private void moveBallistic(float timefactor)
        {
            this.velY += this.descriptor.movement.grav * timefactor;

            this.posX += this.velX * timefactor;
            this.posY += this.velY * timefactor;
        }

        private void moveStraight(float timefactor)
        {
            this.posX += this.velX * timefactor;
            this.posY += this.velY * timefactor;
        }

        private void moveSinFloat(float camX, float camY, float timefactor, ParticlesSystem owner)
        {
            // A derived horizontal velocity for the torque styles. Its sine phase runs from pi/20
            // to 19pi/20 as sinFloatCurX crosses the span, so it stays positive inside it.
            this.velX = (float)Math.Sin((float)Math.PI / 20 + (this.sinFloatCurX - this.posX) / this.sinFloatDistX * 18 / 20 * (float)Math.PI) * this.sinFloatSpeed;

            if (this.curDirection == SinFloatDirection.Right)
            {
                this.sinFloatCurX += (timefactor * this.sinFloatSpeed);

                if (this.sinFloatCurX >= this.posX + this.sinFloatDistX)
                {
                    this.sinFloatCurX = this.posX + this.sinFloatDistX;
                    this.curDirection = SinFloatDirection.Left;
                }
            }
            else
            {
                this.sinFloatCurX -= (timefactor * this.sinFloatSpeed);

                if (this.sinFloatCurX <= this.posX)
                {
                    this.sinFloatCurX = this.posX;
                    this.curDirection = SinFloatDirection.Right;
                }
            }

            if (this.curDirection == SinFloatDirection.Right)
            {
                // Y follows one full sine period per leg, mirrored on leftward legs. With
                // sinFloatDistY 20 and posY 100, it is 90 at the left end and stays between 80 and
                // 100.
                this.sinFloatCurY = (float)Math.Sin((this.sinFloatCurX - this.posX) /
                    this.sinFloatDistX * 2 * Math.PI) * this.sinFloatDistY / 2 + (this.posY - this.sinFloatDistY / 2);
            }
            else
            {
                this.sinFloatCurY = -(float)Math.Sin((this.sinFloatCurX - this.posX) /
                    this.sinFloatDistX * 2 * Math.PI) * this.sinFloatDistY / 2 + (this.posY - this.sinFloatDistY / 2);
            }
        }

        private void moveSlowDown(float timefactor)
        {
            float curVelX = this.velX * timefactor;
            float curVelY = this.velY * timefactor;

            float dist = GameMath.GetDistance(curVelX, curVelY);
            float dirX = curVelX / dist;
            float dirY = curVelY / dist;

            // Trace with slowDownDist 10, distanceMoved 8 and a step of 5: 2 units move at full
            // speed and 3 more are scaled by slowDownFactor. Once past the distance, the regular
            // part is negative and the whole step is slowed.
            float currentRegularDist = this.descriptor.movement.slowDownDist - this.distanceMoved;
            currentRegularDist = Math.Min(dist, currentRegularDist);

            float currentSlowedDist = this.distanceMoved + dist -
                this.descriptor.movement.slowDownDist;
            currentSlowedDist = Math.Min(dist, currentSlowedDist);

            if (currentRegularDist > 0)
            {
                this.posX += currentRegularDist * dirX;
                this.posY += currentRegularDist * dirY;
                this.distanceMoved += currentRegularDist;
            }

            if (currentSlowedDist > 0)
            {
                float curSlowDownFactor = this.descriptor.movement.slowDownFactor;
                this.posX += currentSlowedDist * dirX * curSlowDownFactor;
                this.posY += currentSlowedDist * dirY * curSlowDownFactor;
                // distanceMoved grows by the scaled amount, so it tracks the distance actually
                // covered.
                this.distanceMoved += currentSlowedDist * curSlowDownFactor;
            }
        }

        private void rotateInDirection(float timefactor)
        {
            // Turns at a constant rate whose sign follows the horizontal direction.
            if (this.velX < 0)
            {
                this.rotation -= this.initialTorque * timefactor;
            }
            else this.rotation += this.initialTorque * timefactor;
        }

        private void rotateWithVelX(float timefactor)
        {
            this.rotation += this.initialTorque * this.velX * timefactor;
        }

        private void rotatePointInDirection()
        {
            this.rotation = GameMath.GetAngleFromVector(this.velX, this.velY);
        }

        public void Kill()
        {
            this.Dispose = true;
        }

        public void Draw(float camX, float camY, float bloodBrightness, float brightness,
            ParticlesSystem owner)
        {
            // Nothing is drawn during the show delay.
            if (this.Dispose || this.curShowDelay > 0) return;

            float posX, posY;
            if (this.movementStyle == ParticleMovementStyle.sinFloat)
            {
                posX = this.sinFloatCurX;
                posY = this.sinFloatCurY;
            }
            else
            {
                posX = this.ActualPosX;
                posY = this.ActualPosY;
            }

            // Culls with the same window used by Update for sinFloat particles. Particles that do
            // not depend on the camera are drawn at their raw coordinates.
            if (this.descriptor.dependsOnCamera)
            {
                if (posX + this.Tex.Width <= camX || posX > camX + 1280)
                    return;
            }


            // forceBrightness, when set, overrides both the blood and the normal brightness.
            float curBrightness = this.descriptor.forceBrightness ?? 
                (this.descriptor.blood ? bloodBrightness : brightness);

            float drawX = posX;
            float drawY = posY;

            if (this.descriptor.dependsOnCamera)
            {
                drawX -= camX;
                drawY -= camY;
            }

            if (this.descriptor.disappearBelow.active &&
                (this.ActualPosY + Tex.Height) > this.disappearBelowY)
            {
                // The drawn height shrinks by how far the bottom edge is past the line: a 32-pixel
                // texture 12 past it draws 20 rows.
                float heightToBeRemoved = this.ActualPosY + this.Tex.Height - disappearBelowY;
                DorneMex.FVideo.XNAVideo.Instance.DrawPart(Tex, drawX, drawY, 0, 0, 0,
                    Tex.Width, (int)(this.Tex.Height - heightToBeRemoved), 0,
                    this.dir, this.alpha * this.randomAlpha, curBrightness, null, 1, 1,
                    BlendEffect.None, true);
            }
            else
            {
                DorneMex.FVideo.XNAVideo.Instance.Draw(Tex, drawX, drawY, 0,
                    this.descriptor.ignoreRotation ? 0 : this.rotation, this.dir,
                    this.alpha * this.randomAlpha, curBrightness, null,
                    this.curScale, this.curScale, BlendEffect.None, true);
            }
        }
    }
}
