/*
 * Main menu. The play and settings buttons hide this viewer and show the play or settings viewer
 * from Hide's callback, and exit quits the application. Button listeners live from Awake to
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuViewer : BaseViewer
{
    [SerializeField] private Button _playButton;
    [SerializeField] private Button _settingsButton;
    [SerializeField] private Button _exitButton;
    
    [SerializeField] private PlayViewer _playViewer;
    [SerializeField] private SettingsViewer _settingsViewer;

    protected override void Awake()
    {
        base.Awake();
        _playButton.onClick.AddListener(OnPlayButtonClicked);
        _settingsButton.onClick.AddListener(OnSettingsButtonClicked);
        _exitButton.onClick.AddListener(OnExitButtonClicked);
    }

    protected override void OnDestroy()
    {
        _playButton.onClick.RemoveListener(OnPlayButtonClicked);
        _settingsButton.onClick.RemoveListener(OnSettingsButtonClicked);
        _exitButton.onClick.RemoveListener(OnExitButtonClicked);
    }
    
    private void OnEnable()
    {
        // Focusing the play button on enable gives keyboard and gamepad navigation a starting
        // point.
        EventSystem.current.SetSelectedGameObject(_playButton.gameObject);
    }

    private void OnPlayButtonClicked()
    {
        // The next viewer is shown from the Hide callback, after this viewer's hide has run.
        Hide(false, () =>
        {
            _playViewer.Show();
        });
    }

    private void OnSettingsButtonClicked()
    {
        Hide(false, () =>
        {
            _settingsViewer.Show();
        });
    }

    private void OnExitButtonClicked()
    {
        // Application.Quit is ignored when running inside the Unity editor.
        Application.Quit();
    }
}
