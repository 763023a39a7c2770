/*
 * Play-mode tests for the pause menu, the end-of-run results screen with its save file, and input
 * scheme switching, driven through the Play helpers. Each test starts a run, then sends scripted
 * commands (input, wait, click, show) through Run and asserts on the text Run returns, on
 * Time.timeScale, or on live components. EndRun and the results tests read the JSON save at
 * SavePath, whose game data sits inside an escaped string, so assertions match triple-escaped
 * quotes.
 */
using System.IO;
using _Project.Scripts.Gameplay.Features.Health;
using _Project.Scripts.Gameplay.Features.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class RunTests
    {
        private static string SavePath => Path.Combine(Folder, "Saves", "game_save.json");

        /// <summary>
        /// Presses and releases the key with short waits so the pause toggle sees one full press;
        /// calling it twice unpauses again.
        /// </summary>
        private static string Pause(string key = "Keyboard/escape") => Run($"input {key} 1", "wait 0.5", $"input {key} 0", "wait 0.1");

        /// <summary>
        /// Opens the pause menu and clicks EndGame, then runs the extra commands; only the output
        /// of the EndGame click and those commands is returned, not the output of Pause.
        /// </summary>
        private static string EndRun(params string[] then)
        {
            Pause();
            return Run("click EndGame") + Run(then);
        }

        [Fact]
        public void PauseStopsTimeAndItsButtonsWork()
        {
            StartRun();
            Assert.Contains("button Continue: takes clicks", Pause() + Run("show Continue"));
            Assert.Equal(0f, Time.timeScale);
            Pause();
            Assert.Equal(1f, Time.timeScale);
            Pause("Gamepad/start");
            // Clicks Settings, Back and Continue in turn, showing Continue once while the menu is
            // open and once after it has closed.
            var output = Run("click Settings", "wait 1", "show MusicVolume", "click Back", "wait 1", "show Continue", "click Continue", "wait 0.5", "show Continue");
            Assert.Contains("slider MusicVolume", output);
            // Only the show after Back finds a Continue button, so Continue hides the menu.
            Assert.Single(output.Split('\n'), l => l.Contains("button Continue"));
            // Counts occurrences by splitting: three Confirm sounds give four pieces, one for each
            // of the three clicks.
            Assert.Equal(3, output.Split("plays Confirm").Length - 1);
            Assert.Equal(1f, Time.timeScale);
            Pause();
            Assert.Contains("scene MenuScene", Run("click BackInMenu", "wait 0.5", "show scene"));
        }

        [Fact]
        public void EndGameSavesAndRevealsResultsThenRestarts()
        {
            StartRun();
            var manager = Find<GameManager>();
            // Read before the results reveal ends: the kill count is visible, but the last time
            // and the record note are not yet shown and Restart is not clickable.
            var early = EndRun("wait 1.2", "show Result", "show Record", "show Restart");
            Assert.Contains("Убито врагов", early);
            Assert.DoesNotContain("Последнее время", early);
            Assert.DoesNotContain("P.S.", early);
            Assert.Contains("button Restart: no clicks", early);
            var save = File.ReadAllText(SavePath);
            // The recorded last time starts with 3, which matches the 00:03 shown once the reveal
            // completes.
            Assert.Contains("_bestLevel\\\":1,\\\"_lastTime\\\":3.", save);
            Assert.Contains("_killEnemyCount\\\":0}", save);
            var full = Run("wait 3", "show Result", "show Record", "show Restart");
            Assert.Contains("<align=right>00:03</align>", full);
            Assert.Contains("text Record: P.S. Рекорд побит!", full);
            Assert.Contains("button Restart: takes clicks", full);
            Run("click Restart", "wait 0.5");
            Assert.Equal("GameplayScene", Host.ActiveScene);
            // Restart reloads the scene, so a fresh GameManager replaces the captured one.
            Assert.NotSame(manager, Find<GameManager>());
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void RunEndsOnceAndIgnoresPauseAfterwards()
        {
            StartRun();
            EndRun("wait 5");
            var save = File.ReadAllText(SavePath);
            // Killing the player after the run has already ended must not end it a second time,
            // which the unchanged save bytes confirm.
            Object("Player").GetComponent<Health>().ChangeHealth(-1000);
            var output = Run("wait 0.2", "show Result") + Pause() + Run("show Continue", "show Restart");
            Assert.Equal(save, File.ReadAllText(SavePath));
            Assert.Contains("Последнее время", output);
            Assert.Contains("button Restart: takes clicks", output);
            // Pausing after the end is ignored: no Continue button appears, and time keeps its
            // scale of 1.
            Assert.DoesNotContain("Continue", output);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void RestartAndMenuWaitForTheReveal()
        {
            StartRun();
            var manager = Find<GameManager>();
            // Restart and Menu are clicked one second into the reveal, both as commands and as
            // direct onClick calls below; the same GameManager afterwards shows that neither click
            // changed the scene.
            EndRun("wait 1", "click Restart", "click Menu");
            Object("Restart").GetComponent<Button>().onClick.Invoke();
            Object("Menu").GetComponent<Button>().onClick.Invoke();
            Run("wait 0.5");
            Assert.Same(manager, Find<GameManager>());
            // Once the reveal has finished, the Menu click goes through.
            Assert.Contains("scene MenuScene", Run("wait 3", "click Menu", "wait 0.5", "show scene"));
        }

        [Fact]
        public void SavedBestLevelNeverGoesDown()
        {
            StartRun();
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            // Seeds a save with best level 5, higher than the level this run reaches, before
            // ending the run.
            File.WriteAllText(SavePath, "{\"_entries\":[{\"_key\":\"GameSave\",\"_value\":\"{\\\"_bestLevel\\\":5,\\\"_lastTime\\\":9.0,\\\"_killEnemyCount\\\":7}\"}]}");
            var output = EndRun("wait 5", "show Record", "show Result");
            // Best level stays at 5, while the kill count is overwritten with this run's 0.
            Assert.Contains("_bestLevel\\\":5,", File.ReadAllText(SavePath));
            Assert.Contains("Лучший уровень:<line-height=0> / <align=right>5</align>", output);
            Assert.Contains("_killEnemyCount\\\":0}", File.ReadAllText(SavePath));
            Assert.Contains("P.S. Рекорд не побит", output);
        }

        [Fact]
        public void GamepadMoveMasksMouseAndBlockStaysOnWhileHeld()
        {
            StartRun();
            var input = Find<InputHandler>();
            Run("input Gamepad/leftStick 1 0", "wait 0.2");
            Assert.True(input.IsGamepad);
            Assert.Equal(new Vector2(1, 0), input.MoveInput);
            // With the scheme still on gamepad after the stick moved, the held right mouse button
            // does not turn blocking on.
            Run("input Gamepad/leftStick 0 0", "input Mouse/rightButton 1", "wait 0.2");
            Assert.False(input.BlockState);
            // The left trigger keeps BlockState on for the whole second it is held, and it drops
            // on release.
            Run("input Mouse/rightButton 0", "input Gamepad/leftTrigger 1", "wait 1");
            Assert.True(input.BlockState);
            Run("input Gamepad/leftTrigger 0", "wait 0.1");
            Assert.False(input.BlockState);
        }

        [Fact]
        public void KeyboardMoveAfterGamepadTakesTheSchemeBack()
        {
            StartRun();
            var input = Find<InputHandler>();
            // The stick has been released, so pressing W switches the scheme back to keyboard and
            // sets movement to (0, 1).
            Run("input Gamepad/leftStick 1 0", "wait 0.2", "input Gamepad/leftStick 0 0", "wait 0.2", "input Keyboard/w 1", "wait 0.2");
            Assert.False(input.IsGamepad);
            Assert.Equal(new Vector2(0, 1), input.MoveInput);
        }

        [Fact]
        public void SwitchControlSchemeForcesAScheme()
        {
            StartRun();
            var input = Find<InputHandler>();
            // Forcing the gamepad scheme makes the mouse right button ignored for blocking.
            input.SwitchControlScheme(true);
            Run("input Mouse/rightButton 1", "wait 0.2");
            Assert.True(input.IsGamepad);
            Assert.False(input.BlockState);
            // After forcing keyboard, the right button, still held, now counts, so blocking turns
            // on without a new press.
            input.SwitchControlScheme(false);
            Run("wait 0.2");
            Assert.False(input.IsGamepad);
            Assert.True(input.BlockState);
            // Under the keyboard scheme the gamepad trigger does not keep the block; releasing the
            // mouse button turns it off.
            Run("input Mouse/rightButton 0", "input Gamepad/leftTrigger 1", "wait 0.2");
            Assert.False(input.BlockState);
        }
    }
}
