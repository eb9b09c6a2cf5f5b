using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorneMex;
using FarseerPhysics.Dynamics.Joints;
using Telrato;
using Telrato.FParticles;
using Telrato.FPhysics;
using Xunit;

public class TelratoTests
{
    const PhysicsParticleEffectType None = PhysicsParticleEffectType.none;

    [Fact]
    public void T1_LoadsPrototypesEffectsAndParticleDescriptors() => Gfx.Run(() =>
    {
        var s = new Scene();
        // Effects in a subfolder are found with either separator.
        s.P.EmitterSystem.CreateEffect(0, 0, 1, "sub/puff.xml");
        s.P.EmitterSystem.CreateEffect(0, 0, 1, "sub\\puff.xml");
        Assert.Equal(2, s.P.EmitterSystem.EffectCount);
        // Every prototype, from subfolders too; a "super" template is no prototype of its own.
        foreach (string id in new[] { "crate.xml", "props/torch.xml", "ragdoll.xml" })
            s.Create(id, 100, 100);
        Assert.Equal(4, s.P.PhysicsSystem.PhysicsObjects);
        Assert.Throws<KeyNotFoundException>(() => s.Create("base.xml", 0, 0));
        // Particle descriptors load on demand, once, with textures beside them.
        ParticleDescriptor smoke = s.P.ParticlesSystem.GetParticleDescriptor("sub/smoke.xml");
        Assert.Same(smoke, s.P.ParticlesSystem.GetParticleDescriptor("sub/smoke.xml"));
        Assert.Equal(6, smoke.particleTextures[0].Width);
    });

    [Fact]
    public void T2_BurstsStreamsAndManagedEffects() => Gfx.Run(() =>
    {
        var s = new Scene();
        var effects = s.P.EmitterSystem;
        // A burst spawns particleRate particles at once, spaced evenly along the trail it was given.
        var burst = effects.CreateEffect(0, 0, 1, "burst.xml");
        burst.SetPosition(40, 100, 100, 100);
        burst.Fire();
        Assert.Equal(5, s.LiveParticles);
        var frame = Scene.Lit(s.Frame());
        Assert.Equal((48, 98, 91, 101, 80), frame);
        effects.DestroyEffect(burst);
        s.P.ParticlesSystem.ClearParticles();

        // A stream waits out its activation delay, then spawns particleRate per time unit until its active time ends:
        // its first particle as soon as the delay has elapsed.
        var stream = effects.CreateEffect(100, 100, 1, "stream.xml");
        stream.Fire();
        var counts = new List<int>();
        for (int i = 0; i < 6; i++)
        {
            s.Update();
            counts.Add(s.LiveParticles);
        }
        Assert.Equal(new[] { 0, 1, 3, 5, 7, 7 }, counts);
        // Its particles hold their place relative to the effect.
        stream.SetPosition(200, 50);
        Assert.Equal((197, 47, 202, 52), Box(Scene.Lit(s.Frame(), 0)));
        Assert.Equal(1, effects.EffectCount);
        // A stopped stream spawns no more.
        var stopped = effects.CreateEffect(100, 100, 1, "sub/puff.xml");
        stopped.Fire();
        stopped.Stop();
        s.Update(4);
        Assert.Equal(7 + 1, s.LiveParticles);
        effects.ClearEffects();
        Assert.Equal(0, effects.EffectCount);
        s.P.ParticlesSystem.ClearParticles();

        // Managed effects are removed once all their emitters are done.
        effects.CreateEffectAndFire(100, 100, 1, "burst.xml");
        effects.CreateEffectAndFire(100, 100, 1, "stream.xml");
        s.Update();
        Assert.Equal(1, effects.EffectCount);
        s.Update(5);
        Assert.Equal(0, effects.EffectCount);
        s.P.ParticlesSystem.ClearParticles();

        // Direction scales velX, angle turns velocity; sparks fall under their gravity.
        effects.CreateEffectAndFire(100, 100, -1, "burst.xml");
        s.Update(2);
        Assert.Equal((94, 101, 97, 104), Box(Scene.Lit(s.Frame())));
        s.P.ParticlesSystem.ClearParticles();
        effects.CreateEffectAndFire(100, 100, 1, (float)Math.PI / 2, "burst.xml");
        s.Update(2);
        Assert.Equal((98, 105, 101, 108), Box(Scene.Lit(s.Frame())));
        // A stream spreads its spawns along the trail too: its first object comes halfway.
        var moving = effects.CreateEffect(0, 0, 1, "crates.xml");
        moving.SetPosition(100, 100, 60, 100);
        moving.Fire();
        Assert.Equal(80, s.P.PhysicsSystem.getObjectsInArea(0, 0, Scene.Width, Scene.Height).Single().CenterX, 0.01f);
    });

