/*
 * Copies movement and combat state into Animator parameters in LateUpdate, after this frame's
 * Update calls have run, so the animator sees the latest values. PlayerMovement and PlayerCombat
 * are fetched from the same GameObject.
 */
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Player
{
    public class PlayerAnimations : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField] private Animator _animator;

        #endregion

        #region Constants for Animator Parameters

        /// <summary>
        /// Only Speed uses a cached hash; the bool parameters are set by name, and Unity hashes the
        /// name on each call.
        /// </summary>
        private static readonly int SpeedHash = Animator.StringToHash("Speed");
        private static readonly string IsBlockName = "IsBlock";
        private static readonly string IsAttackName = "IsAttack";
        private static readonly string IsRunningName = "IsRunning";
        private static readonly string IsRightName = "IsRight";
        private static readonly string IsLeftName = "IsLeft";

        #endregion
        
        #region Private Fields

        private PlayerMovement _playerMovement;
        private PlayerCombat _playerCombat;

        #endregion

        #region Lifecycle

        private void Awake()
        {
            _playerMovement = GetComponent<PlayerMovement>();
            _playerCombat = GetComponent<PlayerCombat>();
        }

        private void LateUpdate()
        {
            UpdateAnimations();
        }

        private void UpdateAnimations()
        {
            // Анимация основана на нормализованной скорости (0..1)
            _animator.SetFloat(SpeedHash, _playerMovement.CurrentSpeedNormalized);
            // IsRunning is true only under SpeedType.Updates with a non-zero updates count, as set
            // in PlayerMovement.
            _animator.SetBool(IsRunningName, _playerMovement.IsRunning);
            _animator.SetBool(IsBlockName, _playerCombat.IsBlocking);
            _animator.SetBool(IsAttackName, _playerCombat.IsAttack);
            // IsLeft and IsRight are true when the matching leg is missing, not when it is
            // present.
            _animator.SetBool(IsLeftName, !_playerMovement.HasLeftLegs);
            _animator.SetBool(IsRightName, !_playerMovement.HasRightLegs);
        }

        #endregion
    }
}
