using System;
using UnityEngine;

// The start: builds in code what the Unity scene held, then runs the engine's loop on the typed input.
public static class Program
{
    public static void Main()
    {
        Start();
        TypedInput.Run(Console.In, Console.Out);
    }

    // Loads the scene and runs its first frame, as Unity does when the player starts the game.
    public static void Start()
    {
        Engine.LoadScene(SceneBuilder.Build);
        Engine.Frame();
    }
}