    [Fact]
    public void T3_PoolShelterLevelCollisionAndDispersion() => Gfx.Run(() =>
    {
        var s = new Scene(maxParticles: 4) { ShelterY = 150, FloorY = 200 };
        var ps = s.P.ParticlesSystem;
        // Weather particles are not made under shelter.
        ps.CreateParticle(50, 100, 0, 0, 1, null, "rain.xml");
        ps.CreateParticle(50, 160, 0, 0, 1, null, "rain.xml");
        Assert.Equal(1, s.LiveParticles);
        // The pool drops what it has no room for.
        s.P.EmitterSystem.CreateEffectAndFire(100, 100, 1, "burst.xml");
        Assert.Equal(4, s.LiveParticles);
        ps.ClearParticles();
        // Level collision kills a particle on contact, and one wholly left of x = 0 at once.
        ps.CreateParticle(100, 190, 0, 0, 1, null, "spark.xml");
        ps.CreateParticle(-10, 50, 0, 0, 1, null, "spark.xml");
        s.Update();
        Assert.Equal(1, s.LiveParticles);
        s.Update(3);
        Assert.Equal(0, s.LiveParticles);
        // Dispersion makes its kind's particle; a kind without a descriptor throws.
        ps.LoadDispersionEffects();
        s.P.EmitterSystem.SpawnDispersion(50, 50, 0, 0, TileDispersion.Guts);
        Assert.Equal(1, s.LiveParticles);
        Assert.Throws<Exception>(() => s.P.EmitterSystem.SpawnDispersion(50, 50, 0, 0, TileDispersion.Snow));
        ps.Destroy();
        Assert.Throws<KeyNotFoundException>(() => ps.Draw(DrawingOrder.Background, 0, 0, 1, 1));
    });

    [Fact]
    public void T3_FadeInFadeOutAndTimeToLive() => Gfx.Run(() =>
    {
        var s = new Scene();
        s.P.ParticlesSystem.CreateParticle(100, 100, 0, 0, 1, null, "sub/smoke.xml");
        var reds = new List<int>();
        for (int i = 0; i < 10; i++)
        {
            s.Update();
            reds.Add(s.Frame()[100 * Scene.Width + 100].R);
        }
        Assert.Equal(new[] { 0, 63, 127, 191, 255, 255, 191, 127, 63, 0 }, reds);
        Assert.Equal(0, s.LiveParticles);
    });

    [Fact]
    public void T3_DisappearBelowPlaysFollowUpShakeAndRumbleOnce() => Gfx.Run(() =>
    {
        // Also for a particle relative to an effect 50 lower: its line is measured from where it starts.
        foreach (int y in new[] { 0, 50 })
        {
            var s = new Scene();
            s.P.ParticlesSystem.CreateParticle(100, 10, 0, 5, 1, y == 0 ? null : s.P.EmitterSystem.CreateEffect(0, y, 1, "burst.xml"), "drop.xml");
            s.Update(3);
            Assert.Empty(s.Log);
            // The bottom edge crosses the line: the follow-up effect adds sparks to the drop's own layer.
            s.Update();
            Assert.Equal(new[] { "shake 3 5", "rumble 0.2 0.4 6" }, s.Log);
            Assert.Equal(4, s.LiveParticles);
            // Only the part above the line is drawn (2 rows), beside the sparks 20 above.
            Assert.Equal((98, 8 + y, 101, 29 + y, 24), Scene.Lit(s.Frame()));
            s.Update();
            Assert.Equal(3, s.LiveParticles);
            Assert.Equal(2, s.Log.Count);
        }
        // A pool slot used again plays its new particle's effects.
        var one = new Scene(maxParticles: 1);
        for (int i = 0; i < 2; i++)
        {
            one.P.ParticlesSystem.CreateParticle(100, 10, 0, 5, 1, null, "drop.xml");
            one.Update(5);
        }
        Assert.Equal(4, one.Log.Count);
    });

