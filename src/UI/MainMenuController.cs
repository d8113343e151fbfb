/*
 * Runs the main menu. On Start it resolves the input service from the DI container, enables the
 * main menu map, wires both buttons and starts DOTween animations: the logo, the background, and a
 * fade-in of the screen and the music. Each frame it shifts parallaxRoot against the pointer
 * position read from the input service, smoothing toward the target. Start and Exit both fade the
 * music out and the fader in, then load the Gameplay scene or quit. OnDestroy disables both input
 * maps, removes the start and exit listeners and kills every tween.
 */
using DG.Tweening;
using Code.DI;
using Code.Input;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Code.UI
{
    public class MainMenuController : MonoBehaviour
    {
        [SerializeField] private TMP_Text logotype;
        [SerializeField] private Button startGameButton;
        [SerializeField] private Button exitButton;
        /// <summary>
        /// Offset in local units when the pointer sits at a screen edge.
        /// </summary>
        [SerializeField] private float parallaxStrength = 25f;
        /// <summary>
        /// Per-second factor for how fast the offset closes in on its target.
        /// </summary>
        [SerializeField] private float parallaxSharpness = 15f;
        [SerializeField] private Transform parallaxRoot;

        [SerializeField] private Image fader;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private float logoAppearDuration = 0.3f;
        [SerializeField] private float logoPunchScale = 1.2f;
        [SerializeField] private float logoPunchDuration = 0.2f;
        [SerializeField] private float backgroundZoomSpeed = 15f;

        private Vector3 _targetParallaxOffset;
        private Vector3 _currentParallaxOffset;
        private IInputService _inputService;
        
        private AudioSource _audioSource;

        private void Start()
        {
            _inputService = FindFirstObjectByType<DIContainer>().Resolve<IInputService>();
            _inputService.EnableMap(ActionMapping.MainMenu);
            
            // The first AudioSource found in the scene serves as the music source whose volume the
            // fades drive.
            _audioSource = FindFirstObjectByType<AudioSource>();
            
            SetupButtons();
            AnimateLogo();
            AnimateBackground();
            FadeIn();
        }

        private void SetupButtons()
        {
            startGameButton.onClick.AddListener(OnStartGameClicked);
            exitButton.onClick.AddListener(OnExitButtonClicked);

            AddButtonClickEffect(startGameButton);
            AddButtonClickEffect(exitButton);
        }

        private void AddButtonClickEffect(Button button)
        {
            var rect = button.GetComponent<RectTransform>();
            button.onClick.AddListener(() =>
            {
                rect.DOPunchScale(Vector3.one * 0.2f, 0.1f, 5, 0.5f);
            });
        }

        private void AnimateLogo()
        {
            var rect = logotype.rectTransform;
            var originalColor = logotype.color;

            rect.localScale = Vector3.zero;
            // The logo starts at zero scale and fully transparent.
            logotype.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0f);

            var animSequence = DOTween.Sequence();
            // Overshoots to logoPunchScale while fading in over logoAppearDuration, then settles
            // to scale 1 over 0.1 seconds.
            animSequence.Append(
                rect.DOScale(logoPunchScale, logoAppearDuration)
                    .SetEase(Ease.OutQuint))
                .Join(
                     logotype.DOColor(originalColor, logoAppearDuration)
                    .SetEase(Ease.OutQuint))
                .Append(
                rect
                    .DOScale(1f, 0.1f)
                    .SetEase(Ease.InOutSine));

            // After the intro, the logo pulses without end and its alpha swings between the
            // original value and 0.8 until OnDestroy kills the tweens.
            animSequence.OnComplete(() =>
            {
                rect
                    .DOPunchScale(Vector3.one * 0.1f, 0.3f, 3, 0.5f)
                    .SetLoops(-1)
                    .SetEase(Ease.InOutSine);

                logotype
                    .DOColor(new Color(originalColor.r, originalColor.g, originalColor.b, 0.8f), 0.2f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(Ease.InOutSine);
            });
        }

        private void AnimateBackground()
        {
            if (backgroundImage == null) return;

            var rect = backgroundImage.rectTransform;

            // backgroundZoomSpeed is the length in seconds of each zoom leg, so a larger value
            // zooms more slowly.
            rect.DOScale(1.3f, backgroundZoomSpeed)
                .SetEase(Ease.InOutQuad)
                .SetLoops(-1, LoopType.Yoyo);

            // Rocks back and forth between the start rotation and 2 degrees on a 10-second leg.
            rect.DORotate(new Vector3(0, 0, 2f), 10f)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        private void FadeIn()
        {
            _audioSource.volume = 0f;
            
            _audioSource.DOFade(1f, 0.5f)
                .SetEase(Ease.OutQuint);
            
            // The fader starts opaque black and clears over 0.5 seconds.
            fader.color = new Color(0f, 0f, 0f, 1f);
            fader
                .DOFade(0f, 0.5f)
                .SetEase(Ease.OutQuint);
            // Set at once rather than after the fade, so clicks are not blocked by the fader while
            // it clears.
            fader.raycastTarget = false;
        }

        private void Update()
        {
            HandleParallax();
        }

        private void HandleParallax()
        {
            if (!parallaxRoot)
                return;
            
            var mousePos = _inputService.MainMenuParallax;
            var center = new Vector2(Screen.width / 2f, Screen.height / 2f);

            // Guards the division below against a zero-sized screen.
            if (center.x == 0 || center.y == 0)
                return;

            // Example: on a 1920x1080 screen with the pointer at (1440, 540), the centre is (960,
            // 540), normalized is (0.5, 0) and the target is (-12.5, 0, 0) at strength 25.
            var normalized = (mousePos - center) / center;
            _targetParallaxOffset = new Vector3(-normalized.x * parallaxStrength, -normalized.y * parallaxStrength, 0);

            // Each frame moves deltaTime times sharpness of the remaining gap: at 60 fps and 15, a
            // quarter of it.
            _currentParallaxOffset = Vector3.Lerp(_currentParallaxOffset, _targetParallaxOffset,
                Time.deltaTime * parallaxSharpness);

            parallaxRoot.localPosition = _currentParallaxOffset;
        }

        private void OnStartGameClicked()
        {
            startGameButton.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f, 5, 0.5f);
            FadeOutAndLoad("Gameplay");
        }

        private void OnExitButtonClicked()
        {
            exitButton.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f, 5, 0.5f);
            FadeOutAndQuit();
        }

        private void FadeOutAndLoad(string sceneName)
        {
            // Turns pointer hits back on for the fader, which FadeIn had switched off.
            fader.raycastTarget = true;
            DOTween.Sequence()
                .Join(
                    _audioSource.DOFade(0f, 0.3f)
                        .SetEase(Ease.InQuint))
                .Join(
                    fader
                        .DOFade(1f, 0.3f)
                        .SetEase(Ease.InQuint))
                .OnComplete(() => { SceneManager.LoadScene(sceneName); });
        }

        private void FadeOutAndQuit()
        {
            fader.raycastTarget = true;
            DOTween.Sequence()
                .Join(
                    _audioSource.DOFade(0f, 0.3f)
                        .SetEase(Ease.InQuint))
                .Join(
                    fader
                        .DOFade(1f, 0.3f)
                        .SetEase(Ease.InQuint))
                .OnComplete(Application.Quit);
        }

        private void OnDestroy()
        {
            _inputService?.DisableMap(ActionMapping.MainMenu);
            _inputService?.DisableMap(ActionMapping.Gameplay);

            startGameButton?.onClick.RemoveListener(OnStartGameClicked);
            exitButton?.onClick.RemoveListener(OnExitButtonClicked);

            // Kills every active tween globally, including the endless logo and background loops.
            DOTween.KillAll();
        }
    }
}
