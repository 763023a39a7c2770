/*
 * Drives one enemy's floating health bar and its death. While enabled it listens to the Health
 * component: each change tweens the bar's fill to current over max and flashes its color. The
 * death event disables movement, the agent, physics, colliders and the bar. A coroutine then makes
 * every renderer glow white, spawns the death effect, sinks the body while fading the glow, and
 * finally reports the kill to GameManager and destroys the enemy object. The _isDead flag stops
 * later bar updates and any second death run.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealth : MonoBehaviour
{
    [SerializeField] private GameObject _enemy;
    [SerializeField] private Canvas _canvas;
    [SerializeField] private _Project.Scripts.Gameplay.Features.Health.Health _health;
    [SerializeField] private Image _fillImage;
    [SerializeField] private Transform _effectPoint;
    [SerializeField] private GameObject _death;

    [SerializeField] private float _duration = 0.3f;
    [SerializeField] private Color _damagedColor = Color.red;
    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private float _deathSinkDuration = 1.5f;
    [SerializeField] private float _deathSinkDepth = 3f;
    [SerializeField] private float _whiteFadeDelay = 0.2f;

    /// <summary>
    /// Tween handles are kept so a new hit or destruction can kill the running animation first.
    /// </summary>
    private Tween _fillTween;
    private Tween _colorTween;
    private Tween _deathTween;
    private Tween _whiteGlowTween;
    private GameManager _gameManager;
    private EnemyMovement _enemyMovement;
    private Collider[] _colliders;
    private Rigidbody _rigidbody;
    private UnityEngine.AI.NavMeshAgent _navMeshAgent;
    private bool _isDead;
    /// <summary>
    /// One block is reused for every renderer; each write first reads the renderer's current block
    /// so values set earlier, such as the emission color, are kept.
    /// </summary>
    private MaterialPropertyBlock _propBlock;
    private Renderer[] _renderers;

    private void Awake()
    {
        _canvas.worldCamera = Camera.main;
        _gameManager = FindAnyObjectByType<GameManager>();
        _enemyMovement = _enemy.GetComponent<EnemyMovement>();
        // Colliders and renderers are collected once here; children that are inactive at this
        // moment are left out.
        _colliders = _enemy.GetComponentsInChildren<Collider>();
        _rigidbody = _enemy.GetComponent<Rigidbody>();
        _navMeshAgent = _enemy.GetComponent<UnityEngine.AI.NavMeshAgent>();
        _propBlock = new MaterialPropertyBlock();
        _renderers = _enemy.GetComponentsInChildren<Renderer>();
    }

    private void OnEnable()
    {
        _health.OnHealthChanged += UpdateHealthBar;
        _health.OnDeath += HandleDeath;
    }

    private void OnDisable()
    {
        _health.OnHealthChanged -= UpdateHealthBar;
        _health.OnDeath -= HandleDeath;
    }

    private void UpdateHealthBar(float currentHealth, float maxHealth)
    {
        // Once dying, further health changes leave the bar alone, since its canvas is already
        // hidden.
        if (_isDead) return;

        // Example: 30 of 100 health gives a fill of 0.3.
        float targetFillAmount = currentHealth / maxHealth;
        // Killing first means a rapid second hit replaces the running animation instead of
        // competing with it.
        _fillTween?.Kill();
        _colorTween?.Kill();
        _fillTween = _fillImage.DOFillAmount(targetFillAmount, _duration);
        // The bar turns to the damaged color over half the duration, then back to normal over the
        // other half; with 0.3 that is 0.15 seconds each.
        _colorTween = _fillImage.DOColor(_damagedColor, _duration / 2).OnComplete(() => _fillImage.DOColor(_normalColor, _duration / 2));
    }

    private void HandleDeath()
    {
        // The flag makes death handling run once even if the death event fires again.
        if (_isDead) return;
        _isDead = true;

        if (_enemyMovement != null)
        {
            _enemyMovement.enabled = false;
        }

        if (_navMeshAgent != null)
        {
            // The path is cleared while the agent is still enabled, because path calls on a
            // disabled agent are not allowed.
            _navMeshAgent.ResetPath();
            _navMeshAgent.enabled = false;
        }

        if (_rigidbody != null)
        {
            // Kinematic lets the sink tween move the body without physics pushing back or gravity
            // adding to it.
            _rigidbody.isKinematic = true;
        }

        // Colliders are switched off so the sinking body no longer takes part in collisions,
        // triggers or overlap queries.
        foreach (var collider in _colliders)
        {
            if (collider != null)
            {
                collider.enabled = false;
            }
        }

        if (_canvas != null)
        {
            _canvas.enabled = false;
        }

        StartCoroutine(DeathSequence());
    }

    private IEnumerator DeathSequence()
    {
        // Sequence: white glow at 1.5, after _whiteFadeDelay a jump to 3 that eases back to 1.5
        // over half a second, then the sink that fades emission to zero.
        SetWhiteEffect();
        yield return new WaitForSeconds(_whiteFadeDelay);
        EnhanceWhiteEffect();
        Vector3 startPosition = _enemy.transform.position;
        // Example: starting at y 2 with depth 3, the body sinks to y -1.
        Vector3 targetPosition = startPosition + Vector3.down * _deathSinkDepth;
        Instantiate(_death, _effectPoint.position, Quaternion.identity);
        _deathTween = _enemy.transform.DOMove(targetPosition, _deathSinkDuration)
            .SetEase(Ease.InCubic)
            .OnUpdate(() =>
            {
                // Fade follows height, not time: halfway down (y 0.5 in the example) gives 1 -
                // 1.5/3 = 0.5; with the cubic ease it stays low early and rises fast near the end.
                float fadeAmount = Mathf.Clamp01(1f - (_enemy.transform.position.y - targetPosition.y) / _deathSinkDepth);
                UpdateWhiteFade(fadeAmount);
            })
            .OnComplete(() =>
            {
                // The kill is reported only when the sink finishes, then the whole enemy object is
                // removed.
                _gameManager.HandleEnemyDeath();
                Destroy(_enemy);
            });
        yield return null;
    }

    private void SetWhiteEffect()
    {
        foreach (var renderer in _renderers)
        {
            if (renderer != null)
            {
                renderer.GetPropertyBlock(_propBlock);
                // These names must exist on the renderers' shaders; names a shader lacks are kept
                // in the block but change nothing.
                _propBlock.SetFloat("_UseColorMap", 0f);
                _propBlock.SetColor("_EmissionColor", Color.white);
                _propBlock.SetFloat("_EmissionIntensity", 1.5f);
                renderer.SetPropertyBlock(_propBlock);
            }
        }
    }

    private void EnhanceWhiteEffect()
    {
        foreach (var renderer in _renderers)
        {
            if (renderer != null)
            {
                renderer.GetPropertyBlock(_propBlock);
                _propBlock.SetFloat("_EmissionIntensity", 3f);
                renderer.SetPropertyBlock(_propBlock);
            }
        }

        _whiteGlowTween?.Kill();
        _whiteGlowTween = DOVirtual.Float(3f, 1.5f, 0.5f, (value) =>
        {
            foreach (var renderer in _renderers)
            {
                if (renderer != null)
                {
                    renderer.GetPropertyBlock(_propBlock);
                    _propBlock.SetFloat("_EmissionIntensity", value);
                    renderer.SetPropertyBlock(_propBlock);
                }
            }
        }).SetEase(Ease.OutQuad);
    }

    private void UpdateWhiteFade(float progress)
    {
        foreach (var renderer in _renderers)
        {
            if (renderer != null)
            {
                renderer.GetPropertyBlock(_propBlock);
                // Progress 0 gives 1.5, 1 gives 0, and 0.5 gives 0.75.
                float fadeValue = Mathf.Lerp(1.5f, 0f, progress);
                _propBlock.SetFloat("_EmissionIntensity", fadeValue);
                renderer.SetPropertyBlock(_propBlock);
            }
        }
    }

    /// <summary>
    /// Killing tweens here stops their callbacks from touching destroyed renderers or the removed
    /// enemy.
    /// </summary>
    private void OnDestroy()
    {
        _fillTween?.Kill();
        _colorTween?.Kill();
        _deathTween?.Kill();
        _whiteGlowTween?.Kill();
    }
}
