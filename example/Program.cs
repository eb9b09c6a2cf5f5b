/*
 * Opens a 640 x 480 MonoGame window and, in LoadContent, points DorneMex's video, audio and
 * resource singletons at the new device before it builds the Telrato Particles object. That object
 * reads from folders under Content/ and does all of its own loading through DorneMex, using the
 * callbacks set up there. Update polls the controls before anything reads them, so the key checks
 * see this frame's state, and then steps the particles and the audio. Draw puts the floor, every
 * DrawingOrder layer and the prompt between BeginFrame and EndFrame. The game object itself is the
 * context handed to Telrato and answers all of its world queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorneMex;
using DorneMex.FAudio;
using DorneMex.FControls;
using DorneMex.Fonts;
using DorneMex.FVideo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telrato;
using Telrato.FParticles;
using Telrato.FPhysics;

/// <summary>
/// The game's part and no more: a window, DorneMex's video, audio and controls, and a Telrato effects
/// system loaded from Content/. Enter or Space fires an effect in the middle of the screen; Escape quits.
/// </summary>
class ExampleGame : Game, ICamShake, ICollidesWithLevel, ICollidesWithWater, ICollidesWithShelter, ICollidesWithBullet, IControllerRumble
{
    /// <summary>
    /// FloorY is shared by the collision rectangle, the CollidesWithLevel hook and the drawn floor,
    /// so all three move together when it changes.
    /// </summary>
    const int Width = 640, Height = 480, FloorY = 400;
    Particles particles;
    Font font;
    Texture2D floor;

    ExampleGame()
    {
        // The manager is not kept in a field: MonoGame's GraphicsDeviceManager registers itself
        // with the game it is given.
        new GraphicsDeviceManager(this) { PreferredBackBufferWidth = Width, PreferredBackBufferHeight = Height };
        Window.Title = "Telrato example";
    }

    protected override void LoadContent()
    {
        // GraphicsDevice exists only from LoadContent on, so these calls cannot move into the
        // constructor. They must also come before new Particles, whose loads go through Resource.
        XNAVideo.Instance.Init(GraphicsDevice);
        Resource.GraphicsDevice = GraphicsDevice;
        XNAAudio.Instance.Init();

        // Telrato builds some paths with '\', which is no separator here.
        string content = Path.Combine(AppContext.BaseDirectory, "Content");
        // Every callback that takes a path sends it through fix first. LoadSound gets a cue name,
        // not a path, so it does not.
        Func<string, string> fix = path => path.Replace('\\', '/');
        var resources = new ResourceLoadFuncs
        {
            LoadTexture = path => Resource.LoadTex(fix(path)),
            LoadStream = path => Resource.LoadStream(fix(path)),
            LoadSound = name => XNAAudio.Instance.GetCue(name),
            EnumerateFiles = path => StringHelp.EnumerateFiles(fix(path)),
            EnumerateDirectories = path => StringHelp.EnumerateDirectories(fix(path)),
        };
        particles = new Particles(Path.Combine(content, "particles"), 500, Path.Combine(content, "physics"), 30,
            Path.Combine(content, "effects"), Width, Height, this, Environment.ProcessorCount, resources);
        particles.ParticlesSystem.LoadDispersionEffects();
        // The level's one solid rectangle spans the strip from y 400 down to the bottom edge: (0,
        // 400, 640, 80).
        particles.PhysicsSystem.CreateLevelCollision(new List<PhysicsCollisionRect> { new PhysicsCollisionRect(0, FloorY, Width, Height - FloorY) });
        // The same object is passed for each of the five context roles, since ExampleGame
        // implements every one of those interfaces.
        particles.SetContext(this, this, this, this, this);
        font = Resource.LoadFont(Path.Combine(content, "fonts", "font.xml"));
        floor = Resource.LoadTex(Path.Combine(content, "physics", "box.png"));
    }

    protected override void Update(GameTime gameTime)
    {
        XNAControls controls = XNAControls.Instance;
        // Every step in this game is 1, one unit per Update call, and the particle Update below
        // uses the same value.
        controls.Update(1);
        if (controls.PauseKeyPressed())
            Exit();
        if (controls.ConfirmationKeyPressed())
            particles.EmitterSystem.CreateEffectAndFire(Width / 2, Height / 3, 1, "crates.xml");
        particles.Update(1, Width / 2, 0, 0);
        XNAAudio.Instance.Update();
    }

    protected override void Draw(GameTime gameTime)
    {
        XNAVideo video = XNAVideo.Instance;
        video.Clear(Color.Black);
        video.BeginFrame();
        // The floor: the 16-pixel box stretched across the screen about its centre.
        video.Draw(floor, (Width - floor.Width) / 2, FloorY, 0, 0, 1, 1, 0.3f, null, Width / floor.Width, 1);
        // The layers are drawn in the enum's declaration order, so later members appear on top.
        foreach (DrawingOrder order in Enum.GetValues(typeof(DrawingOrder)))
            particles.Draw(order, 0, 0, 1, 1);
        video.DrawText("press enter or space", 20, 20, Width - 40, 40, font);
        video.EndFrame();
    }

    // The game's hooks: a floor, no water, shelter or bullets; rumble goes to the pad.
    public void Shake(float intensity, float duration) { }
    /// <summary>
    /// This is true once the box's bottom edge passes y 400. It matches the collision rectangle
    /// given to the physics system.
    /// </summary>
    public bool CollidesWithLevel(float x, float y, float width, float height) => y + height > FloorY;
    public IPhysicsWater CheckPhysicsWaterCollision(float left, float top, float width, float height) => null;
    public bool CollidesWithShelter(float x, float y, float width, float height) => false;
    public bool CollidesWithBullet(RectangleF rect, out IPhysicsBullet bullet)
    {
        bullet = null;
        return false;
    }
    public void Rumble(float low, float high, float duration) =>
        XNAControls.Instance.PlayRumbleEffect(new RumbleEffectDescriptor(low, high, duration));

    static void Main()
    {
        // The using block disposes the game once Run returns after Exit.
        using (var game = new ExampleGame())
            game.Run();
    }
}
