using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Plays the game as a player does: the start's scenes, driven by the start's typed commands,
    /// in a new temporary working folder so saves never land in the checkout.
    /// </summary>
    public static class Play
    {
        public static string Folder { get; private set; }

        public static void Start(string scene = "MenuScene")
        {
            Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            Program.Start();
            if (scene != "MenuScene") Host.LoadScene(scene);
        }

        /// <summary>Runs the commands, one a line, and gives back all they printed.</summary>
        public static string Run(params string[] lines)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var commands = new Commands(output);
                foreach (var line in lines) commands.Run(line);
            }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        public static GameObject Object(string name) => Host.Objects.First(go => go.name == name && go.activeInHierarchy);

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

        /// <summary>Starts a run and waits until the first dungeon stands.</summary>
        public static void StartRun()
        {
            Start("GameplayScene");
            Run("wait 3");
        }
    }
}
