using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    // Starts the game as the program does (the scene code, then the typed input) in a data folder of its own.
    public static class GameRun
    {
        public static Game Game
        {
            get { return Scene.Instance.Game; }
        }

        public static void StartNew()
        {
            // Each start gets a new folder, so the game begins with no save from an earlier run.
            var folder = Path.Combine(Path.GetTempPath(), "turretfusion-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("TURRETFUSION_DATA", folder);
            Engine.Reset();
            Program.Start();
        }

        // Quits, then starts the program again on the same data folder.
        public static void Restart()
        {
            Do("quit");
            Engine.Reset();
            Program.Start();
        }

        // Runs game time in small steps until the biomass changes; returns the change.
        public static double WaitForIncome(float limit)
        {
            var before = Game.BioMass;
            // Steps game time by 0.05 s; if nothing is earned within limit, the change returned is
            // 0.
            for (var t = 0f; t < limit && Game.BioMass == before; t += 0.05f)
                Do("wait 0.05");
            return Game.BioMass - before;
        }

        public static string Do(string command)
        {
            var answer = TypedInput.Execute(command);
            // Any answer containing "error" fails the test.
            Assert.DoesNotContain("error", answer);
            return answer;
        }
    }
}
