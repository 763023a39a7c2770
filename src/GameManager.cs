using System;
using _Project.Scripts.Gameplay.Features.Generator.Dungeon;
using UnityEngine;

/// <summary>
/// Runs the levels of a run: each new level is announced, its dungeon is built behind the dark
/// screen, and its spawned enemies make the kill quota that opens the way to the next one.
/// </summary>
public class GameManager : MonoBehaviour
{
    [SerializeField] private GameplayViewer _gameplayViewer;
    [SerializeField] private DungeonGenerator _dungeonGenerator;
    [SerializeField] private Transform _player;

    private int _currentLevel;
    private int _killedEnemiesCount;
    private int _countToNextLevel;
    private int _runKilledEnemiesCount;
    private float _startTime;
    private float _runTime;

    public int CurrentLevel => _currentLevel;
    public int KilledEnemiesCount => _killedEnemiesCount;
    public int CountToNextLevel => _countToNextLevel;
    public int RunKilledEnemiesCount => _runKilledEnemiesCount;
    /// <summary>
    /// Seconds of scaled time from the scene's start to EndGame, so paused time is left out.
    /// </summary>
    public float RunTime => _runTime;

    public event Action<int, int> OnChangedQuota = delegate { };
    public event Action OnEnemyDeath = delegate { };

    private void Start()
    {
        _startTime = Time.time;
    }

    private void OnEnable()
    {
        _gameplayViewer.OnTextStartedMovingUp += OnTextStartedMovingUp;
        // BakeSurface subscribes in its Awake, earlier in the scene, so the navmesh is baked
        // before the enemies are spawned here.
        _dungeonGenerator.OnDungeonGenerated += OnDungeonGenerated;
    }

    private void OnDisable()
    {
        _gameplayViewer.OnTextStartedMovingUp -= OnTextStartedMovingUp;
        _dungeonGenerator.OnDungeonGenerated -= OnDungeonGenerated;
    }

    public void NewLevel()
    {
        if (_killedEnemiesCount < _countToNextLevel)
            return;

        _currentLevel++;
        _killedEnemiesCount = 0;
        _gameplayViewer.AnnounceLevel(_currentLevel);
    }

    public void HandleEnemyDeath()
    {
        _killedEnemiesCount++;
        _runKilledEnemiesCount++;
        OnEnemyDeath?.Invoke();
        OnChangedQuota?.Invoke(_killedEnemiesCount, _countToNextLevel);
    }

    public void EndGame()
    {
        _runTime = Time.time - _startTime;
    }

    private void OnTextStartedMovingUp()
    {
        _dungeonGenerator.GenerateDungeon();
    }

    private void OnDungeonGenerated()
    {
        // The start room stands at the origin.
        _player.position = Vector3.zero;

        _countToNextLevel = 0;
        foreach (var spawner in FindObjectsByType<Spawner>(FindObjectsSortMode.None))
        {
            spawner.Spawn();
            _countToNextLevel += spawner.CountToSpawn;
        }

        OnChangedQuota?.Invoke(_killedEnemiesCount, _countToNextLevel);
    }
}
