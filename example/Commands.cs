/*
 * Turns one typed line per call into an action on the running game. Run uses the first word to
 * pick the command; when guards reject missing or malformed arguments, the line falls through to
 * "unknown command". wait advances Host in fixed 1/60 s steps. click and set find active objects
 * by name. show prints one line for each recognised component on active, visible objects. All
 * messages go to the TextWriter passed to the constructor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The typed commands: wait, click, set, input, show and quit. Frames are 1/60 s of game time.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// For example, wait 0.5 gives RoundToInt(30) = 30 steps, and wait 0.01 rounds 0.6 up to 1
        /// step.
        /// </summary>
        private const float Frame = 1f / 60f;
        private readonly TextWriter _out;

        public Commands(TextWriter output) { _out = output; }

        public void Run(string line)
        {
            // Only spaces separate words, so a tab stays inside a word.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            // rest is everything after the command word, so click and show can take names that
            // contain spaces.
            var rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    // Stops early once quit is requested; zero or negative seconds run no steps.
                    for (int i = Mathf.RoundToInt(seconds / Frame); i > 0 && !Host.QuitRequested; i--) Host.Step(Frame);
                    break;
                case "click" when rest.Length > 0:
                    Click(rest);
                    break;
                case "set" when words.Length >= 3:
                    // Only the name and the first value are used; further words are ignored.
                    SetControl(words[1], words[2]);
                    break;
                case "input" when words.Length >= 2:
                    // A word that does not parse becomes NaN, which rejects the whole line. "input
                    // name" with no values passes an empty array.
                    var values = words.Skip(2).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
                    if (values.Any(float.IsNaN) || !InputSystem.Set(words[1], values)) _out.WriteLine($"unknown input: {rest}");
                    break;
                case "show":
                    // With no argument rest is empty, and every line matches the empty filter.
                    Show(rest);
                    break;
                case "quit":
                    Host.QuitRequested = true;
                    break;
                default:
                    _out.WriteLine($"unknown command: {line.Trim()}");
                    break;
            }
        }

        /// <summary>The button on an active object of that name, or whose label reads that.</summary>
        private void Click(string name)
        {
            // Matches by the object's own name or by the text of any TMP_Text under it, in
            // Host.Objects order. The first interactable match is preferred; otherwise the first
            // match is still clicked after the warning, and the button's own logic decides what
            // happens.
            var buttons = Host.Objects.Where(go => go.activeInHierarchy && go.GetComponent<Button>() != null)
                .Where(go => go.name == name || go.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name))
                .Select(go => go.GetComponent<Button>()).ToList();
            if (buttons.Count == 0) { _out.WriteLine($"no button: {name}"); return; }
            var button = buttons.FirstOrDefault(b => b.IsInteractable()) ?? buttons[0];
            if (!button.IsInteractable()) _out.WriteLine($"{name} takes no clicks now");
            button.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        private void SetControl(string name, string value)
        {
            // Uses the first active object with that name. The checks run slider, then toggle,
            // then dropdown, so a slider takes priority. A dropdown value is truncated, so "2.7"
            // selects index 2. A missing object fails every branch and reaches the message.
            var go = Host.Objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
            bool number = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v);
            if (go?.GetComponent<Slider>() is { } slider && number) slider.value = v;
            else if (go?.GetComponent<Toggle>() is { } toggle && (value is "on" or "off")) toggle.isOn = value == "on";
            else if (go?.GetComponent<TMP_Dropdown>() is { } dropdown && number) dropdown.value = (int)v;
            else _out.WriteLine($"no control {name} that takes {value}");
        }

        private static bool Visible(GameObject go)
        {
            // Checks the object itself and then each ancestor. A CanvasGroup with alpha below 0.01
            // or a disabled Canvas anywhere up the chain hides it, so panels hidden through their
            // canvas group drop out. Objects with neither component count as visible.
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<CanvasGroup>() is { } group && group.alpha < 0.01f) return false;
                if (t.GetComponent<Canvas>() is { } canvas && !canvas.enabled) return false;
            }
            return true;
        }

        /// <summary>
        /// Up to two decimals with trailing zeros dropped: 0.5 gives "0.5", 1 gives "1", 0.333
        /// gives "0.33".
        /// </summary>
        private static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>What the screen shows; with a filter, only the lines holding it.</summary>
        public void Show(string filter = "")
        {
            // The scene line is filtered like the others.
            var lines = new System.Collections.Generic.List<string> { "scene " + Host.ActiveScene };
            foreach (var go in Host.Objects.Where(g => g.activeInHierarchy && Visible(g)))
            {
                // One object can add several lines, one for each recognised component.
                foreach (var c in go.GetComponents<Component>())
                {
                    switch (c)
                    {
                        // Text must be enabled, not transparent and non-empty; line breaks print
                        // as " / ".
                        case TMP_Text text when text.enabled && text.color.a > 0.01f && text.text.Length > 0:
                            lines.Add($"text {go.name}: {text.text.Replace("\n", " / ")}");
                            break;
                        case Button button:
                            // Buttons are listed whether or not they are enabled, with their
                            // clickable state.
                            lines.Add($"button {go.name}: {(button.IsInteractable() ? "takes clicks" : "no clicks")}");
                            break;
                        // An image on a button object is skipped, since the button line already
                        // stands for it.
                        case Image image when image.enabled && image.color.a > 0.01f && go.GetComponent<Button>() == null:
                            lines.Add($"image {go.name}: fill {F(image.fillAmount)}, colour {image.color}{(image.sprite != null ? ", sprite " + image.sprite.name : "")} at {go.transform.position}");
                            break;
                        case Slider slider:
                            lines.Add($"slider {go.name}: {F(slider.value)}");
                            break;
                        case Toggle toggle:
                            lines.Add($"toggle {go.name}: {(toggle.isOn ? "on" : "off")}");
                            break;
                        case TMP_Dropdown dropdown:
                            lines.Add($"dropdown {go.name}: {string.Join(", ", dropdown.options.Select((o, i) => i == dropdown.value ? $"[{o.text}]" : o.text))}");
                            break;
                        // Emission colour and intensity are printed only when the renderer's
                        // property block holds them.
                        case Renderer renderer when renderer.enabled:
                            var block = new MaterialPropertyBlock();
                            renderer.GetPropertyBlock(block);
                            lines.Add($"object {go.name} at {go.transform.position}" +
                                      (block.Values.TryGetValue("_EmissionColor", out var emission) ? $", emission colour {emission}" : "") +
                                      (block.Values.TryGetValue("_EmissionIntensity", out var intensity) ? $", emission intensity {F((float)intensity)}" : ""));
                            break;
                        case Animator animator when animator.enabled:
                            // Float parameters are formatted with F; other values print as they
                            // are.
                            lines.Add($"animator {go.name}: {string.Join(", ", animator._parameters.Select(p => $"{p.Key} {(p.Value is float f ? F(f) : p.Value)}"))}");
                            break;
                        case Volume volume when volume.enabled:
                            lines.Add($"volume {go.name}: weight {F(volume.weight)}");
                            break;
                    }
                }
            }
            // The filter is a case-sensitive substring test on each finished line.
            foreach (var line in lines.Where(l => l.Contains(filter))) _out.WriteLine(line);
        }
    }
}
