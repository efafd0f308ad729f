// The host's part: registers the scenes in build order (Menu 0, Game 1), loads the one named and runs the player loop
// on commands read from a file or stdin, one a line (see README.md).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.Register();
        Host.LoadScene(args.Length > 0 ? args[0] : "Menu");
        using (TextReader commands = args.Length > 1 ? File.OpenText(args[1]) : Console.In)
        {
            Host.Run(commands);
        }
        return 0;
    }
}

public static class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("Menu", MenuScene.Build);
        Host.RegisterScene("Game", GameScene.Build);
    }
}
