/*
 * Audio tests run their bodies on the graphics thread through Gfx.Run, using the one XNAAudio that
 * Gfx initialises. The first test drives an XNASoundSource by hand and checks the cue's playing
 * state and its Distance variable through play, pause, resume and stop. The second sets up a scene
 * with a ledge and a pond, steps it, and inspects by reflection which cue each physics object's
 * private sound source holds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DorneMex;
using DorneMex.FAudio;
using Microsoft.Xna.Framework.Audio;
using Telrato.FPhysics;
using Xunit;

public class AudioTests
{
    [Fact]
    public void D4_SoundSourcePlaysPausesResumesAndStops() => Gfx.Run(() =>
    {
        XNAAudio audio = XNAAudio.Instance;
        audio.SetListenerPosition(0, 0, 0);
        audio.SetListenerVelocity(0, 0, 0);
        var source = new XNASoundSource();
        source.Update(300, 400, 0);
        source.SetVelocity(10, 0, 0);
        Cue cue = audio.GetCue("water");
        source.PlaySound(cue);
        audio.Update();
        Assert.True(cue.IsPlaying);
        // The source's position reaches the cue, in XACT's units.
        Assert.Equal(5, cue.GetVariable("Distance"), 3);
        source.Update(600, 800, 0);
        Assert.Equal(10, cue.GetVariable("Distance"), 3);
        source.Pause();
        Assert.True(cue.IsPaused);
        source.Resume();
        Assert.True(cue.IsPlaying);
        source.Stop();
        Assert.True(cue.IsStopped);
        source.PlaySound("thud");
        audio.PlaySound("water");
        // Unknown cue names throw ArgumentException both from the global player and from a source.
        Assert.Throws<ArgumentException>(() => audio.PlaySound("nope"));
        Assert.Throws<ArgumentException>(() => source.PlaySound("nope"));
    });

    static Cue Playing(PhysicsObject o)
    {
        // This reads private fields by reflection, so renaming soundSource or inst breaks this
        // helper. It gives null until the object has a source.
        object source = typeof(PhysicsObject).GetField("soundSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        return source == null ? null : (Cue)typeof(XNASoundSource).GetField("inst", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
    }

    [Fact]
    public void PhysicsObjectsPlayTheirHitSoundAndSplash() => Gfx.Run(() =>
    {
        var s = new Scene { Water = new Scene.Pond { Rect = new RectangleF(0, 150, 320, 100) } };
        s.P.PhysicsSystem.CreateLevelCollision(new List<PhysicsCollisionRect> { new PhysicsCollisionRect(0, 120, 150, 20) });
        var crate = s.Create("crate.xml", 100, 50);
        var torch = s.Create("props/torch.xml", 250, 50);
        Cue thud = null, splash = null;
        // The scene runs for at most 60 frames and stops early once both cues have been seen. A
        // cue that never starts leaves null, and the asserts below then fail with
        // NullReferenceException.
        for (int i = 0; i < 60 && (thud == null || splash == null); i++)
        {
            s.Update();
            thud = thud ?? Playing(crate);
            splash = splash ?? Playing(torch);
        }
        Assert.Equal(("thud", true), (thud.Name, thud.IsPlaying));
        Assert.Equal(("water", true), (splash.Name, splash.IsPlaying));
        // The crate, dropped at x 100, lands on the ledge from x 0 to 150, whose top is at 120.
        // The torch at x 250 misses the ledge and falls into the pond.
        Assert.Equal(112, crate.CenterY, 0.01f);
    });
}
