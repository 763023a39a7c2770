using _Project.Scripts.Utilities.SaveSystem;
using UnityEngine;

/// <summary>
/// Holds the game save: the best level reached and the time and kills of the last run.
/// </summary>
public class DataHandler : MonoBehaviour, ISaveable<DataHandler.GameData>
{
    [SerializeField] private SaveSystem _saveSystem;
    /// <summary>
    /// Only in the gameplay scene; the menu only loads the save.
    /// </summary>
    [SerializeField] private GameManager _gameManager;

    private const string GAME_SAVE_KEY = "GameSave";

    private GameData _gameData = new GameData();

    public int BestLevel => _gameData.BestLevel;
    public float LastTime => _gameData.LastTime;
    public int KillEnemyCount => _gameData.KillEnemyCount;

    [System.Serializable]
    public class GameData
    {
        [SerializeField] private int _bestLevel;
        /// <summary>
        /// In seconds.
        /// </summary>
        [SerializeField] private float _lastTime;
        [SerializeField] private int _killEnemyCount;

        public int BestLevel => _bestLevel;
        public float LastTime => _lastTime;
        public int KillEnemyCount => _killEnemyCount;

        public GameData() { }

        public GameData(int bestLevel, float lastTime, int killEnemyCount)
        {
            _bestLevel = bestLevel;
            _lastTime = lastTime;
            _killEnemyCount = killEnemyCount;
        }
    }

    public void LoadGameData()
    {
        _saveSystem.Load<GameData>(GAME_SAVE_KEY, this, false);
    }

    /// <summary>
    /// The saved best level is loaded first so a worse run does not lower it.
    /// </summary>
    public void SaveGameData()
    {
        LoadGameData();
        _gameData = new GameData(
            Mathf.Max(_gameData.BestLevel, _gameManager.CurrentLevel),
            _gameManager.RunTime,
            _gameManager.RunKilledEnemiesCount
        );
        _saveSystem.Save<GameData>(GAME_SAVE_KEY, this, false);
    }

    public GameData GetT()
    {
        return _gameData;
    }

    public void SetT(GameData data)
    {
        if (data == null) return;

        _gameData = data;
    }
}
