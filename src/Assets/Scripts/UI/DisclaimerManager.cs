/*
 * Runs an intro sequence on CanvasGroups: fade the logo out, fade the disclaimer in, hold it, fade
 * it out, then fade the menu in and raise OnDisclaimerFinished. Start hides the disclaimer and
 * menu so the sequence begins from alpha 0. ShowDisclaimer launches the sequence coroutine, and
 * each step waits for the shared fade helper to finish before the next begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DisclaimerManager : MonoBehaviour
{
    [Header("Canvas Groups")]
    [Tooltip("CanvasGroup с логотипом (видео)")]
    public CanvasGroup LogoCanvasGroup;
    
    [Tooltip("CanvasGroup с дисклеймером")]
    public CanvasGroup Disclaimer;
    
    [Tooltip("CanvasGroup с меню")]
    public CanvasGroup Menu;
    
    [Header("Settings")]
    [Tooltip("Длительность плавного перехода (секунды)")]
    public float FadeDuration = 1f;
    
    [Tooltip("Время показа дисклеймера перед переходом к меню (секунды)")]
    public float DisclaimerDelay = 2f;
    
    [Header("Unity Events")]
    [Tooltip("Срабатывает после завершения дисклеймера (когда открывается меню)")]
    public UnityEvent OnDisclaimerFinished = new UnityEvent();
    
    /// <summary>
    /// Set for the whole sequence so repeated ShowDisclaimer calls during it are ignored; it clears
    /// after the event fires, so a later call can run the sequence again.
    /// </summary>
    private bool _isTransitioning = false;
    
    private void Start()
    {
        // Скрываем дисклеймер и меню по умолчанию
        if (Disclaimer != null)
        {
            Disclaimer.alpha = 0f;
            Disclaimer.interactable = false;
            Disclaimer.blocksRaycasts = false;
            Disclaimer.gameObject.SetActive(false);
        }
        
        if (Menu != null)
        {
            Menu.alpha = 0f;
            Menu.interactable = false;
            Menu.blocksRaycasts = false;
            Menu.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Запустить отображение дисклеймера с переходом от логотипа
    /// UnityEvent может вызывать эту функцию
    /// </summary>
    public void ShowDisclaimer()
    {
        if (_isTransitioning)
            return;
        
        StartCoroutine(ShowDisclaimerCoroutine());
    }
    
    /// <summary>
    /// Корутина плавного перехода
    /// </summary>
    private IEnumerator ShowDisclaimerCoroutine()
    {
        _isTransitioning = true;
        
        // Плавное скрытие логотипа
        if (LogoCanvasGroup != null)
        {
            yield return StartCoroutine(FadeCanvasGroup(LogoCanvasGroup, 1f, 0f));
            LogoCanvasGroup.gameObject.SetActive(false);
        }
        
        // Появление дисклеймера
        if (Disclaimer != null)
        {
            Disclaimer.gameObject.SetActive(true);
            yield return StartCoroutine(FadeCanvasGroup(Disclaimer, 0f, 1f));
        }
        
        // Ждём время показа дисклеймера
        yield return new WaitForSeconds(DisclaimerDelay);
        
        // Плавное скрытие дисклеймера
        if (Disclaimer != null)
        {
            yield return StartCoroutine(FadeCanvasGroup(Disclaimer, 1f, 0f));
            Disclaimer.gameObject.SetActive(false);
        }
        
        // Появление меню
        if (Menu != null)
        {
            Menu.gameObject.SetActive(true);
            yield return StartCoroutine(FadeCanvasGroup(Menu, 0f, 1f));
        }

        OnDisclaimerFinished?.Invoke();
        
        _isTransitioning = false;
    }

    /// <summary>
    /// Плавно изменяет alpha канваса
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float from, float to)
    {
        if (canvasGroup == null)
            yield break;
        
        float elapsed = 0f;
        
        // If FadeDuration is 0 or less the loop is skipped and the group snaps to the target. With
        // FadeDuration 1 and a 0.25 s frame, fading from 1 to 0 gives alpha 0.75 after the first
        // frame.
        while (elapsed < FadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / FadeDuration);
            canvasGroup.alpha = Mathf.Lerp(from, to, t);
            yield return null;
        }
        
        canvasGroup.alpha = to;
        // Input is enabled only when a group ends fully visible; a fade-out leaves it
        // non-interactive and transparent to raycasts.
        canvasGroup.interactable = to >= 1f;
        canvasGroup.blocksRaycasts = to >= 1f;
    }
}
