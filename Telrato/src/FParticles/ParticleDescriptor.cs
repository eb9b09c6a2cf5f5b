/*
 * Holds the settings for one particle type, filled by XmlSerializer from a particle root where
 * each public field maps to a child element of the same name. FinishLoading then turns the texture
 * file names into textures. ParticleMovement carries the style parameters that Particle reads for
 * movement and torque.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Telrato.FParticles
{
    [XmlRoot("particle")]
    public class ParticleDescriptor
    {
        public float initialAlpha = 1;
        public RandomValue randomAlpha = new RandomValue();

        [XmlArray("particleTextures")]
        [XmlArrayItem("tex")]
        public List<string> particleTextureFiles;
        /// <summary>
        /// Filled only by FinishLoading, which must run before any particle is created, since
        /// Create picks a texture from this list.
        /// </summary>
        [XmlIgnore]
        public List<Texture2D> particleTextures;

        public float showDelay;
        public RandomValue timeToLive;

        public float fadeInTime;
        public float fadeOutTime;

        public bool levelCollision;
        public bool weatherParticle = false;

        public bool dependsOnCamera = true;

        public ParticleMovement movement;

        public float growFactor = 0;

        public DrawingOrder drawingOrder = DrawingOrder.Background;

        public RandomValue disappearBelow = new RandomValue();
        public string disappearPlayEffect;

        public float? forceBrightness;

        public bool onDisappearCamShake;
        public float onDisappearCamShakeIntensity;
        public float onDisappearCamShakeDuration;

        public bool onDisappearRumble;
        public float onDisappearRumbleLowFreqIntensity;
        public float onDisappearRumbleHighFreqIntensity;
        public float onDisappearRumbleDuration;

        public bool canLiveBeyondCamera;
        public bool blood;

        public bool ignoreRotation;

        public void FinishLoading(string dir, Func<string, Texture2D> loadTex)
        {
            // Each name is joined to dir and loaded through loadTex, keeping list order.
            this.particleTextures = this.particleTextureFiles.Select(
                path => loadTex(DorneMex.StringHelp.AppendPath(dir,path))).ToList();
        }
    }

    public class ParticleMovement
    {
        [XmlAttribute("style")]
        public ParticleMovementStyle style;

        /// <summary>
        /// Added to velY per unit of time for ballistic particles.
        /// </summary>
        public float grav;

        /// <summary>
        /// For slowDown, the distance travelled at full speed before steps are scaled by
        /// slowDownFactor.
        /// </summary>
        public float slowDownDist;
        public float slowDownFactor;

        public RandomValue sinFloatDistX;
        public RandomValue sinFloatDistY;
        public RandomValue sinFloatSpeed;
        
        public ParticleTorque torque = new ParticleTorque();
    }
}
