/*
 * Runs the player's melee attack and block each frame, with the available moves depending on which
 * limbs PlayerMovement reports. An attack starts only on attack input while off cooldown and not
 * blocking. It then plays a sound, schedules the weapon trail, sets the next allowed attack time
 * and animates the reload bar. Damage lands once, 0.1 seconds into the attack, as a weapon swing,
 * a bite or a headbutt depending on limbs, and a per-attack hit set keeps any collider from being
 * damaged twice. The block flag is not used here to reduce damage; other code calls
 * GetIncomingDamageMultiplier, which turns it into a multiplier based on the attacker's direction.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts.Gameplay.Features.Player
{
    public class PlayerCombat : MonoBehaviour
    {
        [SerializeField] private Transform _attackPoint;
        [SerializeField] private TrailRenderer _trailRenderer;
        [SerializeField] private LayerMask _enemyLayers;
        [SerializeField] private Image _reloadAmount;
        [SerializeField] private float _attackRange = 0.5f;
        [SerializeField] private int _attackDamage = 20;
        [SerializeField] private int _biteDamage = 10;
        [SerializeField] private int _headbuttDamage = 15;
        /// <summary>
        /// Attacks per second, and it must be above zero: the cooldown is 1 / _attackRate, so 1
        /// gives 1 s and 2 gives 0.5 s.
        /// </summary>
        [SerializeField] private float _attackRate = 1f;
        [SerializeField] private Color _normalColor = Color.gray;
        [SerializeField] private Color _readyColor = Color.green;
        /// <summary>
        /// Full width of the blocking cone in degrees, split evenly to each side of forward: 120
        /// covers attackers within 60 degrees of facing.
        /// </summary>
        [Range(0f, 180f)] [SerializeField] private float _blockAngle = 120f;
        /// <summary>
        /// Returned instead of 1 for a hit that lands inside the blocking cone.
        /// </summary>
        [Range(0f, 1f)] [SerializeField] private float _blockDamageMultiplier = 0.2f;
        [SerializeField] private float _trailDuration = 0.2f;
        [SerializeField] private float _knockbackForce = 3f;
        [SerializeField] private float _attackDuration = 0.5f;
        [SerializeField] private float _biteRange = 0.8f;

        public bool IsBlocking => _isBlocking;
        /// <summary>
        /// Set when an attack starts and cleared when its window ends, and also forced false on
        /// every frame spent in cooldown.
        /// </summary>
        public bool IsAttack => _isAttack;
        /// <summary>
        /// Changes only the weapon damage, not bite or headbutt damage, and a negative amount
        /// lowers it.
        /// </summary>
        public void ChangeAttackDamage(int amount) => _attackDamage += amount;

        /// <summary>
        /// Colliders already damaged by the current attack. It is cleared when an attack starts and
        /// when it ends.
        /// </summary>
        private HashSet<Collider> _hitEnemies = new HashSet<Collider>();
        private InputHandler _inputHandler;
        private float _nextAttackTime = 0f;
        private bool _isBlocking = false;
        private bool _isAttack = false;
        private Tween _cooldownTween;
        private Tween _trailTween;
        private AudioSystem _audioSystem;
        /// <summary>
        /// Drives the attack window timer in Update, while _isAttack is the publicly exposed flag.
        /// </summary>
        private bool _isAttacking = false;
        private PlayerMovement _playerMovement;
        private bool _isLyingDown = false;
        private bool _hasNoLimbs = false;
        private bool _hasAppliedDamage = false;
        private float _attackTimer = 0f;

        private void Awake()
        {
            _inputHandler = FindAnyObjectByType<InputHandler>();
            _audioSystem = FindAnyObjectByType<AudioSystem>();
            _playerMovement = GetComponent<PlayerMovement>();
        }

        private void Start()
        {
            if (_reloadAmount != null)
            {
                _reloadAmount.fillAmount = 1f;
                _reloadAmount.color = _readyColor;
            }

            if (_trailRenderer != null)
            {
                _trailRenderer.enabled = false;
            }
        }

        private void Update()
        {
            // Lying down means having arms but no legs, and having no limbs means all four limb
            // flags are false.
            bool hasLegs = _playerMovement.HasLeftLegs || _playerMovement.HasRightLegs;
            bool hasArms = _playerMovement.HasLeftArms || _playerMovement.HasRightArms;
            _isLyingDown = (!hasLegs && hasArms);
            _hasNoLimbs = !_playerMovement.HasLeftArms && !_playerMovement.HasRightArms &&
                          !_playerMovement.HasLeftLegs && !_playerMovement.HasRightLegs;

            // Blocking needs the right arm, an upright body and more than a head, and losing any
            // of these mid-block ends the block.
            if (_playerMovement.HasRightArms && !_isLyingDown && !_playerMovement.IsHeadOnly && !_hasNoLimbs)
            {
                HandleBlock();
            }
            else if (_isBlocking)
            {
                StopBlock();
            }

            if (_playerMovement.HasLeftArms ||
                _playerMovement.HasRightArms ||
                _playerMovement.IsHeadOnly ||
                _hasNoLimbs || !hasArms)
            {
                HandleAttack();
            }

            // Damage is applied once, in the first frame where the timer reaches 0.1 s, and the
            // window closes at _attackDuration. With 0.5 s both happen in separate frames; if the
            // duration were 0.1 s or less, damage would be applied and then reset in the same
            // frame.
            if (_isAttacking)
            {
                _attackTimer += Time.deltaTime;

                if (!_hasAppliedDamage && _attackTimer >= 0.1f)
                {
                    ApplyDamageToEnemies();
                    _hasAppliedDamage = true;
                }

                if (_attackTimer >= _attackDuration)
                {
                    _isAttacking = false;
                    _isAttack = false;
                    _hitEnemies.Clear();
                    _hasAppliedDamage = false;
                    _attackTimer = 0f;
                }
            }
        }

        private void HandleAttack()
        {
            // While cooling down, the public attack flag is cleared on every frame and input is
            // ignored.
            if (Time.time < _nextAttackTime)
            {
                _isAttack = false;
                return;
            }

            // Input cannot start an attack while blocking or while the previous attack window is
            // still open.
            if (_inputHandler.AttackState && !_isBlocking && !_isAttacking)
            {
                _isAttack = true;
                _isAttacking = true;
                _hitEnemies.Clear();
                _hasAppliedDamage = false;
                _attackTimer = 0f;

                _audioSystem?.Play("PlayerAttack", AudioSourceType.EFFECTS, true);

                StartAttack();

                float cooldownTime = 1f / _attackRate;
                _nextAttackTime = Time.time + cooldownTime;
                StartCooldownVisual(cooldownTime);
            }
        }

        private void StartCooldownVisual(float duration)
        {
            if (_reloadAmount == null)
            {
                return;
            }

            // The previous fill tween is killed so that two tweens do not fight over fillAmount.
            _cooldownTween?.Kill();

            // The bar empties at once, refills linearly over the cooldown, and fades to the ready
            // colour only when the fill completes.
            _reloadAmount.fillAmount = 0f;
            _reloadAmount.DOColor(_normalColor, 0.2f);

            _cooldownTween = _reloadAmount
                .DOFillAmount(1f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    _reloadAmount.DOColor(_readyColor, 0.2f);
                });
        }

        private void HandleBlock()
        {
            bool blockInput = _inputHandler.BlockState;

            if (blockInput && !_isBlocking)
            {
                StartBlock();
            }
            else if (!blockInput && _isBlocking)
            {
                StopBlock();
            }
        }

        private void StartAttack()
        {
            _trailTween?.Kill();

            // The trail appears 0.3 s into the attack. SetUpdate(true) runs the delay
            // independently of Time.timeScale.
            _trailTween = DOVirtual.DelayedCall(0.3f, () =>
                {
                    EnableTrailWithClear();
                })
                .SetUpdate(true);
        }

        private void ApplyDamageToEnemies()
        {
            // Head-only is checked first and takes priority. It uses a headbutt sphere cast of
            // range 2 from 0.3 above the pivot. Having no arms gives a bite cast from 0.5 above.
            // Otherwise the weapon's overlap sphere at the attack point is used.
            int currentDamage = _attackDamage;
            bool useSphereCast = false;
            float currentRange = _attackRange;
            Vector3 attackPos = _attackPoint.position;

            if (_playerMovement.IsHeadOnly)
            {
                currentDamage = _headbuttDamage;
                currentRange = 2f;
                useSphereCast = true;
                attackPos = transform.position + Vector3.up * 0.3f;
            }
            else if (_hasNoLimbs || (!_playerMovement.HasLeftArms && !_playerMovement.HasRightArms))
            {
                currentDamage = _biteDamage;
                useSphereCast = true;
                currentRange = _biteRange;
                attackPos = transform.position + Vector3.up * 0.5f;
            }

            if (useSphereCast)
            {
                ApplyDamageWithSphereCast(attackPos, currentRange, currentDamage);
            }
            else
            {
                ApplyDamageWithOverlapSphere(currentDamage);
            }
        }

        private void ApplyDamageWithOverlapSphere(int damage)
        {
            // The buffer holds 20 colliders, so any overlaps beyond that count are dropped.
            Collider[] hitEnemies = new Collider[20];
            int hitCount = Physics.OverlapSphereNonAlloc(_attackPoint.position, _attackRange, hitEnemies, _enemyLayers);

            // Skips the collider on the attack point itself, if it has one.
            Collider selfCollider = _attackPoint.GetComponent<Collider>();

            for (int i = 0; i < hitCount; i++)
            {
                Collider enemy = hitEnemies[i];

                if (enemy == selfCollider)
                {
                    continue;
                }

                if (_hitEnemies.Contains(enemy))
                {
                    continue;
                }

                _hitEnemies.Add(enemy);
                ApplyDamageToTarget(enemy, damage);
            }
        }

        private void ApplyDamageWithSphereCast(Vector3 origin, float range, int damage)
        {
            // Sweeps a sphere of radius 0.5 along the player's forward direction for the given
            // range, keeping every collider on the enemy layers.
            RaycastHit[] hits = Physics.SphereCastAll(origin, 0.5f, transform.forward, range, _enemyLayers);

            foreach (var hit in hits)
            {
                Collider enemy = hit.collider;

                if (_hitEnemies.Contains(enemy))
                {
                    continue;
                }

                _hitEnemies.Add(enemy);
                ApplyDamageToTarget(enemy, damage);
            }
        }

        private void ApplyDamageToTarget(Collider enemy, int damage)
        {
            // Each component is checked separately, so one collider can be knocked back, damaged
            // and broken in the same hit.
            if (enemy.TryGetComponent<EnemyMovement>(out var enemyMovement))
            {
                enemyMovement.ApplyHitEffects(transform.position, _knockbackForce, 0.2f, 0.15f);
            }

            if (enemy.TryGetComponent<Features.Health.Health>(out var healthComponent))
            {
                // Damage is passed in negated and applied after a 0.5 s delay.
                healthComponent.ChangeHealthWithDelay(-damage, 0.5f);
            }

            if (enemy.TryGetComponent<Features.Props.Prop>(out var prop))
            {
                prop.TakeDamage();
            }
        }

        private void EnableTrailWithClear()
        {
            if (_trailRenderer == null)
            {
                return;
            }

            _trailRenderer.Clear();
            _trailRenderer.enabled = true;

            // The hide call replaces the stored tween, so a new attack or OnDestroy kills the
            // pending hide rather than the finished delay.
            _trailTween = DOVirtual.DelayedCall(_trailDuration, () =>
                {
                    _trailRenderer.enabled = false;
                })
                .SetUpdate(true);
        }

        private void StartBlock()
        {
            _isBlocking = true;
        }

        private void StopBlock()
        {
            _isBlocking = false;
        }

        /// <summary>
        /// Returns 1 unless the player is blocking upright with limbs. Otherwise it compares the
        /// player's facing with the direction to the attacker on the ground plane. With a 120
        /// degree cone, an attacker 45 degrees off forward gets 0.2 (45 ≤ 60), and one at 90
        /// degrees gets 1.
        /// </summary>
        public float GetIncomingDamageMultiplier(Vector3 attackerPosition)
        {
            if (!_isBlocking || _isLyingDown || _playerMovement.IsHeadOnly || _hasNoLimbs)
            {
                return 1f;
            }

            // Zeroing y means height differences between player and attacker do not change the
            // angle.
            Vector3 playerPos = new Vector3(transform.position.x, 0, transform.position.z);
            Vector3 attackerPos = new Vector3(attackerPosition.x, 0, attackerPosition.z);
            Vector3 directionToAttacker = (attackerPos - playerPos).normalized;
            Vector3 playerForward = new Vector3(transform.forward.x, 0, transform.forward.z).normalized;

            float angle = Vector3.Angle(playerForward, directionToAttacker);

            return angle <= _blockAngle / 2f ? _blockDamageMultiplier : 1f;
        }

        private void OnDestroy()
        {
            // Killing both tweens stops their callbacks from touching the image or trail after
            // this component is gone.
            _cooldownTween?.Kill();
            _trailTween?.Kill();
        }
    }
}
