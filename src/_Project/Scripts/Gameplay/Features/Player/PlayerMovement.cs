/*
 * Moves a CharacterController from InputHandler input, using a different movement mode for each
 * body state that PartsController reports through SetBodyState. Update reads input, turns the
 * model toward the look direction (or rolls it when only the head remains), moves the camera
 * target and plays footsteps. FixedUpdate turns the target direction into a smoothed horizontal
 * velocity and moves the controller with gravity added. Nothing runs until Initialize marks the
 * component ready, which Awake does when an InputHandler is assigned in the inspector.
 * SetBodyState also resizes the capsule and swaps the head and zombie objects.
 */
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Player
{
    [RequireComponent(typeof(CharacterController))]
    public class PlayerMovement : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField] private Camera _playerCamera;
        [SerializeField] private Transform _playerModel;
        [SerializeField] private GameObject _headObject;
        [SerializeField] private GameObject _zombieObject;
        [SerializeField] private InputHandler _inputHandler;
        [SerializeField] private Transform _cameraTarget;

        [Header("Movement Settings")] [SerializeField] private float _acceleration = 12f;

        [SerializeField] private float _deceleration = 8f;
        [SerializeField] private float _threshold = 0.1f;
        [SerializeField] private float _rotationSpeed = 12f;
        [SerializeField] private float _cameraMaxOffset = 3f;
        [SerializeField] private float _cameraFollowSpeed = 8f;
        /// <summary>
        /// ApplySpeedTypeConfiguration uses its integer value directly as the base speed.
        /// </summary>
        [SerializeField] private SpeedType _currentSpeedType = SpeedType.Default;

        [Header("Hop & Roll Settings")] [SerializeField]
        private float _hopJumpForce = 5f;

        [SerializeField] private float _rollRotationSpeed = 300f;
        [SerializeField] private float _attackDuration = 2f;

        [Header("Footstep Audio")] [SerializeField]
        private string _walkSoundName = "PlayerWalk";

        [SerializeField] private float _footstepInterval = 0.432f;

        #endregion

        #region Private Fields

        /// <summary>
        /// Capsule sizes for each body state. HopCooldown and NoLegsRadius are also reused below as
        /// plain multipliers in the movement methods.
        /// </summary>
        private const float DefaultHeight = 3f;
        private const float DefaultRadius = 0.8f;
        private const float NoLegsHeight = 0.8f;
        private const float NoLegsRadius = 0.4f;
        private const float HeadOnlyHeight = 0f;
        private const float HeadOnlyRadius = 0.5f;
        private const float HopCooldown = 0.3f;

        /// <summary>
        /// Awake overwrites this through ApplySpeedTypeConfiguration, so the initial 6 is not what
        /// the running component uses.
        /// </summary>
        private float _speed = 6;
        private float _attackCooldownTimer;
        /// <summary>
        /// Horizontal movement stops while this timer counts down.
        /// </summary>
        private bool IsAttacking => _attackCooldownTimer > 0;

        private CharacterController _characterController;
        private Vector3 _targetMoveDirection;
        private Vector3 _currentMoveDirection;
        private Vector3 _velocity;
        private Plane _playerPlane;
        private bool _isInitialized;
        /// <summary>
        /// Squared once so input checks can compare sqrMagnitude without a square root; a threshold
        /// of 0.1 gives 0.01.
        /// </summary>
        private float _thresholdSqr;
        private Vector2 _lastMousePosition;
        private Vector3 _cachedLookDirection;
        private Vector3 _currentCameraOffset;
        private AudioSourceType _footstepAudioSourceType = AudioSourceType.EFFECTS;
        private AudioSystem _audioSystem;

        // State
        private bool _hasUpdates;
        private bool _hasRightLegs = true;
        private bool _hasLeftLegs = true;
        private bool _hasRightArms = true;
        private bool _hasLeftArms = true;
        private bool _isHeadOnly;
        private bool _isRunning;
        private bool _hopRequested;
        private float _footstepTimer;
        private int _stepCount;
        private bool _wasMoving;
        private float _hopCooldownTimer;

        #endregion

        #region Public Properties

        public float Speed => _speed;
        public SpeedType CurrentSpeedType => _currentSpeedType;
        public bool HasRightLegs => _hasRightLegs;
        public bool HasLeftLegs => _hasLeftLegs;
        public bool HasRightArms => _hasRightArms;
        public bool HasLeftArms => _hasLeftArms;
        public bool IsHeadOnly => _isHeadOnly;
        public bool HasUpdates => _hasUpdates;

        /// <summary>
        /// Divides by at least 0.1 so a zero speed cannot cause a division by zero. The result is
        /// not clamped, so it leaves 0..1 whenever a movement mode targets a speed other than
        /// _speed.
        /// </summary>
        public float CurrentSpeedNormalized =>
            _currentMoveDirection.magnitude / Mathf.Max(_speed, 0.1f);

        public bool IsRunning => _isRunning;

        #endregion

        #region Lifecycle

        private void Awake()
        {
            _characterController = GetComponent<CharacterController>();
            _audioSystem = FindAnyObjectByType<AudioSystem>();

            _thresholdSqr = _threshold * _threshold;
            // MakeRotation moves this plane to the player's position before each raycast.
            _playerPlane = new Plane(Vector3.up, Vector3.zero);

            if (_inputHandler != null)
            {
                Initialize(_inputHandler, true);
            }

            // Starts with the full zombie body shown and the head-only model hidden. This expects
            // _zombieObject to be assigned whenever _headObject is.
            if (_headObject != null)
            {
                _headObject.SetActive(false);
                _zombieObject.SetActive(true);
            }

            // A count of 0 forces the non-running branch, so the initial speed is the integer
            // value of the serialized speed type.
            ApplySpeedTypeConfiguration(0f);
        }

        /// <summary>
        /// Resets the smoothed movement and the vertical velocity so a re-initialized player starts
        /// at rest. Passing false stops both Update and FixedUpdate.
        /// </summary>
        public void Initialize(InputHandler inputHandler, bool isInitialized)
        {
            _inputHandler = inputHandler;
            _isInitialized = isInitialized;
            _currentMoveDirection = Vector3.zero;
            _velocity = Vector3.zero;
        }

        /// <summary>
        /// PartsController calls this after every body change; isHeadOnly is true when the body and
        /// all limbs are gone.
        /// </summary>
        public void SetBodyState(SpeedType type, bool hasRightLegs, bool hasLeftLegs, bool hasRightArms,
            bool hasLeftArms, bool isHeadOnly,
            float updatesCount)
        {
            _currentSpeedType = type;
            _hasRightLegs = hasRightLegs;
            _hasLeftLegs = hasLeftLegs;
            _hasRightArms = hasRightArms;
            _hasLeftArms = hasLeftArms;
            _isHeadOnly = isHeadOnly;

            if (_headObject != null)
            {
                _headObject.SetActive(isHeadOnly);
                _zombieObject.SetActive(!isHeadOnly);
            }

            ApplySpeedTypeConfiguration(updatesCount);
        }

        private void ApplySpeedTypeConfiguration(float updatesCount)
        {
            // With the Updates type and a non-zero count, speed scales linearly, e.g. a count of
            // 0.5 gives 5.
            if (_currentSpeedType == SpeedType.Updates && updatesCount != 0)
            {
                _isRunning = true;
                _speed = 10f * updatesCount;
            }
            else
            {
                _isRunning = false;
                _speed = (int)_currentSpeedType;
            }

            // Speed and running are set even if the controller has not been fetched yet (for
            // example, when called before Awake); only the capsule resize is skipped.
            if (_characterController == null) return;

            if (_isHeadOnly)
            {
                // Head only uses zero height, a 0.5 radius and a center at the origin.
                _characterController.height = HeadOnlyHeight;
                _characterController.radius = HeadOnlyRadius;
                _characterController.center = new Vector3(0f, HeadOnlyHeight, 0f);
                return;
            }

            bool hasAnyLegs = _hasLeftLegs || _hasRightLegs;

            if (!hasAnyLegs)
            {
                _characterController.height = NoLegsHeight;
                _characterController.radius = NoLegsRadius;
                // The center y equals half the 0.8 height, so the capsule bottom stays at the
                // transform origin. The full body does the same with a center of 1.5 for a height
                // of 3.
                _characterController.center = new Vector3(0f, NoLegsRadius, 0f);
                return;
            }

            _characterController.height = DefaultHeight;
            _characterController.radius = DefaultRadius;
            _characterController.center = new Vector3(0f, DefaultHeight / 2, 0f);
        }

        #endregion

        #region Update & FixedUpdate

        /// <summary>
        /// Timers count down by frame time and input is read here, while FixedUpdate integrates
        /// movement from the values this leaves behind.
        /// </summary>
        private void Update()
        {
            if (!_isInitialized) return;
            
            if (_attackCooldownTimer > 0)
                _attackCooldownTimer -= Time.deltaTime;

            if (_hopCooldownTimer > 0)
                _hopCooldownTimer -= Time.deltaTime;

            ReadMovementInput();
            if (_isHeadOnly)
            {
                RollHeadVisuals();
            }
            else
            {
                MakeRotation();
            }

            UpdateCameraTargetPosition();
            UpdateFootstepAudio();
        }

        private void FixedUpdate()
        {
            if (!_isInitialized) return;

            ApplyMovementCalculation();
            UpdatePhysics();
        }

        private void ReadMovementInput()
        {
            // Each frame that AttackState is true without BlockState restarts the timer at
            // _attackDuration, so the attack lasts that long after the last such frame.
            if (_inputHandler.AttackState && !_inputHandler.BlockState)
                _attackCooldownTimer = _attackDuration;

            // Block counts only when no attack is running.
            bool isNewBlocking = _inputHandler.BlockState && !IsAttacking;

            if (IsAttacking || isNewBlocking)
            {
                _targetMoveDirection = Vector3.zero;
                return;
            }

            Vector2 input = _inputHandler.MoveInput;

            if (input.sqrMagnitude <= _thresholdSqr)
            {
                _targetMoveDirection = Vector3.zero;
                return;
            }

            // Input longer than 1 is scaled down to length 1 so diagonals are not faster; shorter
            // input keeps its length, which preserves partial stick tilt.
            if (input.sqrMagnitude > 1f)
                input.Normalize();

            // Input y maps to world z, so movement stays on the horizontal plane.
            _targetMoveDirection.x = input.x;
            _targetMoveDirection.y = 0f;
            _targetMoveDirection.z = input.y;

            bool hasAnyArms = _hasRightArms || _hasLeftArms;
            bool hasAnyLegs = _hasRightLegs || _hasLeftLegs;

            // A hop is requested only when the player has a body but no arms or legs and is
            // grounded; ApplyHopMovement clears the request when it jumps.
            if (!hasAnyArms && !hasAnyLegs && _characterController.isGrounded && !_isHeadOnly)
                _hopRequested = true;
        }

        private void ApplyMovementCalculation()
        {
            // Uses a plain lerp factor of _deceleration times the step, e.g. 8 x 0.02 = 0.16 per
            // step with a 0.02 s fixed step.
            if (IsAttacking || _inputHandler.BlockState)
            {
                _currentMoveDirection = Vector3.Lerp(_currentMoveDirection, Vector3.zero,
                    _deceleration * Time.fixedDeltaTime);
                return;
            }

            bool hasAnyArms = _hasRightArms || _hasLeftArms;
            bool hasAnyLegs = _hasRightLegs || _hasLeftLegs;

            // Modes are checked in this order: head only rolls, no arms and no legs hops, arms
            // without legs crawls, one leg limps, and anything else moves normally.
            if (_isHeadOnly)
            {
                ApplyRollMovement();
                return;
            }

            if (!hasAnyLegs && !hasAnyArms)
            {
                ApplyHopMovement();
                return;
            }

            if (!hasAnyLegs && hasAnyArms)
            {
                ApplyCrawlMovement();
                return;
            }

            // Unreachable in practice: hasAnyLegs already means at least one leg, so both flags
            // can never be false.
            if (hasAnyLegs && !_hasRightLegs && !_hasLeftLegs)
            {
                ApplyNoLegsMovement();
                return;
            }

            if (hasAnyLegs && _hasRightLegs != _hasLeftLegs)
            {
                ApplyOneLegMovement();
                return;
            }

            ApplyNormalMovement();
        }

        private void ApplyNormalMovement()
        {
            // The factor 1 - exp(-accel x step) keeps the smoothing independent of step length.
            // With acceleration 12 and a 0.02 s step, it moves about 21% of the way to the target
            // each step. Deceleration applies once input stops.
            float accel = _targetMoveDirection.sqrMagnitude > 0.001f ? _acceleration : _deceleration;
            _currentMoveDirection = Vector3.Lerp(_currentMoveDirection, _targetMoveDirection * _speed,
                1 - Mathf.Exp(-accel * Time.fixedDeltaTime));
        }

        private void ApplyOneLegMovement()
        {
            // Uses the OneLeg enum value as the speed instead of _speed, with 70% of the
            // acceleration.
            float targetSpeed = (int)SpeedType.OneLeg;
            float accel = _targetMoveDirection.sqrMagnitude > 0.001f ? _acceleration * 0.7f : _deceleration;
            Vector3 target = _targetMoveDirection * targetSpeed;
            _currentMoveDirection = Vector3.Lerp(_currentMoveDirection, target, 1 - Mathf.Exp(-accel * Time.fixedDeltaTime));
        }

        private void ApplyNoLegsMovement()
        {
            float targetSpeed = (int)SpeedType.NoLegs;
            // NoLegsRadius (0.4) serves only as an acceleration factor here, giving 12 x 0.4 = 4.8
            // with the default acceleration.
            float accel = _targetMoveDirection.sqrMagnitude > 0.001f ? _acceleration * NoLegsRadius : _deceleration;
            Vector3 target = _targetMoveDirection * targetSpeed;
            _currentMoveDirection = Vector3.Lerp(_currentMoveDirection, target,
                1 - Mathf.Exp(-accel * Time.fixedDeltaTime));
        }

        private void ApplyCrawlMovement()
        {
            float speed = (int)SpeedType.Crawl;
            // HopCooldown (0.3) serves only as an acceleration factor here, giving 12 x 0.3 = 3.6
            // with the default acceleration.
            float accel = _targetMoveDirection.sqrMagnitude > 0.001f ? _acceleration * HopCooldown : _deceleration;
            Vector3 target = _targetMoveDirection * speed;
            _currentMoveDirection = Vector3.Lerp(_currentMoveDirection, target,
                1 - Mathf.Exp(-accel * Time.fixedDeltaTime));
        }

        private void ApplyHopMovement()
        {
            const float hopSpeed = (int)SpeedType.Hop;

            // A jump sets the vertical velocity and the full hop speed at once, then blocks new
            // jumps for 0.3 s.
            if (_hopRequested && _characterController.isGrounded && _hopCooldownTimer <= 0f)
            {
                _velocity.y = _hopJumpForce;
                _currentMoveDirection = _targetMoveDirection * hopSpeed;
                _hopRequested = false;
                _hopCooldownTimer = HopCooldown;
                return;
            }

            if (_characterController.isGrounded)
            {
                // On the ground between hops, the player creeps at 0.3 of the hop speed, using a
                // plain lerp factor of acceleration times step (0.24 at 12 and 0.02 s).
                Vector3 target = _targetMoveDirection * hopSpeed * HopCooldown;
                _currentMoveDirection = Vector3.Lerp(_currentMoveDirection, target,
                    _acceleration * Time.fixedDeltaTime);
            }
            else
            {
                // In the air, horizontal speed is set outright to 0.2 of the hop speed, with no
                // smoothing.
                _currentMoveDirection = _targetMoveDirection * hopSpeed * 0.2f;
            }
        }

        private void ApplyRollMovement()
        {
            float rollSpeed = (int)SpeedType.Roll;
            // Rolls at the Roll enum value with 60% of the acceleration.
            float accel = _targetMoveDirection.sqrMagnitude > 0.001f ? _acceleration * 0.6f : _deceleration;
            Vector3 target = _targetMoveDirection * rollSpeed;
            _currentMoveDirection =
                Vector3.Lerp(_currentMoveDirection, target, 1 - Mathf.Exp(-accel * Time.fixedDeltaTime));
        }

        private void MakeRotation()
        {
            Vector2 lookInput = _inputHandler.LookInput;

            // A gamepad stick supplies the look direction directly; a centered stick leaves it
            // near zero, so ApplyRotation keeps the current rotation.
            if (_inputHandler.IsGamepad)
            {
                _cachedLookDirection.x = lookInput.x;
                _cachedLookDirection.y = 0;
                _cachedLookDirection.z = lookInput.y;
                ApplyRotation(_cachedLookDirection);
                return;
            }

            // The mouse ray is recast only when the cursor moves; otherwise the cached direction
            // is reused.
            if (lookInput != _lastMousePosition)
            {
                _lastMousePosition = lookInput;
                Ray ray = _playerCamera.ScreenPointToRay(lookInput);
                _playerPlane.SetNormalAndPosition(Vector3.up, transform.position);

                if (_playerPlane.Raycast(ray, out float distance))
                {
                    Vector3 target = ray.GetPoint(distance) - transform.position;
                    target.y = 0;
                    // Caps the direction at 50 units (2500 is 50 squared), which also bounds the
                    // mouse camera offset below.
                    if (target.sqrMagnitude > 2500f) target = target.normalized * 50f;
                    _cachedLookDirection = target;
                }
            }

            ApplyRotation(_cachedLookDirection);
        }

        private void ApplyRotation(Vector3 lookDirection)
        {
            // Update already sends head-only frames to RollHeadVisuals; this guard also keeps the
            // model from turning if this is reached in that state.
            if (_isHeadOnly) return;

            if (lookDirection.sqrMagnitude > 0.001f)
            {
                var targetRotation = Quaternion.LookRotation(lookDirection);
                _playerModel.rotation = Quaternion.Lerp(
                    _playerModel.rotation,
                    targetRotation,
                    1f - Mathf.Exp(-_rotationSpeed * Time.deltaTime)
                );
            }
        }

        private void RollHeadVisuals()
        {
            // Skips motion slower than 0.1. The angle per frame is _rollRotationSpeed scaled by
            // the speed ratio, e.g. 300 degrees per second at full _speed with the default
            // setting.
            if (_currentMoveDirection.sqrMagnitude > 0.01f)
            {
                // The cross product of up and the motion direction is a horizontal axis
                // perpendicular to the motion, so rotating around it rolls the model forward like
                // a ball.
                Vector3 rollAxis = Vector3.Cross(Vector3.up, _currentMoveDirection.normalized);

                // Скорость вращения зависит от текущей скорости движения
                float rollSpeed = _rollRotationSpeed * (_currentMoveDirection.magnitude / Mathf.Max(_speed, 0.1f)) *
                                  Time.deltaTime;

                // Вращаем только модель, не поворачивая всю голову
                _playerModel.Rotate(rollAxis, rollSpeed, Space.World);
            }
        }

        private void UpdateCameraTargetPosition()
        {
            if (_cameraTarget == null) return;

            Vector3 offsetTarget = Vector3.zero;

            // With a gamepad, the offset points along the look direction and scales with stick
            // tilt, up to _cameraMaxOffset.
            if (_inputHandler.IsGamepad)
            {
                offsetTarget = _cachedLookDirection.normalized * _cameraMaxOffset *
                               _inputHandler.LookInput.magnitude;
            }
            else
            {
                // With a mouse, the offset is half the distance to the cursor, capped at
                // _cameraMaxOffset. For example, a point 4 units away gives 2 and one 10 units
                // away gives 3 with the default cap.
                offsetTarget = Vector3.ClampMagnitude(_cachedLookDirection * 0.5f, _cameraMaxOffset);
            }

            _currentCameraOffset = Vector3.Lerp(
                _currentCameraOffset,
                offsetTarget,
                1 - Mathf.Exp(-_cameraFollowSpeed * Time.deltaTime)
            );

            // The offset is smoothed independently of frame rate and then added to the player's
            // position.
            _cameraTarget.position = transform.position + _currentCameraOffset;
        }

        private void UpdatePhysics()
        {
            // While grounded, a small constant downward speed keeps the controller pressed to the
            // ground; otherwise gravity accumulates each step.
            if (_characterController.isGrounded && _velocity.y < 0)
            {
                _velocity.y = -2f;
            }
            else
            {
                _velocity.y += Physics.gravity.y * Time.fixedDeltaTime;
            }

            // While attacking or blocking, only vertical velocity is applied, so the player stops
            // moving sideways but still falls.
            if (IsAttacking || _inputHandler.BlockState)
            {
                _characterController.Move(_velocity * Time.fixedDeltaTime);
                return;
            }

            // Horizontal and vertical velocity are combined into one Move call per physics step.
            Vector3 finalMotion = (_currentMoveDirection + _velocity) * Time.fixedDeltaTime;
            _characterController.Move(finalMotion);
        }

        private void UpdateFootstepAudio()
        {
            // No footsteps play with only the head left or with both legs gone.
            if (_audioSystem == null || _characterController == null || _isHeadOnly) return;
            if (!_hasRightLegs && !_hasLeftLegs) return;

            bool isMoving = _currentMoveDirection.magnitude > 0.1f && _characterController.isGrounded;
            float moveSpeedNormalized = _currentMoveDirection.magnitude / Mathf.Max(_speed, 0.1f);

            // Being airborne, attacking or blocking resets the timer, so the first step afterwards
            // waits a full interval.
            if (IsAttacking || _inputHandler.BlockState || !_characterController.isGrounded)
            {
                _footstepTimer = 0f;
                _wasMoving = false;
                return;
            }

            int stepsPerCycle = GetStepsPerCycle();

            if (isMoving && stepsPerCycle > 0)
            {
                // The interval grows as speed drops, with HopCooldown reused as the floor (0.3): at
                // full speed steps come every 0.432 s, and at 0.3 of it or less every 1.44 s.
                float adjustedInterval = _footstepInterval / Mathf.Max(moveSpeedNormalized, HopCooldown);

                _footstepTimer += Time.deltaTime;
                if (_footstepTimer >= adjustedInterval)
                {
                    PlayFootstepSound();
                    _footstepTimer = 0f;
                    // Drives the left/right alternation in PlayFootstepSound.
                    _stepCount++;
                }

                _wasMoving = true;
            }
            else if (_wasMoving)
            {
                // Stopping resets the timer, so walking again waits a full interval before the
                // first step.
                _footstepTimer = 0f;
                _wasMoving = false;
            }
        }

        /// <summary>
        /// Maps the number of present legs to footsteps per cycle; head only gives 0 whatever the
        /// leg flags say.
        /// </summary>
        private int GetStepsPerCycle()
        {
            if (_isHeadOnly) return 0;
            int legCount = (_hasLeftLegs ? 1 : 0) + (_hasRightLegs ? 1 : 0);
            return legCount switch
            {
                2 => 2,
                1 => 1,
                0 => 0,
                _ => 2
            };
        }

        private void PlayFootstepSound()
        {
            if (_audioSystem == null || _isHeadOnly) return;

            int stepsPerCycle = GetStepsPerCycle();

            if (stepsPerCycle == 2 && _audioSystem != null)
            {
                // Even step counts play the _L variant and odd ones the _R variant, e.g.
                // PlayerWalk_L then PlayerWalk_R with the default name.
                bool isLeftFoot = (_stepCount % 2) == 0;
                string soundName = isLeftFoot ? _walkSoundName + "_L" : _walkSoundName + "_R";

                var clip = GetAudioClipByName(soundName);
                if (clip == null)
                {
                    // Fallback to original sound if variants not available
                    _audioSystem.Play(_walkSoundName, _footstepAudioSourceType, true);
                }
                else
                {
                    _audioSystem.Play(soundName, _footstepAudioSourceType, true);
                }
            }
            else
            {
                // With one leg, every step plays the base sound.
                _audioSystem.Play(_walkSoundName, _footstepAudioSourceType, true);
            }
        }

        private AudioClip GetAudioClipByName(string name)
        {
            if (_audioSystem == null) return null;

            return _audioSystem.GetAudioClipByName(name);
        }

        #endregion
    }
}
