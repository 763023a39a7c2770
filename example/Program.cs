// The start: it does Unity's part for the game in src/. It builds MenuScene and GameplayScene (as
// Unity's scene, prefab and asset files would hold them; all art is blank), runs the frames on the
// stand-in in stubs/ and feeds the devices from typed commands, one a line on standard input.
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Start();
            var commands = new Commands(Console.Out);
            string line;
            while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
                commands.Run(line);
        }

        /// <summary>Registers the scenes and loads the first, as the player does at launch.</summary>
        public static void Start()
        {
            Host.Reset();
            Host.RegisterScene("MenuScene", Scenes.BuildMenu);
            Host.RegisterScene("GameplayScene", Scenes.BuildGameplay);
            Host.LoadScene("MenuScene");
        }
    }
}
