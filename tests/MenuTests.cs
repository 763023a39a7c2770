/*
 * Drives the menu scene through typed commands from Play and checks what it prints, where its
 * objects stand and what lands in the save files. Each test begins with Start, which gives it a
 * fresh working folder and starts the game, so files never pass between tests. A bare
 * Program.Start restarts in the same folder, which is how loaded values are checked. SaveRun
 * writes game data straight through DataHandler and SaveSystem without playing. SaveFile names the
 * two files read here: settings and game. Clicks right after a panel opens are refused, so the
 * tests wait before clicking on.
 */
using System;
using System.IO;
using _Project.Scripts.Utilities.SaveSystem;
using Example;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Saves sit under the working folder as name_save.json, e.g. "settings" gives
        /// Folder/Saves/settings_save.json.
        /// </summary>
        private static string SaveFile(string name) => Path.Combine(Folder, "Saves", name + "_save.json");

        /// <summary>
        /// Counts non-overlapping occurrences: splitting "a-b-a" on "a" gives three pieces, so 2; a
        /// text without part gives one piece, so 0.
        /// </summary>
        private static int Count(string text, string part) => text.Split(part).Length - 1;

        /// <summary>
        /// Puts a finished run straight into DataHandler and saves it under the key GameSave, which
        /// lands in the game file; SetT must come first so Save writes the new values.
        /// </summary>
        private static void SaveRun(int level, float time, int kills)
        {
            var data = Find<DataHandler>();
            data.SetT(new DataHandler.GameData(level, time, kills));
            Find<SaveSystem>().Save("GameSave", data);
        }

        /// <summary>
        /// Compared against two-decimal text such as "(10.00, 5.00, 0.00)"; Object finds only
        /// active objects.
        /// </summary>
        private static string At(string name) => Object(name).transform.localPosition.ToString();

        [Fact]
        public void IntroSlidesImagesThenParallaxFollowsPointerAndStick()
        {
            Start();
            var first = Object("MenuImage1").GetComponent<RectTransform>();
            var second = Object("MenuImage2").GetComponent<RectTransform>();
            // Half a second in, the music has started at the default 0.25 and both images are
            // still sliding: the first near -1800 of its final -1920, the second near 120 from its
            // final 0.
            Assert.Contains("[sound] Music plays MenuTheme at volume 0.25", Run("wait 0.5"));
            Assert.InRange(first.anchoredPosition.x, -1830f, -1770f);
            Assert.InRange(second.anchoredPosition.x, 90f, 150f);
            Assert.Equal("(0.00, 0.00, 0.00)", At("Zombie"));
            // By 3.5 s the slide is over and the first image is hidden; the pointer at (1920,
            // 1080) pushes each layer its own distance, Light three times as far as Background.
            Run("wait 1", "input Mouse/position 1920 1080", "wait 2");
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(new Vector2(-1920, 0), first.anchoredPosition);
            Assert.Equal(Vector2.zero, second.anchoredPosition);
            Assert.Equal(1f, Object("MenuPanel").GetComponent<CanvasGroup>().alpha);
            Assert.Equal("(10.00, 5.00, 0.00)", At("Background"));
            Assert.Equal("(30.00, 15.00, 0.00)", At("Light"));
            // Zombie, still at the origin at 0.5 s, follows the left stick: full left gives -20 on
            // x.
            Run("input Gamepad/leftStick -1 0", "wait 2");
            Assert.Equal("(-20.00, 0.00, 0.00)", At("Zombie"));
        }

        [Fact]
        public void MenuButtonsOpenPanelsAfterFadeAndExitQuits()
        {
            Start();
            // Show runs straight after the click, so no Back is listed yet, though the click sound
            // is already out.
            var output = Run("wait 2", "click Play", "show PlayPanel");
            Assert.DoesNotContain("Back", output);
            Assert.Contains("[sound] Effects plays Confirm at volume 0.25", output);
            // 0.4 s after Play, Back still refuses clicks and plays no sound; 0.3 s later it takes
            // them.
            output = Run("wait 0.4", "click Back", "wait 0.3", "show Back");
            Assert.Contains("Back takes no clicks now", output);
            Assert.DoesNotContain("Confirm", output);
            Assert.Contains("button Back: takes clicks", output);
            // The two Confirm sounds come from Back and Settings; the main buttons are not listed
            // while Settings is open.
            output = Run("click Back", "wait 1", "click Settings", "wait 1", "show");
            Assert.Contains("slider MusicVolume", output);
            Assert.DoesNotContain("button Exit", output);
            Assert.Equal(2, Count(output, "Effects plays Confirm"));
            Run("click Back", "wait 1", "click Exit");
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void PlayPanelShowsNoRunYetOrLastRunAndBackReturns()
        {
            Start();
            // A fresh folder has no game save, so the Play panel shows its no-run message.
            Assert.Contains("У вас ещё не было забега!", Run("wait 2", "click Play", "wait 1", "show Data"));
            // Saved while the Play panel is open; the reopened panel shows the new values, with
            // 125.7 s as 02:05 (2 min 5 s, the fraction dropped).
            SaveRun(4, 125.7f, 9);
            var output = Run("click Back", "wait 1", "click Play", "wait 1", "show");
            Assert.Matches("Лучший уровень:.*4.*Убито врагов за последний забег:.*9.*Последнее время забега:.*02:05", output);
            Assert.Contains("button Exit: takes clicks", Run("click Back", "wait 1", "show Exit"));
        }

        [Fact]
        public void CutsceneStepsThroughFramesThenLoadsGameplay()
        {
            Start();
            // The second Play click, on the open Play panel, starts the cutscene on its first
            // frame within 0.1 s.
            Assert.Contains("sprite Frame1", Run("wait 2", "click Play", "wait 1", "click Play", "wait 0.1", "show Frame"));
            Assert.Contains("sprite Frame2", Run("click Next", "show Frame"));
            Assert.Contains("sprite Frame3", Run("click Next", "show Frame"));
            // Waiting on the last frame keeps the menu scene; only Next past it loads gameplay.
            Run("wait 0.1");
            Assert.Equal("MenuScene", Host.ActiveScene);
            Run("click Next", "wait 0.1");
            Assert.Equal("GameplayScene", Host.ActiveScene);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SettingsShowAndApplyValuesAndBackReturnsToOpener()
        {
            Start();
            Run("wait 2", "click Settings", "wait 1");
            var output = Run("show");
            // Square brackets mark a dropdown's chosen option. The defaults are Low quality, 1920
            // x 1080, fullscreen, no VSync and 0.25 on each volume.
            foreach (var line in new[] { "slider MusicVolume: 0.25", "slider SoundsVolume: 0.25", "slider EffectsVolume: 0.25",
                "dropdown Quality: [Low], Medium, High", "toggle Fullscreen: on", "toggle VSync: off",
                "dropdown Resolution: 1280 x 720 @ 60Hz, 1600 x 900 @ 60Hz, [1920 x 1080 @ 60Hz], 2560 x 1440 @ 60Hz" })
                Assert.Contains(line, output);
            // Resolution 0 is 1280 x 720 in the list above; Apply writes both settings groups to
            // the file and applies them to QualitySettings and Screen.
            Run("set Quality 2", "set Resolution 0", "set Fullscreen off", "set VSync on", "set MusicVolume 0.5", "click Apply");
            var file = File.ReadAllText(SaveFile("settings"));
            Assert.Contains("AudioSettings", file);
            Assert.Contains("QualitySettings", file);
            Assert.Equal((2, 1, 1280, 720, false),
                (QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount, Screen.width, Screen.height, Screen.fullScreen));
            Assert.Contains("button Exit: takes clicks", Run("click Back", "wait 1", "show Exit"));
            // Settings opened from the pause menu in a run go back there, not to the main menu;
            // Escape is pressed and released to open the pause.
            StartRun();
            output = Run("input Keyboard/escape 1", "wait 0.1", "input Keyboard/escape 0", "wait 1", "click Settings", "wait 1",
                "click Back", "wait 1", "show button");
            Assert.Contains("button Continue: takes clicks", output);
        }

        [Fact]
        public void ClearDataDeletesOnlyTheGameSave()
        {
            Start();
            SaveRun(2, 30f, 1);
            // Apply runs first so a settings file exists, and the test can see that ClearData
            // leaves it alone.
            Run("wait 2", "click Settings", "wait 1", "click Apply", "click ClearData");
            Assert.False(File.Exists(SaveFile("game")));
            Assert.True(File.Exists(SaveFile("settings")));
            Assert.Contains("У вас ещё не было забега!", Run("click Back", "wait 1", "click Play", "wait 1", "show Data"));
        }

        [Fact]
        public void ResetChangesOnlyTheControls()
        {
            Start();
            Run("wait 2", "click Settings", "wait 1", "set Quality 1", "set VSync on", "set MusicVolume 0.7", "click Apply");
            var file = File.ReadAllText(SaveFile("settings"));
            // Reset only puts the controls back to their defaults: the file, quality 1, VSync 1
            // and music at 0.7 keep what Apply set.
            var output = Run("click Reset", "show");
            Assert.Contains("slider MusicVolume: 0.25", output);
            Assert.Contains("dropdown Quality: [Low]", output);
            Assert.Contains("toggle VSync: off", output);
            Assert.Equal(file, File.ReadAllText(SaveFile("settings")));
            Assert.Equal((1, 1), (QualitySettings.GetQualityLevel(), QualitySettings.vSyncCount));
            Assert.Equal(0.7f, Object("Music").GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void AudioPlaysNamedClipsOnTheirSourcesWithSavedVolumes()
        {
            Start();
            Run("wait 2", "click Settings", "wait 1", "set MusicVolume 0.5", "set SoundsVolume 0.6", "set EffectsVolume 0.8", "click Apply");
            var audio = Find<AudioSystem>();
            var music = Object("Music").GetComponent<AudioSource>();
            // The calls are made directly, not through Run, so the console is captured by hand and
            // restored in finally even if a call throws.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Each source plays at the volume set above (Sounds 0.6, Effects 0.8, Music 0.5).
                // Both calls for the clip Nope print nothing, and the fifth call plays on an
                // object named 3D Audio - Confirm.
                audio.Play("Confirm", AudioSourceType.SOUNDS);
                audio.Play("Nope", AudioSourceType.MUSIC, false);
                audio.Play3D("Nope", Vector3.one, AudioSourceType.SOUNDS);
                audio.Play3D("Confirm", new Vector3(1, 2, 3), AudioSourceType.EFFECTS);
                audio.Play3D("Confirm", Vector3.one, AudioSourceType.SOUNDS, false);
                audio.Play("Confirm", AudioSourceType.MUSIC, false);
            }
            finally { Console.SetOut(console); }
            Assert.Equal("[sound] Sounds plays Confirm at volume 0.6\n[sound] point (1.00, 2.00, 3.00) plays Confirm at volume 0.8\n" +
                "[sound] 3D Audio - Confirm plays Confirm at volume 0.6\n[sound] Music plays Confirm at volume 0.5, looping\n", output.ToString());
            Assert.Equal("Confirm", music.clip.name);
            // The 3D Audio object is gone by 0.35 s.
            Run("wait 0.35");
            Assert.DoesNotContain(Host.Objects, go => go.name == "3D Audio - Confirm");
            // A restart in the same folder reads the saved 0.5 for the menu theme.
            Program.Start();
            Assert.Contains("Music plays MenuTheme at volume 0.5", Run("wait 0.1"));
            // With the settings file gone, saving game data leaves the music source at the default
            // 0.25.
            File.Delete(SaveFile("settings"));
            SaveRun(1, 1f, 0);
            Assert.Equal(0.25f, Object("Music").GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void SavesKeepOneEntryPerKeyInTwoFilesAndLoadBack()
        {
            Start();
            SaveRun(3, 10f, 2);
            // Two Applies in a row: the second overwrites the AudioSettings entry instead of
            // adding one, and no game data goes to the settings file.
            Run("wait 2", "click Settings", "wait 1", "set MusicVolume 0.4", "click Apply", "set MusicVolume 0.6", "click Apply");
            var settings = File.ReadAllText(SaveFile("settings"));
            Assert.Equal((1, 1, 0), (Count(settings, "AudioSettings"), Count(settings, "QualitySettings"), Count(settings, "GameSave")));
            Assert.DoesNotContain("0.4", settings);
            Assert.Contains("GameSave", File.ReadAllText(SaveFile("game")));
            // A restart in the same folder loads 0.6 back into the slider.
            Program.Start();
            Assert.Contains("slider MusicVolume: 0.6", Run("wait 2", "click Settings", "wait 1", "show MusicVolume"));
        }

        [Fact]
        public void UnreadableSaveOrMissingKeyGivesDefaultsAndIsSavedOver()
        {
            Start();
            // A settings file that is not JSON, and a game file whose only entry has another key.
            // The second string shows the file's shape: a list of _key/_value pairs, each value
            // being JSON text.
            File.WriteAllText(SaveFile("settings"), "not json");
            File.WriteAllText(SaveFile("game"), "{\"_entries\":[{\"_key\":\"Other\",\"_value\":\"{}\"}]}");
            Program.Start();
            var output = Run("wait 2", "click Settings", "wait 1", "show");
            // The load failure is printed as an error, and defaults fill the controls.
            Assert.Contains("[error]", output);
            Assert.Contains("slider MusicVolume: 0.25", output);
            Assert.Contains("toggle Fullscreen: on", output);
            Run("set MusicVolume 0.5", "click Apply", "click Back", "wait 1");
            var settings = File.ReadAllText(SaveFile("settings"));
            Assert.Contains("AudioSettings", settings);
            Assert.Contains("QualitySettings", settings);
            // The unreadable text survives in a .bak file beside the new one.
            Assert.Equal("not json", File.ReadAllText(SaveFile("settings") + ".bak"));
            // With no GameSave key, the game file reads as no run.
            Assert.Contains("У вас ещё не было забега!", Run("click Play", "wait 1", "show Data"));
        }

        [Fact]
        public void SavedResolutionIndexPastTheListIsIgnored()
        {
            Start();
            // Typed as ISaveable so SetT is reached through that interface.
            ISaveable<SettingsViewer.QualityData> settings = Find<SettingsViewer>();
            Run("wait 2", "click Settings", "wait 1", "set Resolution 1");
            // The 4 is past the four-entry resolution list (indices 0 to 3), so the dropdown keeps
            // 1600 x 900 while quality (High) and VSync take the new values.
            settings.SetT(new SettingsViewer.QualityData(2, 4, false, true));
            var output = Run("show");
            Assert.Contains("[1600 x 900 @ 60Hz]", output);
            Assert.Contains("[High]", output);
            Assert.Contains("toggle VSync: on", output);
        }
    }
}
