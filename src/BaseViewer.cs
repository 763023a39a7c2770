/*
 * Base for UI panels that fade a CanvasGroup in and out with a DOTween tween, and enable input
 * only while fully shown. Awake finds or adds the CanvasGroup and starts it hidden. Show activates
 * the GameObject and fades alpha to 1, then turns on interaction and calls OnShowComplete. Hide
 * cuts interaction at once, fades to 0, then deactivates the object and runs its callback. Both
 * share one tween field, and each call kills the previous fade first.
 */
using UnityEngine;
using DG.Tweening;

public abstract class BaseViewer : MonoBehaviour
{
    [SerializeField] protected CanvasGroup _canvasGroup;
    [SerializeField] protected float _fadeDuration = 0.3f;
    [SerializeField] protected Ease _fadeEase = Ease.InOutQuad;

    /// <summary>
    /// Holds only the latest fade, so a new Show or Hide can stop it before starting its own and
    /// the two never fight over alpha.
    /// </summary>
    private Tween _currentTween;

    protected virtual void Awake()
    {
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;
    }

    public virtual void Show(bool instant = false)
    {
        gameObject.SetActive(true);

        // Killing an unfinished Hide fade drops its OnComplete, so that Hide's deactivation and
        // callback do not happen.
        _currentTween?.Kill();

        if (instant)
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
            OnShowComplete();
            return;
        }

        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;

        _currentTween = _canvasGroup.DOFade(1f, _fadeDuration)
            .SetEase(_fadeEase)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                OnShowComplete();
            });
    }

    public virtual void Hide(bool instant = false, System.Action onComplete = null)
    {
        _currentTween?.Kill();

        if (instant)
        {
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            gameObject.SetActive(false);
            onComplete?.Invoke();
            return;
        }

        // Input is cut before the fade starts, so clicks during the fade-out are ignored.
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;

        _currentTween = _canvasGroup.DOFade(0f, _fadeDuration)
            .SetEase(_fadeEase)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
                onComplete?.Invoke();
            });
    }

    protected virtual void OnShowComplete() { }

    protected virtual void OnDestroy()
    {
        _currentTween?.Kill();
    }
}
