/*
 * Serializable, read-only snapshot of one finished run: best and reached level, record flag, last
 * time, enemy kill count and record status text. The constructor fills it and the getters expose
 * it.
 */
using UnityEngine;

[System.Serializable]
public class GameResultData
{
    [SerializeField] private int _bestLevel;
    [SerializeField] private int _currentLevel;
    [SerializeField] private bool _isRecordBeaten;
    [SerializeField] private float _lastTime;
    [SerializeField] private int _killEnemyCount;
    /// <summary>
    /// An empty default keeps the text non-null when the parameterless constructor is used.
    /// </summary>
    [SerializeField] private string _recordStatusText = "";


    public int BestLevel => _bestLevel;
    public int CurrentLevel => _currentLevel;
    public bool IsRecordBeaten => _isRecordBeaten;
    public float LastTime => _lastTime;
    public int KillEnemyCount => _killEnemyCount;
    public string RecordStatusText => _recordStatusText;

    public GameResultData() { }

    public GameResultData(int bestLevel, int currentLevel, bool isRecordBeaten, float lastTime, int killEnemyCount, string recordStatusText)
    {
        _bestLevel = bestLevel;
        _currentLevel = currentLevel;
        _isRecordBeaten = isRecordBeaten;
        _lastTime = lastTime;
        _killEnemyCount = killEnemyCount;
        _recordStatusText = recordStatusText;
    }
}
