/*
 * Runs the gameplay scene's session flow: it starts a level, toggles pause from input, plays a
 * click sound on the listed buttons and ends the game when the player dies. Two flags hold the
 * pause and end state. Pausing sets Time.timeScale to 0 and fades in the pause panel, and once the
 * game has ended, pause input is ignored. EndGame saves data, builds a GameResultData from the
 * game manager and data handler, shows it, and hides the pause panel at once.
 */
using _Project.Scripts.Gameplay.Features.Player;
using DG.Tweening;
using UnityEngine;

public class GameplayBootstrap : MonoBehaviour
{
    [SerializeField] private GameManager _gameManager;
    [SerializeField] private InputHandler _inputHandler;

    [SerializeField] private PauseViewer _pauseViewer;
    [SerializeField] private AudioSystem _audioSystem;

    [SerializeField] private UnityEngine.UI.Button[] _buttonsOnScene;

    [SerializeField] private GameResultViewer _gameResultViewer;
    [SerializeField] private DataHandler _dataHandler;
    [SerializeField] private _Project.Scripts.Gameplay.Features.Health.Health _playerHealth;




    private bool _isPaused;
    private bool _isGameEnded;


    public bool IsPaused => _isPaused;

    private void Start()
    {
        _gameManager.NewLevel();
    }

    private void OnEnable()
    {
        if (_inputHandler != null)
            _inputHandler.OnPaused += OnPaused;

        if (_playerHealth != null)
            _playerHealth.OnDeath += EndGame;

        // Each listed button gets the same confirm-sound listener, and OnDisable removes it again
        // so that re-enabling does not add a second one.
        foreach (var button in _buttonsOnScene)
        {
            button.onClick.AddListener(OnConfirm);
        }
    }

    private void OnDisable()
    {
        if (_inputHandler != null)
            _inputHandler.OnPaused -= OnPaused;

        if (_playerHealth != null)
            _playerHealth.OnDeath -= EndGame;

        foreach (var button in _buttonsOnScene)
        {
            button.onClick.RemoveListener(OnConfirm);
        }
    }

    private void OnConfirm()
    {
        _audioSystem.Play("Confirm", AudioSourceType.EFFECTS);
    }

    private void OnPaused()
    {
        // After the game ends, pause input is ignored so time stays frozen under the result
        // screen.
        if (_isGameEnded)
            return; 

        _isPaused = !_isPaused;
        PauseHandle();
    }

    private void PauseHandle()
    {
        if (_isPaused)
        {
            Time.timeScale = 0f;
            _pauseViewer.Show(false);
        }
        else
        {
            Time.timeScale = 1f;
            _pauseViewer.Hide(false);
        }
    }

    /// <summary>
    /// Only unpauses, and going through OnPaused keeps the flag, time scale and panel in step.
    /// </summary>
    public void ResumeGame()
    {
        if (_isPaused)
            OnPaused();
    }

    public void EndGame()
    {
        // Guards against a second death event or call, so saving and showing the results happen
        // once.
        if (_isGameEnded) return;

        _gameManager.EndGame();
        _isGameEnded = true;
        // Freezes gameplay under the result screen, while the viewers' fades still play on
        // unscaled time.
        Time.timeScale = 0f;
        _dataHandler.SaveGameData();

        var resultCalculator = new GameResultCalculator();
        var gameResultData = new GameResultData(
            _dataHandler.BestLevel,
            _gameManager.CurrentLevel,
            _gameManager.CurrentLevel > _dataHandler.BestLevel,
            _dataHandler.LastTime,
            _dataHandler.KillEnemyCount,
            resultCalculator.GetRecordStatus(_gameManager.CurrentLevel, _dataHandler.BestLevel)
            );

        _gameResultViewer.ShowResult(gameResultData);
        _pauseViewer.Hide(true);
    }

    public void RestartGame()
    {
        _isGameEnded = false;
        _isPaused = false;
        // Time.timeScale is global and carries across scene loads, so it is reset here or the new
        // scene would start frozen.
        Time.timeScale = 1f;
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameplayScene");
    }

    public void GoToMenu()
    {
        _isGameEnded = false;
        _isPaused = false;
        Time.timeScale = 1f;
        UnityEngine.SceneManagement.SceneManager.LoadScene("MenuScene");
    }
}
