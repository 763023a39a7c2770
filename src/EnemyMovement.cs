/*
 * Controls an enemy walking on a NavMeshAgent: it spots the player within a view cone, pauses on
 * first sight, then chases, attacks within reach, or wanders to random nav mesh points. Update
 * ticks the attack cooldown, then runs movement, animator and audio from shared state flags; a
 * knockback flag freezes movement and audio. Attacks are delayed with Invoke and resolved by an
 * overlap sphere. ApplyHitEffects cancels any pending attack and starts a coroutine that pushes
 * the enemy away and flashes it white.
 */
using System.Collections;
using _Project.Scripts.Gameplay.Features.Player;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class EnemyMovement : MonoBehaviour
{
    /// <summary>
    /// Whatever is assigned is replaced in Start by the player's transform; with no player found it
    /// stays null, sight never succeeds and the enemy only patrols.
    /// </summary>
    [SerializeField] private Transform _target;
    [SerializeField] private LayerMask _targetMask;
    [SerializeField] private LayerMask _obstacleMask;
    [SerializeField] private float _viewRadius = 10f;
    /// <summary>
    /// Full width of the view cone; FindTarget compares against half of it.
    /// </summary>
    [Range(0, 360)] [SerializeField] private float _viewAngle = 90f;
    [SerializeField] private float _stoppingDistanceToPlayer = 2f;
    [SerializeField] private float _patrolRadius = 20f;
    [SerializeField] private float _detectionDuration = 1.5f;
    [SerializeField] private Animator _animator;
    [SerializeField] private Transform _attackPoint;
    [SerializeField] private LayerMask _playerLayers;
    [SerializeField] private float _attackRange = 1f;
    [SerializeField] private int _attackDamage = 10;
    [SerializeField] private float _attackCooldown = 2f;
    [SerializeField] private float _damageDelay = 0.5f;
    [SerializeField] private GameObject _effectSpawn;
    [SerializeField] private Transform _effectsPoint;

    /// <summary>
    /// Prepended to each sound name, so with the default value "Walk" plays as "SkeletonWalk".
    /// </summary>
    [SerializeField] private string _audioSuffix = "Skeleton";
    private const string NameWalkAudio = "Walk";
    private const string NameDetectAudio = "Detect";
    private const string NameAttackAudio = "Attack";

    private NavMeshAgent _agent;
    private AudioSystem _audioSystem;
    /// <summary>
    /// Current and previous sight; their difference marks the frame the player is first seen.
    /// </summary>
    private bool _canSeeTarget;
    private bool _wasSeeingTarget;
    private bool _isDetectionPause;
    /// <summary>
    /// Remaining time of the detection pause, counted down in Movement.
    /// </summary>
    private float _detectionTimer;
    private bool _isAttacking;
    /// <summary>
    /// Counts down every frame, even while knocked back or paused; an attack may start only when it
    /// is at or below zero.
    /// </summary>
    private float _attackCooldownTimer;
    private bool _isBeingKnockedBack;
    private MaterialPropertyBlock _propBlock;
    private Tween _knockbackTween;
    private Tween _flashTween;
    private Coroutine _knockbackCoroutine;
    
    /// <summary>
    /// Last frame's audio states, so a sound plays only on the frame a state turns on.
    /// </summary>
    private bool _wasWalking;
    private bool _wasDetecting;
    private bool _wasAttacking;

    private void Awake()
    {
        _propBlock = new MaterialPropertyBlock();
        _audioSystem = FindAnyObjectByType<AudioSystem>();
    }

    private void Start()
    {
        // The agent is fetched here rather than in Awake, so Update and ApplyHitEffects need Start
        // to have run first.
        _agent = GetComponent<NavMeshAgent>();
        _target = FindAnyObjectByType<PlayerMovement>()?.transform;
        Instantiate(_effectSpawn, _effectsPoint.position, Quaternion.identity);
    }

    private void Update()
    {
        if (_attackCooldownTimer > 0)
        {
            _attackCooldownTimer -= Time.deltaTime;
        }

        // While being knocked back only the animator runs, which forces Speed to 0; movement and
        // audio wait.
        if (_isBeingKnockedBack)
        {
            UpdateAnimator();
            return;
        }

        Movement();
        UpdateAnimator();
        UpdateAudio();
    }

    public void ApplyHitEffects(Vector3 attackerPosition, float knockbackForce, float knockbackDuration = 0.2f, float flashDuration = 0.15f)
    {
        // A hit cancels a pending attack, including its delayed damage, but leaves the cooldown
        // running, so the next attack still waits for the remainder.
        _isBeingKnockedBack = true;
        _isAttacking = false;
        CancelInvoke("ExecuteDamage");

        // The path is cleared only for an enabled agent on the nav mesh, where ResetPath is valid.
        if (_agent.enabled && _agent.isOnNavMesh)
        {
            _agent.ResetPath();
        }

        _knockbackTween?.Kill();
        _flashTween?.Kill();

        // A new hit restarts the wait, so only the latest hit's knockback is applied and the flag
        // stays set until that one finishes.
        if (_knockbackCoroutine != null)
            StopCoroutine(_knockbackCoroutine);
        _knockbackCoroutine = StartCoroutine(DelayedKnockback(attackerPosition, knockbackForce, knockbackDuration, flashDuration));
    }

    private IEnumerator DelayedKnockback(Vector3 attackerPosition, float knockbackForce, float knockbackDuration,
        float flashDuration)
    {
        // The enemy stands frozen for half a second before the push and the flash start.
        yield return new WaitForSeconds(0.5f);

        Vector3 startPosition = transform.position;
        // Heights are dropped so the push is horizontal. Example: enemy at (2,0,0), attacker at
        // (0,5,0), force 3 gives direction (1,0,0) and end point (5,0,0); if both share x and z,
        // the direction is zero and the enemy stays put.
        Vector3 startXZ = new Vector3(startPosition.x, 0, startPosition.z);
        Vector3 attackerXZ = new Vector3(attackerPosition.x, 0, attackerPosition.z);
        Vector3 knockbackDirection = (startXZ - attackerXZ).normalized;
        Vector3 finalPosition = startPosition + knockbackDirection * knockbackForce;

        // Each step warps the agent rather than setting the transform, so the agent's own position
        // follows; with the agent off, the tween still runs and still clears the flag at the end.
        _knockbackTween = DOVirtual.Vector3(startPosition, finalPosition, knockbackDuration, (currentPosition) =>
        {
            if (_agent.enabled && _agent.isOnNavMesh)
            {
                _agent.Warp(currentPosition);
            }
        })
        .SetEase(Ease.OutCubic)
        .OnComplete(() => _isBeingKnockedBack = false);
        // The flash starts at double white, then eases from white to black over flashDuration and
        // is cleared at the end.
        SetFlashColor(Color.white * 2f);
        _flashTween = DOVirtual.Float(1f, 0f, flashDuration, (value) =>
        {
            SetFlashColor(Color.white * value);
        })
        .OnComplete(() => SetFlashColor(Color.clear));
    }

    private void SetFlashColor(Color color)
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>())
        {
            if (renderer != null)
            {
                renderer.GetPropertyBlock(_propBlock);
                // The color map is switched off for any flash color and back on only for
                // Color.clear, so it returns just when the flash completes.
                float textureBlend = color == Color.clear ? 1f : 0f;
                _propBlock.SetFloat("_UseColorMap", textureBlend);
                _propBlock.SetColor("_EmissionColor", color);
                renderer.SetPropertyBlock(_propBlock);
            }
        }
    }

    private void Movement()
    {
        FindTarget();

        // Entering sight starts the pause; losing and regaining sight starts it again.
        if (_canSeeTarget && !_wasSeeingTarget)
        {
            _isDetectionPause = true;
            _detectionTimer = _detectionDuration;
            _agent.ResetPath();
        }

        _wasSeeingTarget = _canSeeTarget;

        // During the pause the path is cleared each frame so the enemy stands; with 1.5 seconds it
        // waits about that long before acting.
        if (_isDetectionPause)
        {
            _detectionTimer -= Time.deltaTime;
            _agent.ResetPath();
            
            if (_detectionTimer <= 0)
            {
                _isDetectionPause = false;
            }
            return;
        }

        // A pending attack keeps the enemy in place, turning toward the player, until
        // ExecuteDamage or a hit clears it.
        if (_isAttacking)
        {
            _agent.ResetPath();
            RotateTowardsTarget();
            return;
        }

        if (_canSeeTarget && _target != null)
        {
            // Full 3D distance, so height differences count toward reach.
            if (Vector3.Distance(transform.position, _target.position) <= _stoppingDistanceToPlayer)
            {
                _agent.ResetPath();
                RotateTowardsTarget();
                
                // Within reach but cooling down, the enemy only turns to face the player.
                if (_attackCooldownTimer <= 0)
                {
                    StartAttack();
                }
            }
            else
            {
                _agent.SetDestination(_target.position);
            }
        }
        else
        {
            // Patrol keeps any path it is still following, so after losing sight the enemy first
            // reaches the last chase destination before picking a random point.
            Patrol();
        }
    }

    private void StartAttack()
    {
        _isAttacking = true;
        // The cooldown starts when the swing starts, not when damage lands: with 2 seconds and a
        // 0.5 second delay, damage comes at 0.5 and the next swing no sooner than 2.
        _attackCooldownTimer = _attackCooldown;
        PlaySound(NameAttackAudio);
        // Scheduled by name; the CancelInvoke in ApplyHitEffects uses the same string, so both
        // must match the method name.
        Invoke("ExecuteDamage", _damageDelay);
    }

    private void ExecuteDamage()
    {
        // Only the first 10 overlaps are kept; any more are dropped.
        Collider[] hitEnemies = new Collider[10];
        int count = Physics.OverlapSphereNonAlloc(_attackPoint.position, _attackRange, hitEnemies, _playerLayers);
        // The attack point's own collider, if it has one, is skipped.
        Collider selfCollider = _attackPoint.GetComponent<Collider>();

        for (int i = 0; i < count; i++)
        {
            var enemyCollider = hitEnemies[i];
            if (enemyCollider == selfCollider) continue;

            // Searching the collider, its parents and its children lets the hit collider sit
            // anywhere in the player's hierarchy.
            var player = enemyCollider.GetComponent<PlayerCombat>();
            if (player == null)
                player = enemyCollider.GetComponentInParent<PlayerCombat>();
            if (player == null)
                player = enemyCollider.GetComponentInChildren<PlayerCombat>();

            var health = enemyCollider.GetComponent<_Project.Scripts.Gameplay.Features.Health.Health>();
            if (health == null)
                health = enemyCollider.GetComponentInParent<_Project.Scripts.Gameplay.Features.Health.Health>();
            if (health == null)
                health = enemyCollider.GetComponentInChildren<_Project.Scripts.Gameplay.Features.Health.Health>();
            if (health != null)
            {
                int damage = _attackDamage;
                if (player != null)
                {
                    float mult = player.GetIncomingDamageMultiplier(transform.position);
                    // Example: 10 damage with a multiplier of 0.5 gives 5; with 0.02 it rounds to
                    // 0 and is raised to 1, so a landed hit always deals at least 1.
                    damage = Mathf.Max(1, Mathf.RoundToInt(_attackDamage * mult));
                }
                // Damage is passed negated, together with a one second delay argument.
                health.ChangeHealthWithDelay(-damage, 1f);
            }
        }
        // Clearing the flag lets Movement resume chasing or attacking next frame.
        _isAttacking = false;
    }

    private void RotateTowardsTarget()
    {
        if (_target == null) return;

        // The direction is flattened after normalizing, so the enemy turns only around the
        // vertical axis; LookRotation does not need unit length.
        Vector3 directionToTarget = (_target.position - transform.position).normalized;
        directionToTarget.y = 0;

        // Skipped when the player is straight above or below, where the flattened vector is zero.
        if (directionToTarget != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(directionToTarget);
            // Each frame turns a share of the remaining angle: at 60 frames per second, about a
            // sixth.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 10f);
        }
    }

    private void UpdateAnimator()
    {
        if (_animator == null) return;

        _animator.SetBool("IsDetect", _isDetectionPause);
        _animator.SetBool("IsAttack", _isAttacking);

        if (_isBeingKnockedBack)
        {
            _animator.SetFloat("Speed", 0f);
            return;
        }

        // Speed is real velocity over top speed, clamped: velocity 1.75 with speed 3.5 gives 0.5;
        // below 0.1 it counts as standing.
        if (!_isAttacking && _agent.enabled && _agent.hasPath && _agent.remainingDistance > _agent.stoppingDistance)
        {
            if (_agent.velocity.magnitude > 0.1f)
            {
                float normalizedSpeed = _agent.velocity.magnitude / _agent.speed;
                _animator.SetFloat("Speed", Mathf.Clamp01(normalizedSpeed));
            }
            else
            {
                _animator.SetFloat("Speed", 0f);
            }
        }
        else
        {
            _animator.SetFloat("Speed", 0f);
        }
    }

    private void UpdateAudio()
    {
        if (_audioSystem == null) return;

        bool isMoving = false;
        bool isInDetection = _isDetectionPause;
        bool isAttacking = _isAttacking;

        // Walking counts only with no knockback, pause or attack and with a real path and some
        // velocity, mirroring the animator check.
        if (!_isBeingKnockedBack && !_isDetectionPause && !_isAttacking && _agent.enabled && _agent.hasPath && _agent.remainingDistance > _agent.stoppingDistance)
        {
            if (_agent.velocity.magnitude > 0.1f)
            {
                isMoving = true;
            }
        }

        // Sounds fire on the frame a state turns on, not on every frame it lasts.
        if (isInDetection && !_wasDetecting)
        {
            PlaySound(NameDetectAudio);
        }

        if (isMoving && !_wasWalking)
        {
            PlaySound(NameWalkAudio);
        }

        _wasWalking = isMoving;
        _wasDetecting = isInDetection;
        _wasAttacking = isAttacking;
    }

    private void PlaySound(string soundName)
    {
        if (_audioSystem == null) return;
        
        string fullAudioName = _audioSuffix + soundName;
        _audioSystem.Play3D(fullAudioName, transform.position, AudioSourceType.SOUNDS, true);
    }

    private void Patrol()
    {
        if (!_agent.enabled) return;

        // A new random point is picked only once the current path is done or none exists.
        if (_agent.hasPath && _agent.remainingDistance > _agent.stoppingDistance)
        {
            return;
        }

        // The random point lies in a sphere of _patrolRadius around the enemy, height included,
        // and is snapped to the nearest nav mesh point within that radius; if none is found, the
        // next frame tries again.
        Vector3 randomDirection = Random.insideUnitSphere * _patrolRadius + transform.position;
        if (NavMesh.SamplePosition(randomDirection, out NavMeshHit hit, _patrolRadius, 1))
        {
            _agent.SetDestination(hit.position);
        }
    }

    private void FindTarget()
    {
        _canSeeTarget = false;
        if (_target == null) return;

        float distanceToTarget = Vector3.Distance(transform.position, _target.position);
        if (distanceToTarget <= _viewRadius)
        {
            Vector3 directionToTarget = (_target.position - transform.position).normalized;
            // Half the view angle either way: 90 allows up to 45 degrees off forward, measured in
            // 3D so looking up or down counts.
            if (Vector3.Angle(transform.forward, directionToTarget) < _viewAngle / 2)
            {
                // Any obstacle-layer hit between enemy and player blocks sight.
                if (!Physics.Raycast(transform.position, directionToTarget, distanceToTarget, _obstacleMask))
                {
                    _canSeeTarget = true;
                }
            }
        }
    }

    /// <summary>
    /// Turns a yaw in degrees into a flat unit vector: 0 gives (0,0,1), 90 gives (1,0,0); a local
    /// angle is first offset by the enemy's own yaw.
    /// </summary>
    private Vector3 GetDirectionFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            angleInDegrees += transform.eulerAngles.y;
        }

        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), 0, Mathf.Cos(angleInDegrees * Mathf.Deg2Rad));
    }

    /// <summary>
    /// Tweens are killed so their callbacks do not warp or recolor a destroyed enemy.
    /// </summary>
    private void OnDestroy()
    {
        _knockbackTween?.Kill();
        _flashTween?.Kill();
    }
}
