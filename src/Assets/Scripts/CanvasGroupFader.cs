/*
 * Fades a CanvasGroup between transparent and opaque over fadeDuration seconds, with one coroutine
 * running at a time. Each call stops the previous fade and starts from the current alpha, so
 * reversing midway continues from where the fade stopped. Start begins hidden through FadeOut.
 * Fading out ends by deactivating the GameObject, and FadeIn reactivates it first.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Плавное появление и скрытие CanvasGroup
/// </summary>
public class CanvasGroupFader : MonoBehaviour
{
    [Header("Настройки")]
    [SerializeField] private float fadeDuration = 1f;

    public CanvasGroup _canvasGroup;

    private Coroutine _fadeCoroutine;

    void Start()
    {
        FadeOut();
    }

    public void FadeOut()
    {
        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
        }
        // Неактивный объект уже скрыт, а корутина на нём не запускается
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        _fadeCoroutine = StartCoroutine(FadeOutCoroutine());
    }

    public void FadeIn()
    {
        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
        }
        // Корутина не запускается на неактивном объекте
        gameObject.SetActive(true);
        _fadeCoroutine = StartCoroutine(FadeInCoroutine());
    }

    private IEnumerator FadeOutCoroutine()
    {
        float elapsed = 0f;
        // Because the fade starts from the current alpha, a fade interrupted at 0.6 goes from 0.6
        // to 0 over the full fadeDuration, not over a shorter time.
        float startAlpha = _canvasGroup.alpha;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // t can go past 1 on the last frame; Lerp clamps it. With fadeDuration of 0 or less
            // the loop is skipped and the final values are set at once.
            float t = elapsed / fadeDuration;
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);
            yield return null;
        }

        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;
        gameObject.SetActive(false);
    }

    private IEnumerator FadeInCoroutine()
    {
        gameObject.SetActive(true);
        // Input is enabled immediately, before alpha rises, so the group can be clicked while it
        // is still partly transparent.
        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;

        float elapsed = 0f;
        float startAlpha = _canvasGroup.alpha;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeDuration;
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, 1f, t);
            yield return null;
        }

        _canvasGroup.alpha = 1f;
    }
}
