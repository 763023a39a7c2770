/*
 * Pause menu that routes button clicks to GameplayBootstrap. Continue resumes the game, end game
 * and back-to-menu resume first and then end the run or leave, and settings hides this viewer and
 * shows the settings viewer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PauseViewer : BaseViewer
{
    [SerializeField] private Button _continueButton;
    [SerializeField] private Button _endGameButton;
    [SerializeField] private Button _settingsButton;
    [SerializeField] private Button _backInMenuButton;
    [SerializeField] private GameplayBootstrap _gameplayBootstrap;
    [SerializeField] private SettingsViewer _settingsViewer;

    protected override void Awake()
    {
        base.Awake();
        _continueButton.onClick.AddListener(OnContinueButtonClicked);
        _endGameButton.onClick.AddListener(OnEndGameButtonClicked);
        _settingsButton.onClick.AddListener(OnSettingsButtonClicked);
        _backInMenuButton.onClick.AddListener(OnBackInMenuButtonClicked);
    }

    protected override void OnDestroy()
    {
        _continueButton.onClick.RemoveListener(OnContinueButtonClicked);
        _endGameButton.onClick.RemoveListener(OnEndGameButtonClicked);
        _settingsButton.onClick.RemoveListener(OnSettingsButtonClicked);
        _backInMenuButton.onClick.RemoveListener(OnBackInMenuButtonClicked);
    }
    
    private void OnEnable()
    {
        // Continue is focused on every enable, so gamepad input starts on the button most likely
        // wanted.
        EventSystem.current.SetSelectedGameObject(_continueButton.gameObject);
    }

    private void OnContinueButtonClicked()
    {
        _gameplayBootstrap.ResumeGame();
    }

    private void OnEndGameButtonClicked()
    {
        // Both exit paths call ResumeGame first, so EndGame and GoToMenu always run after the game
        // has been resumed.
        _gameplayBootstrap.ResumeGame();
        _gameplayBootstrap.EndGame();
    }

    private void OnSettingsButtonClicked()
    {
        // The settings viewer is shown only after this viewer's hide has run, through the
        // callback.
        Hide(false, () =>
        {
            _settingsViewer.Show();
        });
    }

    private void OnBackInMenuButtonClicked()
    {
        _gameplayBootstrap.ResumeGame();
        _gameplayBootstrap.GoToMenu();
    }
}
