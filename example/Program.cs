// The host's part that Unity plays in the game: builds the scene, calls Awake and Start, sends
// the button its mouse events, then runs the loader's lookups that the game's other scripts make.
using System;
using System.IO;
using UnityEngine;

// With no game folder there is nothing to point the loader at, so the run prints its usage and
// ends.
if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- GAME_FOLDER [texture|audio|dialog FOLDER NAME]...");
    return;
}
// The loader resolves game files two levels above this path, so a game folder of games/demo gives
// <full path>/games/demo/Game.app/Contents.
Application.dataPath = Path.Combine(Path.GetFullPath(args[0]), "Game.app", "Contents");

GameObject controller = new GameObject("GameController");
GameControllerScript game = controller.AddComponent<GameControllerScript>();
controller.AddComponent<FileLoad>();
controller.AddComponent<CreateDialogScript>();
GameObject button = new GameObject("Button");
GUITexture guiTexture = button.AddComponent<GUITexture>();
CreateButtonScript buttonScript = button.AddComponent<CreateButtonScript>();
// Each texture gets a name, so the name printed after every mouse event shows which of the three
// the button chose.
buttonScript.textureNomal = new Texture2D(1, 1) { name = "normal" };
buttonScript.textureHover = new Texture2D(1, 1) { name = "hover" };
buttonScript.textureActive = new Texture2D(1, 1) { name = "active" };
// Both objects get Awake before either gets Start, so no Start runs until every Awake has.
foreach (string message in new[] { "Awake", "Start" })
{
    controller.SendMessage(message);
    button.SendMessage(message);
}
Console.WriteLine("gameStates=" + game.gameStates);

// A second press follows the release, so the exit arrives while the button is held down.
foreach (string mouseEvent in new[] { "OnMouseEnter", "OnMouseOver", "OnMouseDown", "OnMouseUp", "OnMouseDown", "OnMouseExit" })
{
    button.SendMessage(mouseEvent);
    Console.WriteLine("button texture=" + guiTexture.texture?.name);
}

// This reads the game's settings into the static names and paths printed next, so it must come
// first.
FileLoad.ResetFileLoad();
Console.WriteLine("CompanyName=" + FileLoad.CompanyName + " GameName=" + FileLoad.GameName + " MaterialName=" + FileLoad.MaterialName);
Console.WriteLine("GamePath=" + FileLoad.GamePath());
Console.WriteLine("SavePath=" + FileLoad.SavePath());

// Requests come in triples of kind, folder and name after the game folder; an incomplete tail is
// skipped, e.g. with six arguments only args[1..3] run, because i = 4 fails 4 + 2 < 6.
for (int i = 1; i + 2 < args.Length; i += 3)
{
    string folder = args[i + 1], name = args[i + 2];
    if (args[i] == "texture")
    {
        Console.WriteLine("SarchPic " + folder + "/" + name + "=" + FileLoad.SarchPic(folder, name));
        Texture2D texture = FileLoad.LoadTexture2D(folder, name);
        Console.WriteLine("texture " + texture.width + "x" + texture.height + " alpha(0,0)=" + texture.GetPixel(0, 0).a);
    }
    else if (args[i] == "audio")
    {
        AudioClip clip = FileLoad.LoadAudioFile(folder, name);
        // A sound file that is not found comes back as null, not as an empty clip.
        if (clip == null)
        {
            Console.WriteLine("audio " + folder + "/" + name + " is missing");
            continue;
        }
        Console.WriteLine("audio " + clip.name + " samples=" + clip.samples + " channels=" + clip.channels + " frequency=" + clip.frequency);
    }
    else if (args[i] == "dialog")
    {
        FileInfo info = FileLoad.Filepathinfo(folder, name);
        if (!info.Exists)
        {
            Console.WriteLine("dialog " + folder + "/" + name + " is missing");
            continue;
        }
        string[] lines = File.ReadAllLines(info.FullName);
        string[] dialogs = CreateDialogScript.instanse.CreateDialog(lines.Length, lines);
        Console.WriteLine("dialog slot 0=" + dialogs[0]);
        // Slot 0 holds, as text, the count of slots in use including itself, so a value of 4
        // prints slots 1 to 3.
        for (int slot = 1; slot < int.Parse(dialogs[0]); slot++)
        {
            Console.WriteLine("dialog slot " + slot + "=" + dialogs[slot]);
        }
    }
}
