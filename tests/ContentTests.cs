/*
 * Content tests check that ZipContentManager answers queries the way a folder-based ContentManager
 * does. The first test builds one folder tree and one zip archive holding the same .xnb files,
 * runs the same assertions against both managers, and then checks the XNAFiles helper against the
 * folder. The second test runs on the graphics thread and resizes the back buffer through
 * RestartRenderer, then puts it back. Xnb and TempDir are public so that other test classes can
 * reuse them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DorneMex;
using DorneMex.FContent;
using DorneMex.FVideo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

public class ContentTests
{
    /// <summary>An uncompressed .xnb whose object the StreamContentProcessor reader reads (shared/notes/monogame.md).</summary>
    public static byte[] Xnb(byte[] payload, string reader = "StreamContentProcessor.StreamReader, StreamContentProcessor")
    {
        var bytes = new MemoryStream();
        var w = new BinaryWriter(bytes);
        w.Write(Encoding.ASCII.GetBytes("XNBd"));
        w.Write((byte)5);
        w.Write((byte)0);
        w.Write(0);
        w.Write((byte)1);
        w.Write(reader);
        w.Write(0);
        w.Write((byte)0);
        w.Write((byte)1);
        w.Write(payload);
        return bytes.ToArray();
    }

    public static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void ZipContentManagerAnswersLikeAFolderContentManager()
    {
        // The content root and the zip go in separate temp folders, so the zip file never shows up
        // among the folder manager's files.
        string root = TempDir(), zipPath = Path.Combine(TempDir(), "content.zip");
        string[] assets = { "hello", "fonts/a", "fonts/deep/b" };
        using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            foreach (string asset in assets)
            {
                byte[] xnb = Xnb(Encoding.UTF8.GetBytes("payload " + asset));
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, asset)));
                File.WriteAllBytes(Path.Combine(root, asset + ".xnb"), xnb);
                using (Stream entry = zip.CreateEntry(asset + ".xnb").Open())
                    entry.Write(xnb, 0, xnb.Length);
            }

        var folder = new ContentManager(new GameServiceContainer(), root);
        var zipped = new ZipContentManager(new GameServiceContainer(), zipPath);
        // Every assertion in the loop runs against both managers, so any difference between them
        // fails the test.
        foreach (ContentManager content in new[] { folder, zipped })
        {
            Assert.Equal(new[] { "hello" }, content.EnumerateFiles(""));
            Assert.Equal(new[] { "fonts" }, content.EnumerateDirectories(""));
            Assert.Equal(new[] { "fonts/a" }, content.EnumerateFiles("fonts"));
            Assert.Equal(new[] { "fonts/deep" }, content.EnumerateDirectories("fonts"));
            Assert.True(content.Exists("fonts/deep/b"));
            // A folder counts as existing because of the files inside it. A name with neither a
            // file nor a folder does not.
            Assert.Equal((true, false), (content.Exists("fonts/deep"), content.Exists("fonts/none")));
            Assert.Equal("payload fonts/a", new StreamReader(content.LoadStream("fonts/a")).ReadToEnd());
            Assert.Throws<ContentLoadException>(() => content.LoadStream("missing"));
        }
        // Disposing the manager closes the archive handle that OpenRead holds.
        zipped.Dispose();
        DorneMex.Files.XNAFiles.RootDirectory = root;
        // Unlike ContentManager.EnumerateFiles, XNAFiles keeps the .xnb extension.
        Assert.Equal(new[] { "fonts/a.xnb" }, DorneMex.Files.XNAFiles.EnumerateFiles("fonts"));
        Assert.Equal(new[] { "fonts/deep" }, DorneMex.Files.XNAFiles.EnumerateDirectories("fonts"));
    }

    [Fact]
    public void RestartRendererResizesTheBackBuffer() => Gfx.Run(() =>
    {
        var video = XNAVideo.Instance;
        int width = video.ResX, height = video.ResY;
        // The back buffer and the viewport are set to different sizes, to show that they are set
        // independently.
        video.RestartRenderer(640, 360, 320, 180);
        Assert.Equal((640, 360), (video.ResX, video.ResY));
        Assert.Equal(320, video.GraphicsDevice.Viewport.Width);
        // This restores the starting size before the parameterless call. That call must then leave
        // ResX and ResY at this size.
        video.RestartRenderer(width, height, width, height);
        video.RestartRenderer();
        Assert.Equal((width, height), (video.ResX, video.ResY));
    });
}
