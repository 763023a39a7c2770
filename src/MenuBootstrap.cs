/*
 * Runs the main menu scene: starts the menu music, slides two menu images left, then turns on a
 * pointer- or gamepad-driven parallax over three image layers. Start records each layer's authored
 * local position and the images' anchored positions before anything moves, and the slide coroutine
 * ends by hiding the first image, showing the menu viewer and setting the flag that Update checks.
 * If either menu image is unassigned the slide is skipped and parallax starts at once. Every
 * listed button plays a confirm effect on click, with listeners added on enable and removed on
 * disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using _Project.Scripts.Gameplay.Features.Player;

public class MenuBootstrap : MonoBehaviour
{
    [field: SerializeField] private InputHandler _inputHandler;
    [SerializeField] private AudioSystem _audioSystem;
    [SerializeField] private ParallaxLayer _backgroundParallaxLayer;
    [SerializeField] private ParallaxLayer _zombieParallaxLayer;
    [SerializeField] private ParallaxLayer _lightParallaxLayer;
    [SerializeField] private RectTransform _firstMenuImageRectTransform;
    [SerializeField] private RectTransform _secondMenuImageRectTransform;
    [SerializeField] private Button[] _buttonsOnScene;
    [SerializeField] private BaseViewer _menuViewer;
    [SerializeField] private bool _useSmoothParallax = true;
    /// <summary>
    /// Multiplied by Time.deltaTime as the Lerp factor, e.g. 10 at 60 fps moves a layer about 17%
    /// of the remaining way each frame; factors above 1 are clamped by Vector3.Lerp, so the layer
    /// snaps.
    /// </summary>
    [SerializeField] private float _parallaxSmoothSpeed = 10.0f;
    [SerializeField] private float _menuAnimationDuration = 1.0f;
    /// <summary>
    /// Distance in anchored-position units that both menu images slide left during the intro.
    /// </summary>
    [SerializeField] private float _menuMoveDistance = 1920.0f;
    
    /// <summary>
    /// Authored local positions each layer sits at when the input offset is zero; layers without an
    /// image keep Vector3.zero and are skipped.
    /// </summary>
    private Vector3 _backgroundParallaxStartPosition;
    private Vector3 _zombieParallaxStartPosition;
    private Vector3 _lightParallaxStartPosition;
    
    private Vector2 _firstMenuImageStartAnchoredPosition;
    private Vector2 _secondMenuImageStartAnchoredPosition;
    private Vector2 _firstMenuImageTargetAnchoredPosition;
    private Vector2 _secondMenuImageTargetAnchoredPosition;
    
    /// <summary>
    /// Stays false until the intro slide finishes or is skipped, so Update leaves the layers alone
    /// during the animation.
    /// </summary>
    private bool _isParallaxEnabled;

    /// <summary>
    /// Layer start positions are captured before InitializeMenuAnimation, which may enable parallax
    /// immediately.
    /// </summary>
    private void Start()
    {
        _audioSystem.Play("MenuTheme", AudioSourceType.MUSIC, false);
        
        InitializeParallaxStartPositions();
        
        InitializeMenuAnimation();
    }


    private void OnEnable()
    {
        foreach (var button in _buttonsOnScene)
        {
            button.onClick.AddListener(OnConfirm);
        }
    }

    private void OnDisable()
    {
        foreach (var button in _buttonsOnScene)
        {
            button.onClick.RemoveListener(OnConfirm);
        }
    }

    private void OnConfirm()
    {
        _audioSystem.Play("Confirm", AudioSourceType.EFFECTS);
    }

    private void InitializeParallaxStartPositions()
    {
        if (_backgroundParallaxLayer.LayerImage != null)
        {
            _backgroundParallaxStartPosition = _backgroundParallaxLayer.LayerImage.transform.localPosition;
        }
        
        if (_zombieParallaxLayer.LayerImage != null)
        {
            _zombieParallaxStartPosition = _zombieParallaxLayer.LayerImage.transform.localPosition;
        }
        
        if (_lightParallaxLayer.LayerImage != null)
        {
            _lightParallaxStartPosition = _lightParallaxLayer.LayerImage.transform.localPosition;
        }
    }

    private void InitializeMenuAnimation()
    {
        if (_firstMenuImageRectTransform != null && _secondMenuImageRectTransform != null)
        {
            _firstMenuImageStartAnchoredPosition = _firstMenuImageRectTransform.anchoredPosition;
            _secondMenuImageStartAnchoredPosition = _secondMenuImageRectTransform.anchoredPosition;
            
            _firstMenuImageTargetAnchoredPosition = new Vector2(
                _firstMenuImageStartAnchoredPosition.x - _menuMoveDistance,
                _firstMenuImageStartAnchoredPosition.y);
            
            _secondMenuImageTargetAnchoredPosition = new Vector2(
                _secondMenuImageStartAnchoredPosition.x - _menuMoveDistance,
                _secondMenuImageStartAnchoredPosition.y);
            
            // The second image's x is set to its target plus the distance, which equals its own
            // start x; the coroutine slides it from there the same distance as the first.
            _secondMenuImageRectTransform.anchoredPosition = new Vector2(
                _secondMenuImageTargetAnchoredPosition.x + _menuMoveDistance,
                _secondMenuImageStartAnchoredPosition.y);

            StartCoroutine(PlayMenuAnimationCoroutine());
        }
        else
        {
            EnableParallax();
        }
    }

    private void Update()
    {
        if (!_isParallaxEnabled)
            return;

        Vector3 inputVector = Vector3.zero;
        Vector3 parallaxOffset = Vector3.zero;

        if (!_inputHandler.IsGamepad)
        {
            inputVector = _inputHandler.PointInput;
            // Pointer position is normalised to -0.5..0.5 around the screen centre, e.g. x = 1440
            // on a 1920-wide screen gives 0.75 - 0.5 = 0.25.
            parallaxOffset.x = inputVector.x / Screen.width - 0.5f;
            parallaxOffset.y = inputVector.y / Screen.height - 0.5f;
        }
        else
        {
            inputVector = _inputHandler.NavigationInput;
            // Navigation input is halved so a deflection of 1 gives 0.5, the same as the pointer
            // at a screen edge.
            parallaxOffset.x = inputVector.x * 0.5f;
            parallaxOffset.y = inputVector.y * 0.5f;
        }

        UpdateParallaxLayer(_backgroundParallaxLayer,
            _backgroundParallaxStartPosition,
            parallaxOffset);
        UpdateParallaxLayer(_zombieParallaxLayer,
            _zombieParallaxStartPosition,
            parallaxOffset);

        UpdateParallaxLayer(_lightParallaxLayer,
            _lightParallaxStartPosition,
            parallaxOffset);
    }

    /// <summary>
    /// Target is the start position plus the offset scaled per axis by the layer's strength, e.g.
    /// offset 0.25 with strength 40 shifts x by 10; z stays at the start value.
    /// </summary>
    private void UpdateParallaxLayer(ParallaxLayer parallaxLayer,
        Vector3 startPosition,
        Vector3 parallaxOffset)
    {
        if (parallaxLayer.LayerImage == null)
            return;

        var newLayerPosition = startPosition + new Vector3(
            parallaxOffset.x * parallaxLayer.MovementStrength.x,
            parallaxOffset.y * parallaxLayer.MovementStrength.y,
            0.0f);

        if (_useSmoothParallax)
        {
            parallaxLayer.LayerImage.transform.localPosition = Vector3.Lerp(
                parallaxLayer.LayerImage.transform.localPosition,
                newLayerPosition,
                _parallaxSmoothSpeed * Time.deltaTime);
        }
        else
        {
            parallaxLayer.LayerImage.transform.localPosition = newLayerPosition;
        }
    }

    private IEnumerator PlayMenuAnimationCoroutine()
    {
        var elapsedTime = 0.0f;

        var firstImageStartPosition = _firstMenuImageStartAnchoredPosition;
        var secondImageStartPosition = new Vector2(
            _secondMenuImageTargetAnchoredPosition.x + _menuMoveDistance,
            _secondMenuImageStartAnchoredPosition.y);

        // With a duration of zero or less the loop is skipped and the images jump straight to
        // their targets.
        while (elapsedTime < _menuAnimationDuration)
        {
            elapsedTime += Time.deltaTime;
            // Progress can pass 1 on the last frame; Vector2.Lerp clamps it, and the positions are
            // set exactly after the loop.
            var progress = elapsedTime / _menuAnimationDuration;

            // Quartic ease-out, fast start and slow finish: progress 0.5 gives 1 - 0.5^4 = 0.9375.
            var easedProgress = 1.0f - Mathf.Pow(1.0f - progress, 4.0f);
            _firstMenuImageRectTransform.anchoredPosition = Vector2.Lerp(firstImageStartPosition,
                _firstMenuImageTargetAnchoredPosition, easedProgress);
            _secondMenuImageRectTransform.anchoredPosition = Vector2.Lerp(secondImageStartPosition,
                _secondMenuImageTargetAnchoredPosition, easedProgress);

            yield return null;
        }
        
        _firstMenuImageRectTransform.anchoredPosition = _firstMenuImageTargetAnchoredPosition;
        _secondMenuImageRectTransform.anchoredPosition = _secondMenuImageTargetAnchoredPosition;

        // The first image is hidden and the menu viewer shown before parallax is enabled.
        _firstMenuImageRectTransform.gameObject.SetActive(false);

        _menuViewer.Show(false);
        EnableParallax();
    }
    
    private void EnableParallax() => _isParallaxEnabled = true;
    
    /// <summary>
    /// Stops the intro coroutine if the object is destroyed mid-animation.
    /// </summary>
    private void OnDestroy() => StopAllCoroutines();
    
    /// <summary>
    /// Serialized per-layer settings: the image that moves and its per-axis offset multipliers.
    /// </summary>
    [System.Serializable]
    public struct ParallaxLayer
    {
        [field: SerializeField] public Image LayerImage { get; private set; }
        [field: SerializeField] public Vector2 MovementStrength { get; private set; }
    }
}