    [Fact]
    public void T3_MovementStylesAndDrawing() => Gfx.Run(() =>
    {
        var s = new Scene();
        var ps = s.P.ParticlesSystem;
        ps.LoadDispersionEffects();
        // straight
        ps.CreateParticle(20, 20, 3, 1, 1, null, "rain.xml");
        s.Update(4);
        Assert.Equal((30, 22, 33, 25), Box(Scene.Lit(s.Frame())));
        ps.ClearParticles();
        // slowDown: full speed for slowDownDist, then at slowDownFactor
        s.P.EmitterSystem.SpawnDispersion(60, 20, 4, 0, TileDispersion.Hollow);
        s.Update(4);
        Assert.Equal((71, 19, 72, 20), Box(Scene.Lit(s.Frame())));
        ps.ClearParticles();
        // sinFloat stays within its band and moves
        s.P.EmitterSystem.SpawnDispersion(100, 100, 0, 0, TileDispersion.Grass);
        var lefts = new HashSet<int>();
        for (int i = 0; i < 8; i++)
        {
            s.Update();
            var lit = Scene.Lit(s.Frame(), 0);
            Assert.InRange(lit.left, 98, 120);
            Assert.InRange(lit.top, 88, 100);
            lefts.Add(lit.left);
        }
        Assert.True(lefts.Count > 1);
        ps.ClearParticles();
        // grow, and forced brightness over both brightness values
        s.P.EmitterSystem.SpawnDispersion(100, 100, 0, 0, TileDispersion.BonesOnly);
        s.Update();
        Assert.Equal((98, 98, 101, 101, 16), Scene.Lit(s.Frame(blood: 0, brightness: 0), 100));
        Assert.Equal(127, s.Frame()[100 * Scene.Width + 100].R);
        ps.ClearParticles();
        // blood brightness, camera offset and culling, one layer at a time
        s.P.EmitterSystem.SpawnDispersion(100, 100, 0, 0, TileDispersion.Guts);
        Assert.Equal(127, s.Frame(blood: 0.5f)[99 * Scene.Width + 99].R);
        Assert.Equal(255, s.Frame(brightness: 0.5f)[99 * Scene.Width + 99].R);
        Assert.Equal((49, 79, 50, 80), Box(Scene.Lit(s.Frame(camX: 50, camY: 20))));
        Assert.Equal(0, Scene.Lit(s.Frame(camX: -1300)).count);
        Assert.Equal(0, Scene.Lit(Gfx.Render(Scene.Width, Scene.Height, () => ps.Draw(DrawingOrder.Foreground, 0, 0, 1, 1))).count);
        ps.ClearParticles();
        // Nothing is drawn during the show delay, and the time to live only counts after it.
        s.P.EmitterSystem.SpawnDispersion(100, 100, 0, 0, TileDispersion.Crops);
        Assert.Equal(0, Scene.Lit(s.Frame()).count);
        s.Update(2);
        Assert.True(Scene.Lit(s.Frame(), 0).count > 0);
        s.Update(18);
        Assert.Equal(1, s.LiveParticles);
        s.Update();
        Assert.Equal(0, s.LiveParticles);
    });

    [Fact]
    public void T4_PhysicsObjectsFallOntoLevelCollisionAndAreDrawn() => Gfx.Run(() =>
    {
        var s = new Scene();
        var physics = s.P.PhysicsSystem;
        physics.CreateLevelCollision(new List<PhysicsCollisionRect> { new PhysicsCollisionRect(0, 200, 320, 40) });
        var crate = s.Create("crate.xml", 100, 100);
        s.Update(40);
        Assert.Equal(192, crate.CenterY, 0.01f);
        s.Update(5);
        Assert.Equal(192, crate.CenterY, 0.01f);
        var drawn = Scene.Lit(s.Frame());
        Assert.Equal((92, 107, 256), (drawn.left, drawn.right, drawn.count));
        physics.ClearLevelCollision();
        s.Update(2);
        Assert.True(crate.CenterY > 192.5f);
    });

