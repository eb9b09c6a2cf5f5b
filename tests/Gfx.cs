/*
 * Runs all graphics tests through one hidden MonoGame Game, which a background thread builds on
 * first use. The thread creates the device by running one frame, sets up XNAVideo and Resource,
 * signals the caller, and then runs queued actions forever. Run queues one action and blocks until
 * it finishes, so tests stay sequential, which the assembly attribute also enforces. Render and
 * Texture touch the device, so tests call them from inside Run.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using DorneMex;
using DorneMex.FAudio;
using DorneMex.FVideo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One MonoGame Game for all tests. GL calls must come from the thread that made the device, so
/// Run hands each piece of graphics work to that thread and waits for it.
/// </summary>
public static class Gfx
{
    public static readonly string Content = Path.Combine(AppContext.BaseDirectory, "Content");
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    /// <summary>
    /// Lazy makes Start run once, on the first Run call, however many tests use Gfx.
    /// </summary>
    static readonly Lazy<bool> started = new Lazy<bool>(Start);

    public static GraphicsDevice Device { get; private set; }
    public static GameServiceContainer Services { get; private set; }

    static bool Start()
    {
        var ready = new ManualResetEventSlim();
        new Thread(() =>
        {
            var game = new Game();
            new GraphicsDeviceManager(game);
            // The device exists only after a frame has run, so Device and Services are read after
            // this call.
            game.RunOneFrame();
            Device = game.GraphicsDevice;
            Services = game.Services;
            XNAVideo.Instance.Init(Device);
            Resource.GraphicsDevice = Device;
            ready.Set();
            // GetConsumingEnumerable blocks while the queue is empty and never ends because
            // nothing completes the queue. IsBackground lets the process exit anyway.
            foreach (Action action in work.GetConsumingEnumerable())
                action();
        }) { IsBackground = true }.Start();
        ready.Wait();
        // Audio is initialised on the calling thread, after the device is ready.
        XNAAudio.Instance.Init();
        return true;
    }

    public static void Run(Action action)
    {
        _ = started.Value;
        ExceptionDispatchInfo error = null;
        var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            done.Set();
        });
        done.Wait();
        error?.Throw();
    }

    /// <summary>Draws through XNAVideo into a new render target and reads it back.</summary>
    public static Color[] Render(int width, int height, Action draw)
    {
        var target = XNAVideo.Instance.CreateRenderTarget(width, height);
        XNAVideo.Instance.SetRenderTarget(target);
        XNAVideo.Instance.Clear(Color.Black);
        XNAVideo.Instance.BeginFrame();
        draw();
        XNAVideo.Instance.EndFrame();
        XNAVideo.Instance.SetRenderTargetBackBuffer();
        // GetData fills the array in row order, so the pixel at (x, y) is at index y * width + x.
        var pixels = new Color[width * height];
        target.GetData(pixels);
        return pixels;
    }

    public static Texture2D Texture(int width, int height, Color color)
    {
        var tex = new Texture2D(Device, width, height);
        var data = new Color[width * height];
        Array.Fill(data, color);
        tex.SetData(data);
        return tex;
    }
}
