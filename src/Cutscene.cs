/*
 * Steps a UI Image through a sprite sequence, one frame per Next button click, and after the last
 * frame raises OnEndCutscene and removes this component.
 */
using _Project.Scripts.Gameplay.Features.Player;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Cutscene : MonoBehaviour
{
    public event Action OnEndCutscene = () => { };

    [SerializeField] private Image _image;
    [SerializeField] private Button _nextButton;
    [SerializeField] private Sprite[] _frames;
    [SerializeField] private InputHandler _inputHandler;

    private int _index;

    private void Start()
    {
        _image.sprite = _frames[0];
    }

    private void OnEnable()
    {
        _nextButton.onClick.AddListener(OnNext);
    }

    private void OnDisable()
    {
        _nextButton.onClick.RemoveListener(OnNext);
    }

    private void OnNext()
    {
        _index++;
        // With 3 frames, clicks move _index to 1, 2, then 3, and the third click fails this test
        // and ends the cutscene.
        if (_index <= _frames.Length - 1)
        {
            _image.sprite = _frames[_index];

            return;
        }

        OnEndCutscene?.Invoke();

        Destroy(this);
    }
}
