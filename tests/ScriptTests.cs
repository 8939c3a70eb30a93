/*
 * Runs the game scripts against the stub host. Each test makes its own temporary game folder,
 * points dataPath into it, and adds the three controller components. It then sends Awake and Start
 * in the same order the example host uses. Tests write game files under that folder, and Reset
 * writes a settings file and calls ResetFileLoad, so the loader's static state is re-read before
 * each group of asserts. Dispose deletes the folder afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using NAudio.Wave;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

// FileLoad and Application.dataPath are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests : IDisposable
{
    /// <summary>
    /// A random name under the temp folder keeps each test's files apart; the folder itself only
    /// appears when the constructor creates dataPath below it.
    /// </summary>
    private readonly string game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly GameObject controller = new GameObject("GameController");

    public ScriptTests()
    {
        Application.dataPath = Path.Combine(game, "Game.app", "Contents");
        Directory.CreateDirectory(Application.dataPath);
        // ResetFileLoad keeps an earlier save path and patch number: start each test as a new game does.
        typeof(FileLoad).GetField("SavePathsw", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 999);
        typeof(FileLoad).GetField("LastNum", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        // Components are added before Awake and Start are sent, so each script is present when the
        // messages reach it.
        controller.AddComponent<GameControllerScript>();
        controller.AddComponent<FileLoad>();
        controller.AddComponent<CreateDialogScript>();
        controller.SendMessage("Awake");
        controller.SendMessage("Start");
    }

    public void Dispose() => Directory.Delete(game, true);

    private void Write(string path, byte[] data)
    {
        path = Path.Combine(game, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    private void Reset(string path, string env)
    {
        // The settings file is written before ResetFileLoad runs, so the reload sees it; one test
        // calls this three times to swap sp3 between asserts.
        Write(path, Encoding.UTF8.GetBytes(env));
        FileLoad.ResetFileLoad();
    }

    /// <summary>An opaque PNG, width x 1, so that the width tells which file was read.</summary>
    private static byte[] Png(int width)
    {
        // Every byte is 255, so each pixel is white with alpha 1, which the texture tests check as
        // GetPixel(...).a == 1f.
        byte[] pixels = new byte[width * 4];
        Array.Fill(pixels, (byte)255);
        MemoryStream stream = new MemoryStream();
        new ImageWriter().WritePng(pixels, width, 1, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        return stream.ToArray();
    }

    [Fact]
    public void ButtonShowsTheTextureOfEachMouseEvent()
    {
        GameObject button = new GameObject("Button");
        GUITexture gui = button.AddComponent<GUITexture>();
        CreateButtonScript script = button.AddComponent<CreateButtonScript>();
        script.textureNomal = new Texture2D(1, 1);
        script.textureHover = new Texture2D(1, 1);
        script.textureActive = new Texture2D(1, 1);
        button.SendMessage("Start");
        // The scripts print each mouse event to the console, so output is redirected here to
        // compare it at the end.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // Exit while the mouse is held down shows the normal texture too.
        foreach (var (mouseEvent, texture) in new[] { ("OnMouseEnter", script.textureHover), ("OnMouseOver", script.textureHover), ("OnMouseDown", script.textureActive), ("OnMouseUp", script.textureNomal), ("OnMouseDown", script.textureActive), ("OnMouseExit", script.textureNomal) })
        {
            button.SendMessage(mouseEvent);
            Assert.Same(texture, gui.texture);
        }
        Console.SetOut(console);
        // Six events log six lines; replacing the line endings with spaces and trimming turns them
        // into one line to compare.
        Assert.Equal("MouseEnter! MouseOver! MouseDown! MouseUp! MouseDown! MouseExit!", output.ToString().ReplaceLineEndings(" ").Trim());
    }

    [Fact]
    public void DialogKeepsTextLinesAndStopsAtSOrLognum()
    {
        // Only Hello, the t value of the lin tag, and Again survive; labels, [cm], [r], the blank
        // line, ;note and @jump are dropped, and [s] stops the scan before After.
        string[] lines = { "*label", "[cm]", "Hello", "", "[r]", "*", "[lin t=\"World\"]", ";note", "@jump", "Again", "[s]", "After" };
        // Slot 0 counts the slots in use including itself, so three texts give "4"; with lognum 2
        // only One and Two are taken and slot 0 is "3".
        Assert.Equal(new[] { "4", "Hello", "World", "Again" }, CreateDialogScript.instanse.CreateDialog(lines.Length, lines)[..4]);
        Assert.Equal(new[] { "3", "One", "Two" }, CreateDialogScript.instanse.CreateDialog(2, new[] { "One", "Two", "Three" })[..3]);
    }

    [Fact]
    public void ControllerStartsInWeakeUp()
    {
        Assert.Equal(GameControllerScript.GameStates.WeakeUp, controller.GetComponent<GameControllerScript>().gameStates);
    }

    [Fact]
    public void EnvTxtBesideTheGameFolderComesFirst()
    {
        // The GameMaterial copy holds different values, so matching B, T and Mat proves the
        // env.txt beside the game folder wins; its CRLF endings and a plain sp3 path are taken as
        // they stand.
        Write("GameMaterial/env.txt", Encoding.UTF8.GetBytes("brand=No\ntitle=No\nmaterial=No\n"));
        Reset("env.txt", "brand=B\r\ntitle=T\r\nmaterial=Mat\r\nsp3=/saves\r\n");
        Assert.Equal(("B", "T", "Mat", "/saves"), (FileLoad.CompanyName, FileLoad.GameName, FileLoad.MaterialName, FileLoad.SavePath()));
    }

    [Fact]
    public void GameMaterialEnvTxtIsReadWhenNoneIsBesideAndSp0EndsTheScan()
    {
        // The later brand=Late does not replace B, which shows the scan stops at the sp0 line.
        Reset("GameMaterial/env.txt", "brand=B\ntitle=T\nmaterial=Mat\nsp0=/zero\nbrand=Late\n");
        Assert.Equal(("B", "T", "Mat", "/zero"), (FileLoad.CompanyName, FileLoad.GameName, FileLoad.MaterialName, FileLoad.SavePath()));
    }

    [Fact]
    public void EnvCofIsReadWhenThereIsNoEnvTxt()
    {
        // Written the way the game reads it: AES with a key and IV drawn in turn from one PBKDF2 stream, in Base64.
        byte[] keyAndIv = Rfc2898DeriveBytes.Pbkdf2("pass", Encoding.UTF8.GetBytes("saltは必ず8バイト以上"), 1000, HashAlgorithmName.SHA1, 48);
        using Aes aes = Aes.Create();
        // The 48 derived bytes split into a 32-byte AES key and a 16-byte IV for CBC.
        aes.Key = keyAndIv[..32];
        // The first plaintext line, Cof, comes back as MaterialName, as the assert below expects.
        byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes("Cof\nbrand=B\ntitle=T\n"), keyAndIv[32..]);
        Reset("env.cof", Convert.ToBase64String(encrypted));
        Assert.Equal(("B", "T", "Cof"), (FileLoad.CompanyName, FileLoad.GameName, FileLoad.MaterialName));
    }

    [Fact]
    public void TextureIsLoadedFromTheMaterialFolder()
    {
        // A 2x1 image, so a width of 2 shows that this exact file under the material folder was
        // read.
        Write("Mat/BG/room.png", Png(2));
        Reset("env.txt", "brand=B\ntitle=T\nmaterial=Mat\n");
        Texture2D texture = FileLoad.LoadTexture2D("BG", "room");
        Assert.Equal((2, 1, 1f), (texture.width, texture.height, texture.GetPixel(1, 0).a));
    }

    [Fact]
    public void TextureSearchTakesTheHighestPatchThenPsmThenSaveData()
    {
        Write("GameMaterial/BG/room.png", Png(1));
        Write("p001/BG/room.png", Png(2));
        // The p002 copy is 3 wide, so a width of 3 shows that the highest patch beats p001 and the
        // material folder.
        Write("p002/BG/room.png", Png(3));
        byte[] psm = Png(4);
        // The sky file is a PNG with its first byte raised by 100, and the assert expecting width
        // 4 requires the loader to undo that before decoding.
        psm[0] += 100;
        Write("p001/BG/sky.psm", psm);
        Write("Save/slot.png", Png(5));
        // The %assets% prefix makes the save folder game/Save, which is where the SaveData lookup
        // for slot finds the 5-wide image.
        Reset("env.txt", "brand=B\ntitle=T\nmaterial=GameMaterial\nsp3=%assets%Save\n");
        Assert.Equal(3, FileLoad.LoadTexture2D("BG", "room").width);
        Assert.Equal(4, FileLoad.LoadTexture2D("BG", "sky").width);
        Assert.Equal(5, FileLoad.LoadTexture2D("SaveData", "slot").width);
        Assert.True(FileLoad.SarchPic("BG", "sky"));
        Assert.False(FileLoad.SarchPic("BG", "none"));
        // A missing picture still returns a texture: 1x1 and fully transparent.
        Texture2D clear = FileLoad.LoadTexture2D("BG", "none");
        Assert.Equal((1, 1, 0f), (clear.width, clear.height, clear.GetPixel(0, 0).a));
    }

    [Fact]
    public void AudioIsTheLeftChannelOfTheWav()
    {
        MemoryStream wav = new MemoryStream();
        // Stereo 16-bit frames of 16384 on the left and -16384 on the right; 16384 / 32768 = 0.5,
        // so reading 0.5 everywhere proves only the left channel is kept.
        using (WaveFileWriter writer = new WaveFileWriter(wav, new WaveFormat(22050, 16, 2)))
        {
            for (int i = 0; i < 100; i++)
            {
                writer.WriteSamples(new short[] { 16384, -16384 }, 0, 2);
            }
        }
        Write("GameMaterial/BGM/theme.wav", wav.ToArray());
        Reset("env.txt", "brand=B\ntitle=T\nmaterial=GameMaterial\n");
        AudioClip clip = FileLoad.LoadAudioFile("BGM", "theme");
        float[] data = new float[100];
        clip.GetData(data, 0);
        // The clip is named bg_com whatever the file is called, and it is mono with 100 samples at
        // the file's 22050 rate.
        Assert.Equal(("bg_com", 100, 1, 22050), (clip.name, clip.samples, clip.channels, clip.frequency));
        Assert.All(data, sample => Assert.Equal(0.5f, sample));
        // A missing sound gives null rather than an empty clip.
        Assert.Null(FileLoad.LoadAudioFile("BGM", "none"));
    }

    [Fact]
    public void PathsFollowThePatchesMaterialAndSaveSettings()
    {
        Write("Mat/Scenario/start.txt", new byte[1]);
        // Only p003 exists, yet it still beats the material folder, so patch numbers need not be
        // consecutive.
        Write("p003/Scenario/start.txt", new byte[1]);
        Reset("env.txt", "brand=B\ntitle=T\nmaterial=Mat\n");
        string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        Assert.Equal(Path.Combine(game, "p003/Scenario/start.txt"), FileLoad.Filepathinfo("Scenario", "start.txt").FullName);
        Assert.Equal(Application.dataPath + "/../../Mat", FileLoad.GamePath());
        // With no sp3, saves go under the home folder's Library/Application Support, then brand,
        // title, material and SaveData.
        Assert.Equal(home + "/Library/Application Support/B/T/Mat/SaveData", FileLoad.SavePath());
        Reset("env.txt", "brand=B\ntitle=T\nmaterial=Mat\nsp3=%home%Saves\n");
        // The %home% prefix stands for the home folder, so %home%Saves becomes home/Saves.
        Assert.Equal(home + "/Saves", FileLoad.SavePath());
        Reset("env.txt", "brand=B\ntitle=T\nmaterial=Mat\nsp3=%assets%Saves\n");
        Assert.Equal(Application.dataPath + "/../../Saves", FileLoad.SavePath());
    }
}