    [Fact]
    public void T4_BulletsDamageForcesAndDestruction() => Gfx.Run(() =>
    {
        var s = new Scene { BulletVelX = 10, BulletDamage = 20 };
        var crate = s.Create("crate.xml", 100, 100);
        // For two time units bullets push but do not hurt.
        s.Update(2);
        Assert.False(crate.Dispose);
        Assert.True(crate.CenterX > 110);
        s.Update();
        Assert.True(crate.Dispose);
        Assert.Equal(5, s.LiveParticles);
        s.Update();
        Assert.Equal(0, s.P.PhysicsSystem.PhysicsObjects);

        s.BulletDamage = 0;
        var other = s.Create("crate.xml", 200, 100);
        other.ApplyTorque(0.0001f);
        other.ApplyForce(0.01f, 0);
        s.Update();
        Assert.True(other.Rotation > 0);
        Assert.True(other.CenterX > 201);
        other.ApplyDamage(5);
        s.Update();
        Assert.True(other.Dispose);
        // Enemies hurt only after the first two time units.
        var kicked = s.Create("crate.xml", 200, 100);
        kicked.HurtByEnemy();
        s.Update(2);
        Assert.False(kicked.Dispose);
        kicked.HurtByEnemy();
        s.Update();
        Assert.True(kicked.Dispose);
        var torch = s.Create("props/torch.xml", 100, 100);
        torch.FadeOut();
        Assert.Equal(10, torch.TimeToLive);
        torch.Disappear();
        s.Update();
        Assert.True(torch.Dispose);
    });

    [Fact]
    public void T4_WaterFloatsOrDestroys() => Gfx.Run(() =>
    {
        var s = new Scene { Water = new Scene.Pond { Rect = new RectangleF(0, 150, 320, 100) } };
        var crate = s.Create("crate.xml", 100, 100);
        var torch = s.Create("props/torch.xml", 200, 100);
        s.Update(40);
        Assert.Equal(new[] { 5, 10 }, s.Water.Splashes);
        Assert.False(crate.Dispose);
        Assert.True(torch.Dispose);
    });

    [Fact]
    public void T4_ModifiersChooseParticleEffects() => Gfx.Run(() =>
    {
        var s = new Scene();
        s.Create("props/torch.xml", 100, 100);
        Assert.Equal(1, s.P.EmitterSystem.EffectCount);
        s.Create("props/torch.xml", 200, 100, PhysicsParticleEffectType.fire | PhysicsParticleEffectType.electro);
        Assert.Equal(3, s.P.EmitterSystem.EffectCount);
        Assert.Equal(2 + 5, s.LiveParticles);
        // A light modifier fades the object's brightness.
        var lamp = s.Create("props/torch.xml", 150, 50, PhysicsParticleEffectType.lantern_light);
        s.Update(2);
        Assert.InRange(s.Frame()[(int)lamp.CenterY * Scene.Width + (int)lamp.CenterX].R, 101, 102);
        // An object's own effects are updated once a frame: each puff (rate 0.5) has made one particle so far.
        Assert.Equal(3 + 5, s.LiveParticles);
    });

    [Fact]
    public void T4_ObjectLimitFadesThenRemoves() => Gfx.Run(() =>
    {
        var s = new Scene(maxObjects: 3);
        for (int i = 0; i < 10; i++)
            s.Create("props/torch.xml", 20 * i, 50);
        s.Update(2);
        Assert.Equal(8, s.P.PhysicsSystem.PhysicsObjects);
        s.Update(9);
        Assert.Equal(3, s.P.PhysicsSystem.PhysicsObjects);
        // Objects without a time to live are culled after those with one, and then fade too.
        for (int i = 0; i < 4; i++)
            s.Create("crate.xml", 20 * i, 50);
        s.Update(2);
        Assert.Equal(7, s.P.PhysicsSystem.PhysicsObjects);
        s.Update(9);
        Assert.Equal(3, s.P.PhysicsSystem.PhysicsObjects);
    });

    [Fact]
    public void T4_CompositesTemplatesAndJoints() => Gfx.Run(() =>
    {
        var s = new Scene();
        var physics = s.P.PhysicsSystem;
        var body = s.Create("ragdoll.xml", 100, 100);
        var head = physics.getObjectsInArea(97, 85, 6, 4).Single();
        // "super" templates are merged under the part's own values.
        Assert.Equal((16f, 8f, 1f), (body.Width, head.Width, head.Weight));
        var joints = physics.World.JointList;
        var angle = joints.OfType<RevoluteJoint>().Single();
        Assert.Equal((100, 92), Point(angle.WorldAnchorA));
        Assert.Equal((-0.785f, 0.785f), ((float)Math.Round(angle.LowerLimit, 3), (float)Math.Round(angle.UpperLimit, 3)));
        var distance = joints.OfType<DistanceJoint>().Single();
        Assert.Equal((100, 60), Point(distance.WorldAnchorA));
        Assert.Equal(0.3f, distance.Length, 0.0001f);
        // CreateJoint joins two objects at a point from the parent's centre.
        var crate = s.Create("crate.xml", 200, 100);
        physics.CreateJoint(crate, head, 5, -3, 60, 0.5f);
        var added = (RevoluteJoint)joints.Last();
        Assert.Equal((205, 97, true), (Point(added.WorldAnchorA).Item1, Point(added.WorldAnchorA).Item2, added.LimitEnabled));
        Assert.Equal(0.524f, added.UpperLimit, 0.001f);
        var tex = Gfx.Texture(2, 2, Microsoft.Xna.Framework.Color.White);
        var marks = Scene.Lit(Gfx.Render(Scene.Width, Scene.Height, () => physics.DrawJoints(0, 0, tex)));
        Assert.Equal(3 * 4, marks.count);
        // The marks move with the camera.
        Assert.Equal((marks.left - 50, marks.top - 20, marks.right - 50, marks.bottom - 20),
            Box(Scene.Lit(Gfx.Render(Scene.Width, Scene.Height, () => physics.DrawJoints(50, 20, tex)))));
        physics.ClearPhysics();
        Assert.Empty(joints);
    });

