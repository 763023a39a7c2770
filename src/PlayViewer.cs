/*
 * Pre-game screen. On enable it reloads saved game data and shows the best level, kills and last
 * run time, or a no-run message. Play activates the cutscene object, and the cutscene's end event
 * loads GameplayScene. Back hides this viewer and shows the main menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayViewer : BaseViewer
{
    [SerializeField] private MenuViewer _menuViewer;
    [SerializeField] private Button _playButton;
    [SerializeField] private Button _backButton;
    [SerializeField] private TMP_Text _dataText;
    [SerializeField] private DataHandler _dataHandler;
    [SerializeField] private Cutscene _cutscene;

    private const string GAME_SAVE_KEY = "GameSave";

    protected override void Awake()
    {
        base.Awake();
        _playButton.onClick.AddListener(OnPlay);
        _backButton.onClick.AddListener(OnBack);
        // The subscription lasts from Awake to OnDestroy, so the scene load fires whenever the
        // cutscene ends while this object exists.
        _cutscene.OnEndCutscene += OnEndCutscene;
    }

    protected override void OnDestroy()
    {
        _playButton.onClick.RemoveListener(OnPlay);
        _backButton.onClick.RemoveListener(OnBack);
        _cutscene.OnEndCutscene -= OnEndCutscene;
    }
    
    private void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(_backButton.gameObject);
        
        // Reloading on each enable means results from a just-finished run appear when returning
        // here.
        _dataHandler.LoadGameData();
        DataHandler.GameData data = _dataHandler.GetT();

        // A best level of 0 is treated as no run having happened yet.
        if (data.BestLevel != 0)
        {
            int minutes = Mathf.FloorToInt(data.LastTime / 60);
            int seconds = Mathf.FloorToInt(data.LastTime % 60);
            
            // Uses the same row layout as the result screen, but with a blank line between entries
            // because everything is shown at once.
            _dataText.text = $"Лучший уровень:<line-height=0>\n<align=right>{data?.BestLevel ?? 0}</align><line-height=1em>\n\n" +
                             $"Убито врагов за последний забег:<line-height=0>\n<align=right>{data?.KillEnemyCount ?? 0}</align><line-height=1em>\n\n" +
                             $"Последнее время забега:<line-height=0>\n<align=right>{minutes:00}:{seconds:00}</align><line-height=1em>";
        }
        else
        {
            _dataText.text = "<align=center> У вас ещё не было забега! </align>";
        }
    }

    private void OnPlay()
    {
        _cutscene.gameObject.SetActive(true);
    }

    private void OnEndCutscene()
    {
        // The scene is loaded by name, so it must match a scene included in the build.
        SceneManager.LoadScene("GameplayScene");
    }

    private void OnBack()
    {
        Hide(false, () =>
        {
            _menuViewer.Show();
        });
    }
}
