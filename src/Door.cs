/*
 * Shows the soul quota as killed over required on a text label, filled from GameManager at startup
 * and refreshed whenever GameManager raises its quota event while this door is enabled.
 */
using TMPro;
using UnityEngine;

public class Door : MonoBehaviour
{
    [SerializeField] private TMP_Text _quotaText;
    private GameManager _gameManager;

    private void Awake()
    {
        // Assigned here because OnEnable, which runs after Awake, subscribes through this
        // reference.
        _gameManager = FindAnyObjectByType<GameManager>();
        _quotaText.text = $"<sprite name=\"SoulIcon\"> {_gameManager.KilledEnemiesCount}/{_gameManager.CountToNextLevel}";
    }

    private void OnEnable()
    {
        _gameManager.OnChangedQuota += OnChangedQuota;
    }

    private void OnDisable()
    {
        _gameManager.OnChangedQuota -= OnChangedQuota;
    }

    private void OnChangedQuota(int killedEnemiesCount, int countToNextLevel)
    {
        _quotaText.text = $"<sprite name=\"SoulIcon\"> {killedEnemiesCount}/{countToNextLevel}";
    }
}
