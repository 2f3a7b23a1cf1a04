// The start: builds and loads the first scene, runs the engine loop and reads the player's input from standard input,
// one step a line (README, Input): key or button names pressed for one frame, `hold KEY N`, `wait N`, `show`, `quit`.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        FirstScene.Boot();
        string line;
        while (!Engine.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            switch (words[0])
            {
                case "quit":
                    return 0;
                case "wait":
                    Engine.Run(words.Length > 1 && int.TryParse(words[1], out int n) ? n : 1);
                    break;
                case "hold":
                    if (words.Length < 2) break;
                    StandInInput.Hold(words[1]);
                    Engine.Run(words.Length > 2 && int.TryParse(words[2], out int held) ? held : 1);
                    StandInInput.Release(words[1]);
                    Engine.Step();
                    break;
                case "show":
                    Console.Write(FirstScene.Show());
                    break;
                default:
                    foreach (var w in words) StandInInput.Press(w);
                    Engine.Step();
                    break;
            }
        }
        return 0;
    }
}