    [Fact]
    public void T4_LoadStateAndObjectsInArea() => Gfx.Run(() =>
    {
        var s = new Scene();
        var physics = s.P.PhysicsSystem;
        physics.CreatePhysicsEntity(40, 40, "crate.xml");
        s.Create("crate.xml", 200, 100);
        s.Update(10);
        Assert.Single(physics.getObjectsInArea(190, 100, 20, 40));
        physics.LoadState();
        Assert.Equal(1, physics.PhysicsObjects);
        Assert.Single(physics.getObjectsInArea(47, 47, 2, 2));
        Assert.Empty(physics.getObjectsInArea(190, 100, 20, 40));
    });

    [Fact]
    public void T5_UpdateAndDrawDriveEverything() => Gfx.Run(() =>
    {
        var s = new Scene();
        s.P.PhysicsSystem.CreateLevelCollision(new List<PhysicsCollisionRect> { new PhysicsCollisionRect(0, 200, 320, 40) });
        s.P.EmitterSystem.CreateEffectAndFire(160, 100, 1, "crates.xml");
        // The stream's new objects add their own effects while the effects update.
        s.Update(3);
        Assert.Equal(3, s.P.PhysicsSystem.PhysicsObjects);
        s.Update(30);
        var frame = s.Frame();
        var landed = s.P.PhysicsSystem.getObjectsInArea(0, 0, Scene.Width, Scene.Height);
        Assert.Equal(3, landed.Count);
        Assert.All(landed, o =>
        {
            Assert.Equal(196, o.CenterY, 0.01f);
            Assert.Equal(255, frame[(int)o.CenterY * Scene.Width + (int)o.CenterX].R);
        });
    });

    [Fact]
    public void T_ReloadsReadChangedContent() => Gfx.Run(() =>
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        foreach (string file in Directory.GetFiles(Gfx.Content, "*.*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(dir, Path.GetRelativePath(Gfx.Content, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var s = new Scene(content: dir);
        File.WriteAllText(Path.Combine(dir, "effects", "extra.xml"),
            "<effect><emitter type='particles'><particleRate>2</particleRate><particleFile>spark.xml</particleFile></emitter></effect>");
        s.P.EmitterSystem.ReloadDescriptors();
        s.P.EmitterSystem.CreateEffectAndFire(100, 100, 1, "extra.xml");
        Assert.Equal(2, s.LiveParticles);
        string spark = Path.Combine(dir, "particles", "spark.xml");
        File.WriteAllText(spark, File.ReadAllText(spark).Replace("<min>40</min>", "<min>1</min>"));
        Resource.ReloadStream(spark);
        s.P.ParticlesSystem.ReloadDescriptors();
        s.P.ParticlesSystem.CreateParticle(100, 100, 0, 0, 1, null, "spark.xml");
        s.Update();
        Assert.Equal(2, s.LiveParticles);

        s.Create("crate.xml", 100, 100);
        File.Copy(Path.Combine(dir, "physics", "crate.xml"), Path.Combine(dir, "physics", "extra.xml"));
        s.P.PhysicsSystem.ReloadObjects();
        Assert.Equal(0, s.P.PhysicsSystem.PhysicsObjects);
        s.Create("extra.xml", 100, 100);
        Directory.Delete(dir, true);
    });

    static (int, int) Point(Microsoft.Xna.Framework.Vector2 farseer) => ((int)Math.Round(farseer.X * 100), (int)Math.Round(farseer.Y * 100));

    static (int, int, int, int) Box((int left, int top, int right, int bottom, int count) lit) => (lit.left, lit.top, lit.right, lit.bottom);
}
