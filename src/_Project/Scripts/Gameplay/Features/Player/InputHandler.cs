/*
 * Exposes player input from the Controls action set as polled values plus a pause event, and
 * tracks whether the gamepad or keyboard-and-mouse scheme is active. Awake creates the Controls
 * instance, OnEnable enables it and attaches callbacks, and OnDisable detaches them and disables
 * it. Movement, look, pointer and navigation are read from the actions on each property access,
 * while block is latched by callbacks. Movement input from a different kind of device, or a call
 * to SwitchControlScheme, moves the binding mask to that scheme's group.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Scripts.Gameplay.Features.Player
{
    public class InputHandler : MonoBehaviour
    {
        /// <summary>
        /// These strings are binding group names passed to InputBinding.MaskByGroup, so they must
        /// match the groups used in the Controls bindings or the mask matches none of them.
        /// </summary>
        private const string KeyboardAndMouseControlScheme = "Keyboard&Mouse";
        private const string GamepadControlScheme = "Gamepad";

        /// <summary>
        /// Starting with an empty delegate means raising the event needs no subscribers.
        /// </summary>
        public event Action OnPaused = delegate { };

        /// <summary>
        /// Each read goes through _controls?, so before Awake has built the controls these return
        /// Vector2.zero or false instead of throwing.
        /// </summary>
        public Vector2 NavigationInput => _controls?.UI.Navigate.ReadValue<Vector2>() ?? Vector2.zero;
        public Vector2 PointInput => _controls?.UI.Point.ReadValue<Vector2>() ?? Vector2.zero;
        public Vector2 MoveInput => _controls?.Player.Move.ReadValue<Vector2>() ?? Vector2.zero;
        public Vector2 LookInput => _controls?.Player.Look.ReadValue<Vector2>() ?? Vector2.zero;
        /// <summary>
        /// True only in the frame the action performed, so a held button counts as one attack per
        /// press.
        /// </summary>
        public bool AttackState => _controls?.Player.Attack.WasPerformedThisFrame() ?? false;
        /// <summary>
        /// Latched by the performed and canceled callbacks, so it stays true for as long as the
        /// button is held.
        /// </summary>
        public bool BlockState => _blockPressed;
        public bool IsGamepad => _isGamepad;

        private Controls _controls;
        private bool _isGamepad;
        private bool _blockPressed;

        private void Awake()
        {
            _controls = new Controls();
        }

        private void OnEnable()
        {
            _controls.Enable();
            // Only Move performing is used to detect the device, so other actions never change the
            // scheme.
            _controls.Player.Move.performed += CheckUsedDevice;
            _controls.Player.Block.performed += OnBlockPerformed;
            _controls.Player.Block.canceled += OnBlockCanceled;
            _controls.Player.Pause.performed += OnPausePerformed;
        }

        private void OnDisable()
        {
            if (_controls != null)
            {
                _controls.Player.Move.performed -= CheckUsedDevice;
                _controls.Player.Block.performed -= OnBlockPerformed;
                _controls.Player.Block.canceled -= OnBlockCanceled;
                _controls.Player.Pause.performed -= OnPausePerformed;
                _controls.Disable();
                // Cleared here because no canceled callback arrives while the controls are
                // disabled, which would otherwise leave block stuck on.
                _blockPressed = false;
            }
        }

        private void OnDestroy()
        {
            _controls?.Dispose();
        }

        private void OnPausePerformed(InputAction.CallbackContext context)
        {
            OnPaused?.Invoke();
        }

        private void CheckUsedDevice(InputAction.CallbackContext context)
        {
            if (context.control?.device == null)
            {
                return;
            }

            bool isGamepad = context.control.device is Gamepad;

            // The mask is rewritten only when the device kind changes, and from then on only
            // bindings in the chosen group drive the actions.
            if (_isGamepad != isGamepad)
            {
                _isGamepad = isGamepad;
                _controls.bindingMask = InputBinding.MaskByGroup(_isGamepad
                    ? GamepadControlScheme
                    : KeyboardAndMouseControlScheme);
            }
        }

        private void OnBlockPerformed(InputAction.CallbackContext context)
        {
            _blockPressed = true;
        }

        private void OnBlockCanceled(InputAction.CallbackContext context)
        {
            _blockPressed = false;
        }

        /// <summary>
        /// Lets other code force the scheme, using the same early return and mask as the device
        /// check.
        /// </summary>
        public void SwitchControlScheme(bool onGamepad)
        {
            if (_isGamepad == onGamepad)
            {
                return;
            }

            _isGamepad = onGamepad;
            _controls.bindingMask = InputBinding.MaskByGroup(_isGamepad
                ? GamepadControlScheme
                : KeyboardAndMouseControlScheme);
        }
    }
}
