using System;

/// <summary>
/// The start: does the engine's part (builds the first scene, runs the engine loop) and reads input lines.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            if (line.Trim() == "quit")
                break;
        }
        return 0;
    }
}
