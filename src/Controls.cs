/*
 * Builds every input action in code: the constructor makes the UI and Player maps and hands each
 * one to a nested class, whose constructor adds that map's actions and bindings and keeps them in
 * readonly fields. Each binding carries a control-scheme group, so one binding mask chooses
 * between the keyboard-and-mouse bindings and the gamepad bindings. Enable, Disable and setting
 * bindingMask act on both maps together. Callers reach the actions through the UI and Player
 * properties.
 */
using System;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as the input actions asset generates them: a UI map and a Player map,
/// each binding in the "Keyboard&Mouse" or the "Gamepad" group.
/// </summary>
public class Controls : IDisposable
{
    private const string KeyboardAndMouseGroup = "Keyboard&Mouse";
    private const string GamepadGroup = "Gamepad";
    /// <summary>
    /// A ';'-separated list puts a binding in both groups, so a mask for either group leaves it
    /// active.
    /// </summary>
    private const string BothGroups = KeyboardAndMouseGroup + ";" + GamepadGroup;

    private readonly InputActionMap _uiMap = new InputActionMap("UI");
    private readonly InputActionMap _playerMap = new InputActionMap("Player");

    public UIActions UI { get; }
    public PlayerActions Player { get; }

    public InputBinding? bindingMask
    {
        // Reads the Player map alone; it matches the UI map as long as the mask is set only
        // through this setter. A null mask lets every binding through.
        get => _playerMap.bindingMask;
        set
        {
            _uiMap.bindingMask = value;
            _playerMap.bindingMask = value;
        }
    }

    public Controls()
    {
        UI = new UIActions(_uiMap);
        Player = new PlayerActions(_playerMap);
    }

    public void Enable()
    {
        _uiMap.Enable();
        _playerMap.Enable();
    }

    public void Disable()
    {
        _uiMap.Disable();
        _playerMap.Disable();
    }

    public void Dispose()
    {
        Disable();
    }

    public class UIActions
    {
        public readonly InputAction Navigate;
        public readonly InputAction Point;

        public UIActions(InputActionMap map)
        {
            Navigate = map.AddAction("Navigate");
            Navigate.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow", groups: KeyboardAndMouseGroup)
                .With("Down", "<Keyboard>/downArrow", groups: KeyboardAndMouseGroup)
                .With("Left", "<Keyboard>/leftArrow", groups: KeyboardAndMouseGroup)
                .With("Right", "<Keyboard>/rightArrow", groups: KeyboardAndMouseGroup);
            // Gamepad users navigate with either the D-pad or the left stick, and both give the
            // same kind of 2D vector as the arrow-key composite.
            Navigate.AddBinding("<Gamepad>/dpad", groups: GamepadGroup);
            Navigate.AddBinding("<Gamepad>/leftStick", groups: GamepadGroup);

            Point = map.AddAction("Point");
            // Point has only a mouse binding, so under the Gamepad mask it has no active binding.
            Point.AddBinding("<Mouse>/position", groups: KeyboardAndMouseGroup);
        }
    }

    public class PlayerActions
    {
        public readonly InputAction Move;
        public readonly InputAction Look;
        public readonly InputAction Attack;
        public readonly InputAction Block;
        public readonly InputAction Pause;

        public PlayerActions(InputActionMap map)
        {
            // Move stays bound in both schemes: it is how InputHandler sees which device is used.
            Move = map.AddAction("Move");
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w", groups: BothGroups)
                .With("Down", "<Keyboard>/s", groups: BothGroups)
                .With("Left", "<Keyboard>/a", groups: BothGroups)
                .With("Right", "<Keyboard>/d", groups: BothGroups);
            // The stick is tagged with both groups as well, so it still moves the player under a
            // Keyboard&Mouse mask, just as WASD does under Gamepad.
            Move.AddBinding("<Gamepad>/leftStick", groups: BothGroups);

            Look = map.AddAction("Look");
            // The mouse gives a screen position in pixels, while the right stick gives a direction
            // with axes from -1 to 1, so readers of Look must tell the two apart.
            Look.AddBinding("<Mouse>/position", groups: KeyboardAndMouseGroup);
            Look.AddBinding("<Gamepad>/rightStick", groups: GamepadGroup);

            Attack = map.AddAction("Attack", InputActionType.Button);
            Attack.AddBinding("<Mouse>/leftButton", groups: KeyboardAndMouseGroup);
            Attack.AddBinding("<Gamepad>/buttonWest", groups: GamepadGroup);

            Block = map.AddAction("Block", InputActionType.Button);
            Block.AddBinding("<Mouse>/rightButton", groups: KeyboardAndMouseGroup);
            Block.AddBinding("<Gamepad>/leftTrigger", groups: GamepadGroup);

            Pause = map.AddAction("Pause", InputActionType.Button);
            Pause.AddBinding("<Keyboard>/escape", groups: KeyboardAndMouseGroup);
            Pause.AddBinding("<Gamepad>/start", groups: GamepadGroup);
        }
    }
}
