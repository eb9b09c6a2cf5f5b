/*
 * Builds a Telrato Particles system over a content folder and passes the Scene itself as the five
 * contexts SetContext takes, so the system's shake, rumble and collision queries land here. Shake
 * and rumble calls are appended to Log as text. Collisions are decided by public fields that a
 * test sets before calling Update. Update steps the system, Frame draws all layers into a Width by
 * Height colour array, and Lit sums that array up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DorneMex;
using DorneMex.FAudio;
using Microsoft.Xna.Framework;
using Telrato;
using Telrato.FParticles;
using Telrato.FPhysics;

/// <summary>
/// The game's side of Telrato for the tests: files through DorneMex's Resource and StringHelp
/// ('\' in the paths Telrato builds turned into '/'), and hooks that record what they are told.
/// </summary>
public class Scene : ICamShake, ICollidesWithLevel, ICollidesWithWater, ICollidesWithShelter, ICollidesWithBullet, IControllerRumble
{
    public const int Width = 320, Height = 240;
    public readonly List<string> Log = new List<string>();
    public readonly Particles P;
    readonly int maxParticles;
    /// <summary>
    /// FloorY at 1000 lies far below the 240-pixel frame, so nothing touches the level until a test
    /// raises the floor. ShelterY at float.MaxValue keeps every point unsheltered by default.
    /// </summary>
    public float FloorY = 1000, ShelterY = float.MaxValue, BulletVelX, BulletDamage;
    public Pond Water;

    public Scene(int maxParticles = 100, int maxObjects = 20, string content = null)
    {
        // A null content falls back to Gfx.Content, so a test can point the Scene at a copied
        // folder instead.
        content = content ?? Gfx.Content;
        this.maxParticles = maxParticles;
        // Only the path-based loaders go through fix; sound cue names are passed on unchanged.
        Func<string, string> fix = path => path.Replace('\\', '/');
        var funcs = new ResourceLoadFuncs
        {
            LoadTexture = path => Resource.LoadTex(fix(path)),
            LoadStream = path => Resource.LoadStream(fix(path)),
            LoadSound = name => XNAAudio.Instance.GetCue(name),
            EnumerateFiles = path => StringHelp.EnumerateFiles(fix(path)),
            EnumerateDirectories = path => StringHelp.EnumerateDirectories(fix(path)),
        };
        P = new Particles(Path.Combine(content, "particles"), maxParticles, Path.Combine(content, "physics"), maxObjects,
            Path.Combine(content, "effects"), 2000, 1000, this, 1, funcs);
        // Runs only after P exists, because it is a call on P.
        P.SetContext(this, this, this, this, this);
    }

    public void Shake(float intensity, float duration) => Log.Add($"shake {intensity} {duration}");
    public void Rumble(float low, float high, float duration) => Log.Add($"rumble {low} {high} {duration}");
    /// <summary>
    /// Only the bottom edge counts and x and w are ignored, so the floor spans all columns: with
    /// FloorY 200, y 190 and h 12 gives 202 &gt; 200, a hit.
    /// </summary>
    public bool CollidesWithLevel(float x, float y, float w, float h) => y + h > FloorY;
    public bool CollidesWithShelter(float x, float y, float w, float h) => y > ShelterY;
    /// <summary>
    /// Returns the pond once the box bottom passes the pond's top edge, and null while Water is
    /// unset.
    /// </summary>
    public IPhysicsWater CheckPhysicsWaterCollision(float l, float t, float w, float h) =>
        Water != null && t + h > Water.Rect.Top ? Water : null;

    /// <summary>While BulletDamage is set, every frame brings a new bullet.</summary>
    public bool CollidesWithBullet(RectangleF rect, out IPhysicsBullet bullet)
    {
        // Each call makes a Bullet with an empty hit set, so AlreadyHitMe is false for every
        // object on each new frame.
        bullet = BulletDamage > 0 ? new Bullet { VelX = BulletVelX, Damage = BulletDamage } : null;
        return bullet != null;
    }

    public void Update(int frames = 1)
    {
        // Each pass advances the system by one time unit with the other three arguments at zero.
        for (int i = 0; i < frames; i++)
            P.Update(1, 0, 0, 0);
    }

    /// <summary>
    /// The live count is the pool size minus the private inactive list, read by reflection: with
    /// maxParticles 4 and no free slots it is 4.
    /// </summary>
    public int LiveParticles => maxParticles - ((List<int>)typeof(ParticlesSystem)
        .GetField("inactiveParticles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(P.ParticlesSystem)).Count;

    public PhysicsObject Create(string id, float x, float y, PhysicsParticleEffectType modifiers = PhysicsParticleEffectType.none) =>
        P.PhysicsSystem.CreatePhysicsObject(id, x, y, 0, 0, 0, 0, 1, modifiers);

    /// <summary>Draws every layer back to front through Particles.Draw and reads the frame back.</summary>
    public Color[] Frame(float camX = 0, float camY = 0, float blood = 1, float brightness = 1) => Gfx.Render(Width, Height, () =>
    {
        // Enum.GetValues yields the values in ascending numeric order, which sets the drawing
        // order.
        foreach (DrawingOrder order in Enum.GetValues(typeof(DrawingOrder)))
            P.Draw(order, camX, camY, blood, brightness);
    });

    /// <summary>Bounding box (left, top, right, bottom, inclusive) and count of the pixels brighter than min.</summary>
    public static (int left, int top, int right, int bottom, int count) Lit(Color[] px, int min = 127, int width = Width)
    {
        // Only the red channel is compared, and strictly above min.
        var lit = Enumerable.Range(0, px.Length).Where(i => px[i].R > min).ToList();
        if (lit.Count == 0)
            return (-1, -1, -1, -1, 0);
        // Index i maps to column i % width and row i / width, so 100 * 320 + 100 = 32100 is (100,
        // 100).
        return (lit.Min(i => i % width), lit.Min(i => i / width), lit.Max(i => i % width), lit.Max(i => i / width), lit.Count);
    }

    public class Pond : IPhysicsWater
    {
        public RectangleF Rect { get; set; }
        public readonly List<int> Splashes = new List<int>();
        /// <summary>
        /// Only the drip count is recorded; position, strength and the blood flag are dropped.
        /// </summary>
        public void WaveAndSplash(float x, float y, float strength, int drips, bool blood) => Splashes.Add(drips);
    }

    class Bullet : IPhysicsBullet
    {
        readonly HashSet<object> hit = new HashSet<object>();
        public float Left => 0;
        public float Top => 0;
        public float Width => 1;
        public float Height => 1;
        public float VelX { get; set; }
        public float VelY => 0;
        public float Damage;
        public bool AlreadyHitMe(object o) => hit.Contains(o);
        public void RegisterHit(object o) => hit.Add(o);
        public float GetDamage() => Damage;
    }
}
