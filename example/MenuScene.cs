/*
 * Builds the menu scene and the audio config that Common hands to every scene's AudioSystem. The
 * menu adds a camera, three parallax layers, two menu images side by side, the menu, play and
 * settings panels, and a hidden cutscene. MenuBootstrap is wired last, once everything it
 * references exists.
 */
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    internal static partial class Scenes
    {
        /// <summary>
        /// Mono at 44100 Hz, so 0.2 s gives 8820 samples; the length is truncated to whole samples.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

        private static Audio Sound(string name, float seconds) => New<Audio>("_name", name, "_audioClip", Clip(name, seconds));

        /// <summary>The audio asset: silent clips with a length.</summary>
        public static readonly AudioConfig Audio = Asset<AudioConfig>("AudiosData", "_audios", new[]
        {
            Sound("MenuTheme", 90f), Sound("Confirm", 0.2f), Sound("PlayerAttack", 0.4f), Sound("PlayerWalk", 0.3f),
            Sound("PlayerWalk_L", 0.3f), Sound("PlayerWalk_R", 0.3f), Sound("SkeletonWalk", 0.5f),
            Sound("SkeletonDetect", 0.8f), Sound("SkeletonAttack", 0.6f),
        });

        public static void BuildMenu()
        {
            Common(out var audio, out var save, out var input, out var data, out var canvas);
            // Tagged MainCamera, as the gameplay camera is.
            Go("Main Camera").Add<Camera>().gameObject.tag = "MainCamera";
            var ui = canvas.transform;

            MenuBootstrap.ParallaxLayer Layer(string name, float x, float y) =>
                New<MenuBootstrap.ParallaxLayer>("LayerImage", Image(name, ui, Color.white), "MovementStrength", new Vector2(x, y));
            // The strengths rise from the back layer to the front: 20,10, then 40,20, then 60,30.
            var layers = new[] { Layer("Background", 20, 10), Layer("Zombie", 40, 20), Layer("Light", 60, 30) };
            var first = Image("MenuImage1", ui, Color.white).rectTransform;
            var second = Image("MenuImage2", ui, Color.white).rectTransform;
            // The second image starts 1920 units to the right of the first.
            second.anchoredPosition = new Vector2(1920, 0);

            var menu = Panel<MenuViewer>("MenuPanel", ui);
            var play = Panel<PlayViewer>("PlayPanel", ui);
            // Settings' Back button returns to the menu panel.
            var settings = Settings(ui, save, menu);

            var cutsceneObject = Ui("Cutscene", ui);
            var cutscene = cutsceneObject.Add<Cutscene>("_image", Image("Frame", cutsceneObject.transform, Color.white),
                "_nextButton", Button("Next", cutsceneObject.transform), "_inputHandler", input,
                "_frames", new[] { Sprite("Frame1"), Sprite("Frame2"), Sprite("Frame3") });
            // The cutscene is built in full, then deactivated.
            cutsceneObject.SetActive(false);

            Set(menu, "_playButton", Button("Play", menu.transform), "_settingsButton", Button("Settings", menu.transform),
                "_exitButton", Button("Exit", menu.transform), "_playViewer", play, "_settingsViewer", settings);
            // The play panel's Back button returns to the menu, and it shows the data handler's
            // data.
            Set(play, "_menuViewer", menu, "_playButton", Button("Play", play.transform), "_backButton", Button("Back", play.transform),
                "_dataText", Text("Data", play.transform), "_dataHandler", data, "_cutscene", cutscene);

            // _buttonsOnScene takes every button under the canvas, including those in the hidden
            // cutscene and panels.
            Go("MenuBootstrap").Add<MenuBootstrap>("_inputHandler", input, "_audioSystem", audio,
                "_backgroundParallaxLayer", layers[0], "_zombieParallaxLayer", layers[1], "_lightParallaxLayer", layers[2],
                "_firstMenuImageRectTransform", first, "_secondMenuImageRectTransform", second, "_menuViewer", menu,
                "_buttonsOnScene", canvas.GetComponentsInChildren<Button>(true));
        }
    }
}
