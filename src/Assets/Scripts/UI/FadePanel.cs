using UnityEngine;

/// <summary>
/// Плавное открытие/закрытие панели через CanvasGroup
/// </summary>
public class FadePanel : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Время открытия/закрытия в секундах")]
    [SerializeField] private float fadeDuration = 0.5f;
    
    [Tooltip("Кривая анимации (опционально)")]
    [SerializeField] private AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    [Header("References")]
    [SerializeField] private CanvasGroup canvasGroup;
    
    private bool isFading = false;
    private bool isOpening = false;
    private float fadeTimer = 0f;
    private float currentDuration = 0f;
    private float startAlpha = 0f;
    private float targetAlpha = 0f;
    
    private void Awake()
    {
        // Автоматически получаем CanvasGroup если не назначен
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        
        // Если нет CanvasGroup - добавляем
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }
    
    /// <summary>
    /// Плавно открыть панель
    /// </summary>
    /// <param name="duration">Время открытия (если не указано - используется fadeDuration)</param>
    public void Open(float duration = -1f)
    {
        // Включаем объект (сначала прозрачный)
        canvasGroup.gameObject.SetActive(true);
        
        // A duration of zero or less, including the default -1, falls back to fadeDuration.
        currentDuration = duration > 0 ? duration : fadeDuration;
        
        isFading = true;
        isOpening = true;
        fadeTimer = 0f;
        startAlpha = canvasGroup.alpha;
        targetAlpha = 1f;
        
        // Активируем интерактивность и блокировку raycasts
        canvasGroup.interactable = true;
        // Open enables input immediately. Close only disables input when its fade completes, so
        // the panel stays clickable while fading out.
        canvasGroup.blocksRaycasts = true;
    }
    
    /// <summary>
    /// Плавно закрыть панель
    /// </summary>
    /// <param name="duration">Время закрытия (если не указано - используется fadeDuration)</param>
    public void Close(float duration = -1f)
    {
        currentDuration = duration > 0 ? duration : fadeDuration;
        
        isFading = true;
        isOpening = false;
        fadeTimer = 0f;
        startAlpha = canvasGroup.alpha;
        // Starting from the current alpha lets a reversal mid-fade continue smoothly. For example,
        // from 0.4, Close fades 0.4→0 over the full duration.
        targetAlpha = 0f;
    }
    
    /// <summary>
    /// Мгновенно открыть панель (без анимации)
    /// </summary>
    public void OpenInstant()
    {
        // Останавливаем анимацию если идёт
        StopFade();
        
        // Мгновенно показываем
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Мгновенно закрыть панель (без анимации)
    /// </summary>
    public void CloseInstant()
    {
        // Останавливаем анимацию если идёт
        StopFade();
        
        // Мгновенно скрываем
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Прервать текущую анимацию
    /// </summary>
    public void StopFade()
    {
        // Alpha and interactivity stay wherever the interrupted fade left them.
        isFading = false;
    }
    
    /// <summary>
    /// The fade is driven per frame by these fields, and a new Open or Close simply overwrites
    /// them.
    /// </summary>
    private void Update()
    {
        if (!isFading)
            return;
        
        fadeTimer += Time.deltaTime;
        // Time is clamped to 0..1 before the curve maps it to fade progress.
        float t = Mathf.Clamp01(fadeTimer / currentDuration);
        
        // Применяем кривую анимации
        if (fadeCurve != null && fadeCurve.length > 0)
        {
            // An empty curve leaves t unchanged, giving a linear fade.
            t = fadeCurve.Evaluate(t);
        }
        
        // Плавное изменение alpha
        canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
        
        // Проверяем завершение анимации
        if (fadeTimer >= currentDuration)
        {
            isFading = false;
            // This snaps to the exact target so curve or rounding error never leaves a partial
            // alpha.
            canvasGroup.alpha = targetAlpha;
            
            if (isOpening)
            {
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                // Если закрылись - блокируем интерактивность
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
                // If the CanvasGroup is on this object, deactivation also stops Update until Open
                // reactivates it.
                canvasGroup.gameObject.SetActive(false);
            }
        }
    }
    
    // Для удобства тестирования в редакторе
    private void OnValidate()
    {
        // This fills the reference in the editor. Awake additionally adds a CanvasGroup at runtime
        // if none exists.
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
    }
}
