/*
 * Tests for DorneMex's and Telrato's helpers, which need no graphics except the resource test, the
 * only one run through Gfx.Run. The storage test drives the static Storage class through stub
 * devices that are folders on disk, covering saving, loading, hash checks, disconnection events
 * and reset. The controls test sets the previous and current keyboard states by reflection and
 * reads the private rumble slots. The remaining tests pin down, with worked values, math,
 * geometry, string, XML, collection, random and CRC helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using DorneMex;
using DorneMex.FControls;
using ionic.utils.zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Telrato;
using Xunit;

public class HelperTests
{
    /// <summary>
    /// Gives the CRC-32 of the UTF-8 text as a decimal string. That is the form of the first line
    /// of a saved file, as the earlier.txt case shows.
    /// </summary>
    static string Crc(string text) => new CRC32().GetCrc32(new MemoryStream(Encoding.UTF8.GetBytes(text))).ToString();

    [Fact]
    public void D6_StorageSavesLoadsAndFollowsTheDevice()
    {
        string folder = ContentTests.TempDir();
        var device = new StorageDevice(folder);
        bool done = false;
        // The stub device completes the open at once, so done is already true when SetActiveDevice
        // returns.
        Storage.SetActiveDevice(device, "save", () => done = true);
        Assert.True(done && Storage.StorageAvailable);
        Storage.Save("game.txt", "level 3\nscore 10");
        Storage.CreateDirectory("slots");
        Assert.Equal((true, true, false), (Storage.FileExists("game.txt"), Storage.DirectoryExists("slots"), Storage.FileExists("none")));
        // A later run: another device over the same folder; its files carry a hash line that every run computes alike.
        string earlier = Path.Combine(folder, "save", "earlier.txt");
        // This file is written by hand in the saved format, a hash line followed by the text, and
        // goes into the container folder "save" under the device folder.
        File.WriteAllText(earlier, Crc("from an earlier run") + "\nfrom an earlier run");
        Storage.SetActiveDevice(new StorageDevice(folder), "save", () => { });
        Assert.Equal("level 3\nscore 10", Storage.Load("game.txt"));
        Assert.Equal("from an earlier run", Storage.Load("earlier.txt"));
        // Appending a character makes the text disagree with its stored hash, so Load throws
        // IOException.
        File.AppendAllText(earlier, "!");
        Assert.Throws<IOException>(() => Storage.Load("earlier.txt"));

        var disconnected = new List<StorageDevice>();
        int errors = 0;
        Action<StorageDevice> onDisconnect = d => disconnected.Add(d);
        Action onError = () => errors++;
        Storage.ActiveStorageDeviceDisconnected += onDisconnect;
        Storage.StorageError += onError;
        Storage.SetActiveDevice(device, "save", () => { });
        device.IsConnected = false;
        // The event fires twice, but the disconnected list gets the device only once, so a
        // repeated notice about the same lost device is not raised again.
        Storage.OnStorageDeviceChanged(null, EventArgs.Empty);
        Storage.OnStorageDeviceChanged(null, EventArgs.Empty);
        Assert.Equal(new[] { device }, disconnected);
        Assert.False(Storage.StorageAvailable);
        device.IsConnected = true;
        // Reconnecting the same device and sending another change notice makes storage available
        // again without a new SetActiveDevice call.
        Storage.OnStorageDeviceChanged(null, EventArgs.Empty);
        Assert.True(Storage.StorageAvailable);
        // A device lost mid-use is dropped with StorageError; so is one that can't open its container.
        device.IsConnected = false;
        // This failed Save is the first StorageError. The device that cannot open its container,
        // on the next line, is the second, which brings errors to 2.
        Storage.Save("game.txt", "lost");
        Storage.SetActiveDevice(new StorageDevice(folder) { IsConnected = false }, "save", () => done = Storage.StorageAvailable);
        Assert.Equal(2, errors);
        Assert.False(done || Storage.StorageAvailable);
        Storage.ActiveStorageDeviceDisconnected -= onDisconnect;
        Storage.StorageError -= onError;

        Storage.SetActiveDevice(new StorageDevice(folder), "save", () => { });
        Storage.Reset();
        Assert.False(Storage.StorageAvailable);
        // With a null device, Save writes nothing and FileExists reports false, while Load throws
        // InvalidOperationException.
        Storage.SetActiveDevice(null, "save", () => { });
        Storage.Save("other.txt", "x");
        Assert.False(File.Exists(Path.Combine(folder, "save", "other.txt")) || Storage.FileExists("game.txt"));
        Assert.Throws<InvalidOperationException>(() => Storage.Load("game.txt"));
    }

    /// <summary>
    /// Sets properties through reflection, so it also reaches setters the test cannot call
    /// directly, as with the key states and the bound player below.
    /// </summary>
    static void Set(object o, string property, object value) => o.GetType().GetProperty(property).SetValue(o, value);

    [Fact]
    public void D5_ControlsQueriesAndRumbleSlots()
    {
        // A fresh instance rather than XNAControls.Instance, so this test's state does not leak
        // into the shared one.
        var controls = new XNAControls();
        int started = 0;
        controls.PlayerPressedStart += () => started++;
        // No pad holds Start here; without a bound pad the keyboard player counts as connected.
        controls.CheckWhichPlayerPressedStart();
        Assert.Equal((0, true), (started, controls.ActiveControllerConnected));
        // Escape is down in both frames, so PauseKeyPressed, which wants a new press, is false.
        // Left was down only before and Right is down only now, which gives the Run and Prev
        // results on the next assertion lines.
        Set(controls, "PrevKeyState", new KeyboardState(Keys.Escape, Keys.Left));
        Set(controls, "CurKeyState", new KeyboardState(Keys.Escape, Keys.Enter, Keys.Space, Keys.LeftShift, Keys.Right));
        Assert.Equal((true, true, true, false, false), (controls.ConfirmationKeyPressed(), controls.HasKickKeyBeenPressed(),
            controls.JumpDown(), controls.PauseKeyPressed(), controls.HasBackKeyBeenPressed()));
        Assert.Equal((false, true, true, false), (controls.RunLeftDown(), controls.RunRightDown(), controls.PrevLeftDown(), controls.PrevRightDown()));
        Assert.False(controls.HasButtonBeenPressed(Buttons.A));

        // Ten slots; a request with none idle is dropped.
        for (int i = 0; i < 11; i++)
            controls.PlayRumbleEffect(new RumbleEffectDescriptor(0.1f * i, 0.5f, i + 1));
        var slots = (List<RumbleEffect>)typeof(XNAControls).GetField("rumbleEffects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controls);
        Assert.Equal(Enumerable.Range(0, 10).Select(i => 0.1f * i), slots.Select(s => s.LowFreqIntensity));
        // Rumble only advances for a bound player.
        controls.Update(3.5f);
        Assert.All(slots, s => Assert.True(s.Active));
        Set(controls, "PlayerWhoPressedStart", (PlayerIndex?)PlayerIndex.One);
        Assert.False(controls.ActiveControllerConnected);
        // Durations 1 to 10 are in the slots, and 3.5 units end those of 1, 2 and 3, leaving 7
        // active.
        controls.Update(3.5f);
        Assert.Equal(7, slots.Count(s => s.Active));
        controls.PlayRumbleEffect(new RumbleEffectDescriptor(0.9f, 0.9f, 1));
        // The new request took slot 0, the first slot that had gone idle.
        Assert.Equal(0.9f, slots[0].LowFreqIntensity);
        controls.ResetPlayerWhoPressedStart();
        Assert.True(controls.ActiveControllerConnected);
    }

    [Fact]
    public void D7_ResourcesAreCachedByCleanedPath() => Gfx.Run(() =>
    {
        string dir = Path.Combine(Gfx.Content, "particles");
        // "sub/../dot.png" cleans to the same path as "dot.png", so both calls return the same
        // cached texture.
        Assert.Same(Resource.LoadTex(Path.Combine(dir, "dot.png")), Resource.LoadTex(Path.Combine(dir, "sub", "..", "dot.png")));
        Stream stream = Resource.LoadStream(Path.Combine(dir, "rain.xml"));
        stream.ReadByte();
        // The cache returns the same stream object, rewound to position 0, even after a byte was
        // read.
        Assert.Same(stream, Resource.LoadStream(Path.Combine(dir, "rain.xml")));
        Assert.Equal(0, stream.Position);
        // A missing file throws at once.
        Assert.True(Task.Run(() => Assert.Throws<FileNotFoundException>(() => Resource.LoadStream(Path.Combine(dir, "none.xml")))).Wait(5000));
    });

    [Fact]
    public void D9_MathAndGeometry()
    {
        // AdjustSpeed: one step toward the target, deceleration toward zero, acceleration away from it.
        Assert.Equal(new[] { 4f, 2f, 2f, -2f, 3f, -4f },
            new[] { GameMath.AdjustSpeed(5, 2, 2, 1), GameMath.AdjustSpeed(2.5f, 2, 2, 1), GameMath.AdjustSpeed(0, 5, 2, 1),
                    GameMath.AdjustSpeed(0, -5, 2, 1), GameMath.AdjustSpeed(1, 5, 2, 1), GameMath.AdjustSpeed(-5, -2, 2, 1) });
        // The vector (1, 0) gives HalfPI, so angle 0 does not lie along +x.
        Assert.Equal(GameMath.HalfPI, GameMath.GetAngleFromVector(1, 0), 3);
        GameMath.RotateVector(1, 2, GameMath.PI, out float x, out float y);
        Assert.Equal((-1f, -2f), (x, y));
        // Rotating (0, -1) by a quarter turn gives (1, 0). The Tolerance comparer absorbs float
        // error in the sine and cosine.
        Assert.Equal(new Vector2(1, 0), GameMath.RotateVector(new Vector2(0, -1), GameMath.HalfPI), new Tolerance());
        Assert.Equal(new Vector2(50, -10), GameMath.GetBallisticVector(Vector2.Zero, new Vector2(100, 0), 50, 10));
        // Projecting (3, 4) onto the direction (2, 0) keeps only the x part, giving (3, 0).
        GameMath.ProjectVector(3, 4, 2, 0, out x, out y);
        Assert.Equal((3f, 0f), (x, y));
        // GetValueAbove(8, 1, 3) is 10, the first of 1, 4, 7, 10 above 8. DivRem(-7, 2) truncates
        // to -3 with remainder -1, while ProperModulo(-1, 3) is 2, never negative.
        Assert.Equal((10f, 10, -3, -1, 2, 2f), (GameMath.GetValueAbove(8, 1, 3), GameMath.Clamp(5, 10, 0),
            GameMath.DivRem(-7, 2, out int rem), rem, GameMath.ProperModulo(-1, 3), GameMath.ProperModulo(-1f, 3)));
        // These boxes only share an edge at x 2, yet BoxCollision reports a hit, unlike the
        // oriented boxes below.
        Assert.True(GameMath.BoxCollision(0, 0, 2, 2, 2, 0, 2, 2));

        // Boxes that only touch do not intersect.
        var a = new OrientedBoundingBox { Width = 2, Height = 2 };
        Func<float, float, bool> meets = (centerX, rotation) => a.Intersects(new OrientedBoundingBox { CenterX = centerX, Width = 2, Height = 2, Rotation = rotation });
        // A square turned by π/4 reaches √2 ≈ 1.414 from its centre along x. At 2.2 its near
        // corner is at 0.786, inside a's edge at 1, so they meet. At 3 the corner is at 1.586, so
        // they don't.
        Assert.Equal((false, true, true, true, false), (meets(2, 0), meets(1.5f, 0), meets(1.6f, GameMath.PI / 4), meets(2.2f, GameMath.PI / 4),
            meets(3, GameMath.PI / 4)));

        var r = new RectangleF(10, 10, -4, 6);
        // A negative width is normalised: x 10 with width -4 becomes left 6 and width 4.
        Assert.Equal((6f, 10f, 4f, 6f), (r.Left, r.Top, r.Width, r.Height));
        Assert.True(r.DoesIntersect(RectangleF.CreateWithAbsolutes(12, 20, 10, 16)));
        // Iterate goes column by column, with x in the outer loop and y in the inner one.
        Assert.Equal(new[] { new Point(1, 2), new Point(1, 3), new Point(2, 2), new Point(2, 3) }, new Rectangle(1, 2, 2, 2).Iterate());
    }

    class Tolerance : IEqualityComparer<Vector2>
    {
        public bool Equals(Vector2 a, Vector2 b) => Vector2.Distance(a, b) < 0.01f;
        /// <summary>
        /// Every vector gets the same hash, so Equals alone decides whether two vectors match
        /// within 0.01.
        /// </summary>
        public int GetHashCode(Vector2 v) => 0;
    }

    [Fact]
    public void D10_TextXmlCollectionsRandomAndCrc()
    {
        // ToBool ignores case and trailing space and takes "1" as true, but "yes" is false.
        Assert.Equal((true, true, false, 1.5f, 42), ("TRUE ".ToBool(), "1".ToBool(), "yes".ToBool(), "1.5".ToFloat(), "42".ToInt()));
        // SplitRight splits from the right into at most the given count of parts, so the leftover
        // separators stay in the first part.
        Assert.Equal(new[] { "a\\b", "c" }, "a\\b\\c".SplitRight('\\', 2));
        Assert.Equal(new[] { "a", "b", "c" }, "a\\b\\c".SplitRight('\\', 4));
        Assert.Equal(new[] { "abc" }, "abc".SplitRight('\\', 3));
        // GetDirectory returns backslash separators even for input written with '/', and gives ""
        // for a bare file name.
        Assert.Equal(("a\\b", "", "c.xml", "c", "xml"), ("a/b/c.xml".GetDirectory(), "c.xml".GetDirectory(), "a/b/c.xml".GetName(),
            "a/b/c.xml".GetNameWithoutExtension(), "a/b/c.xml".GetExtension()));
        Assert.Equal(("c", "a\\b"), ("a/b/../../c/".CleanUpRelativeDirs(), "a/b/".ToWindowsPath()));
        // A folder name with dots collapses whole; ".." never collapses with another "..".
        Assert.Equal(("gfx\\z.png", "font.xml", "..\\..\\a"),
            ("gfx/v1.2/../z.png".CleanUpRelativeDirs(), "gfx/fonts.hd/../font.xml".GetName(), "../../a".CleanUpRelativeDirs()));
        string dir = ContentTests.TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "f.txt"), "");
        Assert.Equal((Path.Combine(dir, "f.txt"), Path.Combine(dir, "sub"), true, false),
            (dir.EnumerateFiles().Single(), dir.EnumerateDirectories().Single(), dir.AppendPath("sub").Exists(), dir.AppendPath("none").Exists()));

        // MergeElements drops "super", keeps every child in order and refuses mixed names.
        var merged = XHelp.MergeElements(XElement.Parse("<o super='t.xml' a='1'><p>1</p></o>"), XElement.Parse("<o b='2'><p>2</p><q /></o>"));
        // Attributes from both elements are kept, except super, and the children are the first
        // element's followed by the second's.
        Assert.Equal("<o a=\"1\" b=\"2\"><p>1</p><p>2</p><q /></o>", merged.ToString(SaveOptions.DisableFormatting));
        Assert.Throws<InvalidOperationException>(() => XHelp.MergeElements(new XElement("o"), new XElement("p")));
        XElement vec = new XmlSerializer(typeof(Vec2)).SerializeAsXElement(new Vec2 { x = 1.5f, y = 2 });
        Assert.Equal(("<vec2><x>1.5</x><y>2</y></vec2>", 1.5f), (vec.ToString(SaveOptions.DisableFormatting), Vec2.FromElement(vec).x));
        Assert.Equal((1.5f, true, 2), (vec.Element("x").ValueAsFloat(), new XAttribute("b", "true").ValueAsBool(), vec.Element("y").ValueAsInt()));
        var dict = new Dictionary<string, int> { ["a"] = 1 };
        Assert.Equal(dict, dict.ToArr().ToDict<string, int>());

        // RandomValue from XML: any of min, random or posNeg makes it active.
        RandomValue value = RandomValue.FromNode(XElement.Parse("<randomValue posNeg='true'><min>2</min><random>3</random></randomValue>"));
        Assert.True(value.active && !new RandomValue().active && RandomValue.FromNode(XElement.Parse("<randomValue posNeg='false' />")).active);
        var draws = Enumerable.Range(0, 200).Select(_ => value.GetValue()).ToList();
        Assert.All(draws, d => Assert.InRange(Math.Abs(d), 2, 5));
        Assert.Contains(draws, d => d < 0);
        // The assertion allows every value from 0 through 3, inclusive of 3.
        Assert.All(Enumerable.Range(0, 50).Select(_ => FRandom.RndInt(3)), i => Assert.InRange(i, 0, 3));
        var list = new List<int> { 1, 2, 2, 3 };
        var shuffled = list.DestructiveShuffle();
        // DestructiveShuffle moves the items into the returned list and leaves the source empty.
        Assert.Empty(list);
        Assert.Equal(new[] { 1, 2, 2, 3 }, shuffled.OrderBy(i => i));
        Assert.Contains(shuffled.RandomChoice(), shuffled);
        // RandomChoice on an empty list throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new List<int>().RandomChoice());

        shuffled.RemoveAll(i => i == 2);
        Assert.Equal(new[] { 1, 3 }, shuffled.OrderBy(i => i));
        var words = new List<string> { "a", "c" };
        words.InsertBefore("c", "b");
        Assert.Equal(new[] { "a", "b", "c" }, words);
        // The array FindIndex extension returns -1 when nothing matches.
        Assert.Equal((2, -1), (words.FindIndex(w => w == "c"), new[] { 1 }.FindIndex(i => i == 2)));

        // 0xCBF43926 is the standard CRC-32 check value for the ASCII string "123456789".
        Assert.Equal(((uint)0xCBF43926).ToString(), Crc("123456789"));
    }
}
