using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Events;

/// <summary>
/// Контроллер интро-видео с логотипом студии/компании
/// </summary>
public class VideoLogoController : MonoBehaviour
{
    [Header("References")]
    [Tooltip("VideoPlayer для воспроизведения ролика")]
    public VideoPlayer VideoPlayer;

    [Tooltip("CanvasGroup с логотипом (видео)")]
    public CanvasGroup LogoCanvasGroup;

    [Header("References")]
    [Tooltip("DisclaimerManager для показа дисклеймера после видео")]
    public DisclaimerManager DisclaimerManager;

    [Header("Unity Events")]
    [Tooltip("Срабатывает после завершения видео (для совместимости)")]
    public UnityEvent OnVideoFinished = new UnityEvent();

    void Awake()
    {
        // Автоматический поиск CanvasGroup с логотипом
        if (LogoCanvasGroup == null)
        {
            // Both lookups fall back to components on this same object.
            LogoCanvasGroup = GetComponent<CanvasGroup>();
        }

        // Автоматический поиск VideoPlayer
        if (VideoPlayer == null)
        {
            VideoPlayer = GetComponent<VideoPlayer>();
        }
    }

    void Start()
    {
        // Подписываемся на событие окончания видео
        if (VideoPlayer != null)
        {
            // loopPointReached fires at the end of the clip, and again on every pass if the player
            // loops.
            VideoPlayer.loopPointReached += OnVideoEnd;
        }

        // Логотип всегда виден
        if (LogoCanvasGroup != null)
        {
            // The logo is shown fully opaque but does not take input or block raycasts.
            LogoCanvasGroup.alpha = 1f;
            LogoCanvasGroup.interactable = false;
            LogoCanvasGroup.blocksRaycasts = false;
            LogoCanvasGroup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Вызывается по завершении воспроизведения видео
    /// Показывает дисклеймер вместо перехода к экрану запуска
    /// </summary>
    void OnVideoEnd(VideoPlayer source)
    {
        // Показываем дисклеймер
        if (DisclaimerManager != null)
        {
            // The disclaimer is shown before OnVideoFinished listeners run.
            DisclaimerManager.ShowDisclaimer();
        }

        // Вызываем события для совместимости
        OnVideoFinished?.Invoke();
    }

    void OnDestroy()
    {
        // Отписываемся от событий
        if (VideoPlayer != null)
        {
            // Unsubscribes so a destroyed controller is not called when the clip ends.
            VideoPlayer.loopPointReached -= OnVideoEnd;
        }
    }
}
