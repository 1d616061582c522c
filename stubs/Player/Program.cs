// Stand-in for the Unity player: does what Unity does with the game's boot scene, then runs frames in real time.
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    private const int FramesPerSecond = 30;

    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;

        // The boot scene holds one object: the agent that initializes the game in its Awake.
        new GameObject("GameManagerAgent").AddComponent<GameManagerAgent>();

        Stopwatch clock = Stopwatch.StartNew();
        for (int frame = 1; frame <= seconds * FramesPerSecond; frame++)
        {
            EngineLoop.RunFrame();
            int wait = frame * 1000 / FramesPerSecond - (int)clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
    }
}
