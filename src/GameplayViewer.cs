/*
 * Plays a level announcement as one DOTween sequence. The overlay and level text fade in, hold for
 * _displayDelay, raise OnTextStartedMovingUp, then the text slides up while the overlay fades out,
 * and the overlay is deactivated at the end. AnnounceLevel first kills the running sequence and
 * tweens and resets alpha and position, so repeated calls restart cleanly.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameplayViewer : MonoBehaviour
{
    [SerializeField] private Image _fadeImage;
    [SerializeField] private TMP_Text _levelText;

    [SerializeField] private float _fadeDuration = 0.5f;
    [SerializeField] private float _textFadeDuration = 0.4f;
    [SerializeField] private float _textMoveDuration = 0.5f;
    [SerializeField] private float _displayDelay = 2f;
    
    private Sequence _announceSequence;
    
    /// <summary>
    /// Raised after the hold, just before the text moves. It is not raised if the sequence is
    /// killed before that point.
    /// </summary>
    public event System.Action OnTextStartedMovingUp;

    public void AnnounceLevel(int level)
    {
        _levelText.text = $"Уровень {level}";
        
        if (_announceSequence != null)
        {
            _announceSequence.Kill();
            _announceSequence = null;
        }
        
        _fadeImage.DOKill();
        _levelText.DOKill();
        _levelText.rectTransform.DOKill();
        
        _fadeImage.color = new Color(_fadeImage.color.r, _fadeImage.color.g, _fadeImage.color.b, 0f);
        _levelText.color = new Color(_levelText.color.r, _levelText.color.g, _levelText.color.b, 0f);
        _levelText.rectTransform.anchoredPosition = Vector2.zero;
        
        _fadeImage.gameObject.SetActive(true);
        
        _announceSequence = DOTween.Sequence();
        // SetLink ties the sequence to this GameObject, so DOTween kills it when the object is
        // destroyed.
        _announceSequence.SetLink(gameObject);
        
        // Join runs the text fade alongside the overlay fade. With the defaults, the hold starts
        // at 0.5s, the callback fires at 2.5s and the sequence completes at 3.0s.
        _announceSequence
            .Append(_fadeImage.DOFade(1f, _fadeDuration).From(0))
            .Join(_levelText.DOFade(1f, _textFadeDuration).From(0))
            .AppendInterval(_displayDelay)
            .AppendCallback(() =>
            {
                OnTextStartedMovingUp?.Invoke();
            })
            .Append(_levelText.rectTransform.DOAnchorPosY(440f, _textMoveDuration).SetEase(Ease.InQuad))
            .Join(_fadeImage.DOFade(0f, _fadeDuration))
            .OnComplete(() =>
            {
                _fadeImage.gameObject.SetActive(false);
            });
    }

    private void OnDestroy()
    {
        _announceSequence?.Kill();
    }
}
