using System;
using UnityEngine;

// The start: builds in code what the Unity scene held, then runs the engine's loop on the typed input.
public static class Program
{
    public static void Main()
    {
        Engine.LoadScene(SceneBuilder.Build);
        Engine.Frame();
        TypedInput.Run(Console.In, Console.Out);
    }
}
