/*
 * Shows the end-of-run summary. ShowResult builds three label/value entries from GameResultData,
 * splits them into lines and starts AnimateResult, which reveals one line every half second, then
 * fades in the record note and re-enables the restart and menu buttons. While that coroutine runs,
 * _animationCoroutine is non-null, and both button handlers return early, so a click cannot leave
 * the screen mid-animation.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameResultViewer : BaseViewer
{
    [SerializeField] private TMP_Text _resultText;
    [SerializeField] private TMP_Text _recordText;
    [SerializeField] private Button _restartButton;
    [SerializeField] private Button _menuButton;
    [SerializeField] private GameplayBootstrap _gameplayBootstrap;
    
    /// <summary>
    /// Non-null only while AnimateResult runs. The button handlers treat it as a busy flag, and the
    /// coroutine clears it as its last step.
    /// </summary>
    private Coroutine _animationCoroutine;
    /// <summary>
    /// Both fields are reset by ShowResult before the coroutine starts. _lines holds the split
    /// summary, and _currentLineIndex is the next piece to reveal.
    /// </summary>
    private string[] _lines;
    private int _currentLineIndex;

    protected override void Awake()
    {
        base.Awake();
        _restartButton.onClick.AddListener(OnRestart);
        _menuButton.onClick.AddListener(OnMenu);
    }

    protected override void OnDestroy()
    {
        _restartButton.onClick.RemoveListener(OnRestart);
        _menuButton.onClick.RemoveListener(OnMenu);
        
        if (_animationCoroutine != null)
            StopCoroutine(_animationCoroutine);
    }
    
    private void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(_restartButton.gameObject);
    }

    public void ShowResult(GameResultData data)
    {
        // WaitForSeconds runs on scaled time, so the reveal would stall if the time scale were
        // still 0 here.
        Time.timeScale = 1;
        
        // Example: LastTime 125.7 gives minutes 2 and seconds 5, shown as "02:05".
        int minutes = Mathf.FloorToInt(data.LastTime / 60);
        int seconds = Mathf.FloorToInt(data.LastTime % 60);
        
        // Each label is followed by a zero line-height break, so its right-aligned value lands on
        // the same visual row. Splitting on '\n' yields six pieces, so the reveal takes six
        // half-second steps.
        string fullText = $"Лучший уровень:<line-height=0>\n<align=right>{data?.BestLevel ?? 0}</align><line-height=1em>\n" +
                          $"Убито врагов за последний забег:<line-height=0>\n<align=right>{data?.KillEnemyCount ?? 0}</align><line-height=1em>\n" +
                          $"Последнее время забега:<line-height=0>\n<align=right>{minutes:00}:{seconds:00}</align><line-height=1em>";
        
        _resultText.text = "";
        _recordText.text = "";
        _recordText.alpha = 0;
        
        _lines = fullText.Split('\n');
        _currentLineIndex = 0;
        
        SetButtonsInteractable(false);
        Show();
        
        // Stops any earlier run so two coroutines never append to the same text.
        if (_animationCoroutine != null)
            StopCoroutine(_animationCoroutine);
            
        _animationCoroutine = StartCoroutine(AnimateResult(data.RecordStatusText));
    }

    private IEnumerator AnimateResult(string recordText)
    {
        while (_currentLineIndex < _lines.Length)
        {
            // The first piece is assigned and later pieces are prefixed with "\n", which rebuilds
            // the original text exactly.
            if (_currentLineIndex == 0)
            {
                _resultText.text = _lines[_currentLineIndex];
            }
            else
            {
                _resultText.text += "\n" + _lines[_currentLineIndex];
            }
            
            _currentLineIndex++;
            yield return new WaitForSeconds(0.5f);
        }
        
        yield return new WaitForSeconds(0.5f);
        _recordText.text = "P.S. " + recordText;
        // From(0) starts the fade at zero alpha, matching the reset done in ShowResult.
        _recordText.DOFade(1, 0.4f).From(0).Play();
        
        // This wait matches the 0.4s fade, so the buttons unlock only once the note is fully
        // visible.
        yield return new WaitForSeconds(0.4f);
        SetButtonsInteractable(true);
        
        EventSystem.current.SetSelectedGameObject(_restartButton.gameObject);
        
        // Clearing the flag lets OnRestart and OnMenu act again.
        _animationCoroutine = null;
    }
    
    private void SetButtonsInteractable(bool interactable)
    {
        _restartButton.interactable = interactable;
        _menuButton.interactable = interactable;
    }

    private void OnRestart()
    {
        if (_animationCoroutine != null) return;
        _gameplayBootstrap.RestartGame();
    }

    private void OnMenu()
    {
        if (_animationCoroutine != null) return;
        _gameplayBootstrap.GoToMenu();
    }
}
