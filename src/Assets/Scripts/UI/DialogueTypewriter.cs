/*
 * Types a sequence of strings into a TMP text field one character at a time, optionally ticking a
 * sound, and fires an event once the sequence is exhausted. ShowText resets state and starts the
 * first string, and each later ShowNextText starts the string at the current index. A coroutine
 * reveals characters at CharsPerSecond and then advances the index. CompleteText stops the
 * coroutine, shows the whole string and advances the index itself, so skipping ahead means calling
 * CompleteText and then ShowNextText; _isTyping blocks starting a new string mid-print.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.Events;

public class DialogueTypewriter : MonoBehaviour
{
    [Header("References")]
    [Tooltip("TMP_Text компонент для вывода текста")]
    public TMP_Text TextField;
    
    [Header("Text")]
    [Tooltip("Массив текстов для последовательного вывода")]
    [TextArea(4, 8)]
    public string[] Texts;
    
    [Header("Settings")]
    [Tooltip("Скорость печати (символов в секунду)")]
    [Range(10f, 100f)]
    public float CharsPerSecond = 30f;
    
    [Tooltip("Задержка перед началом печати (секунды)")]
    [Range(0f, 1f)]
    public float StartDelay = 0.1f;
    
    /// <summary>
    /// A value of 2 plays the sound on the 2nd, 4th, 6th revealed character, and 1 plays it on
    /// each.
    /// </summary>
    [Tooltip("Интервал воспроизведения звука (каждый N-й символ)")]
    [Range(1, 5)]
    public int SoundInterval = 1;
    
    [Header("Audio")]
    [Tooltip("AudioSource для звука печати")]
    public AudioSource TypewriterAudioSource;
    
    [Tooltip("Звук печати каждого символа")]
    public AudioClip TypewriterSound;

    [Header("Unity Events")]
    [Tooltip("Срабатывает когда все тексты в массиве закончились")]
    public UnityEvent OnDialogueFinished = new UnityEvent();
    
    // Приватные переменные состояния
    private string _currentText = "";
    private bool _isTyping = false;
    private int _currentCharIndex = 0;
    /// <summary>
    /// Index of the next string to start; it advances when a string finishes, is completed or is
    /// skipped as empty, and ClearText sets it back to 0.
    /// </summary>
    private int _currentTextIndex = 0;
    private Coroutine _typingCoroutine;
    
    private void Awake()
    {
        // Автоматически получаем TMP_Text если не назначен
        if (TextField == null)
        {
            TextField = GetComponent<TMP_Text>();
        }
        
        // Убеждаемся что текст пустой в начале
        if (TextField != null)
        {
            TextField.text = "";
        }
    }
    
    /// <summary>
    /// Запустить диалог с первого текста
    /// </summary>
    public void ShowText()
    {
        if (Texts == null || Texts.Length == 0)
        {
            Debug.LogWarning("[DialogueTypewriter] Массив текстов пуст!");
            return;
        }
        
        ClearText();
        ShowNextText();
    }
    
    /// <summary>
    /// Запустить следующий текст из массива
    /// </summary>
    public void ShowNextText()
    {
        // Если есть незаконченный текст - не запускаем новый
        if (_isTyping)
        {
            Debug.LogWarning("[DialogueTypewriter] Предыдущий текст ещё не допечатан!");
            return;
        }
        
        // Проверяем наличие следующего текста
        if (Texts == null || _currentTextIndex >= Texts.Length)
        {
            // Reached once the index passes the last string, so the finish event fires on the
            // ShowNextText call after the last string has printed, and again on each further call.
            OnDialogueFinished?.Invoke();
            return;
        }
        
        string nextText = Texts[_currentTextIndex];
        
        // Null or empty entries are skipped by advancing the index and retrying, so a run of them
        // is walked past recursively until a printable string or the end is found.
        if (string.IsNullOrEmpty(nextText))
        {
            Debug.LogWarning($"[DialogueTypewriter] Текст под индексом {_currentTextIndex} пуст!");
            _currentTextIndex++;
            ShowNextText();
            return;
        }
        
        // Запускаем печать текста
        _currentText = nextText;
        _currentCharIndex = 0;
        _isTyping = true;
        
        if (TextField != null)
        {
            TextField.text = "";
        }
        
        _typingCoroutine = StartCoroutine(TypingCoroutine());
    }
    
    /// <summary>
    /// Завершить печать текста немедленно
    /// </summary>
    public void CompleteText()
    {
        if (!_isTyping)
        {
            return;
        }
        
        if (_typingCoroutine != null)
        {
            StopCoroutine(_typingCoroutine);
        }
        
        if (TextField != null)
        {
            TextField.text = _currentText;
        }
        
        // The index is advanced here because the stopped coroutine never reaches its own
        // increment, so each string advances the index once.
        _currentCharIndex = _currentText.Length;
        _isTyping = false;
        _typingCoroutine = null;
        _currentTextIndex++;
    }
    
    /// <summary>
    /// Возвращает true если текст сейчас печатается
    /// </summary>
    public bool IsTyping => _isTyping;
    
    /// <summary>
    /// Очистить текст и сбросить состояние
    /// </summary>
    public void ClearText()
    {
        if (_typingCoroutine != null)
        {
            StopCoroutine(_typingCoroutine);
        }
        
        _isTyping = false;
        _currentText = "";
        _currentCharIndex = 0;
        _currentTextIndex = 0;
        _typingCoroutine = null;
        
        if (TextField != null)
        {
            TextField.text = "";
        }
    }
    
    private IEnumerator TypingCoroutine()
    {
        // Задержка перед началом печати
        yield return new WaitForSeconds(StartDelay);
        
        float charTimer = 0f;
        int soundCounter = 0;
        
        // The _isTyping check lets the loop end if the flag is cleared while the coroutine is
        // suspended.
        while (_currentCharIndex < _currentText.Length && _isTyping)
        {
            charTimer += Time.deltaTime;
            
            // Печатаем символы с интервалом
            while (charTimer >= (1f / CharsPerSecond))
            {
                charTimer -= (1f / CharsPerSecond);
                
                if (_currentCharIndex < _currentText.Length)
                {
                    _currentCharIndex++;
                    
                    if (TextField != null)
                    {
                        // The visible text is rebuilt as the first _currentCharIndex characters of
                        // the current string on each step.
                        TextField.text = _currentText.Substring(0, _currentCharIndex);
                    }
                    
                    // Воспроизводим звук с учётом интервала
                    soundCounter++;
                    if (TypewriterAudioSource != null && TypewriterSound != null && soundCounter >= SoundInterval)
                    {
                        TypewriterAudioSource.PlayOneShot(TypewriterSound);
                        soundCounter = 0;
                    }
                }
            }
            
            yield return null;
        }
        
        // Гарантируем что весь текст добавлен
        if (TextField != null && _isTyping)
        {
            TextField.text = _currentText;
        }
        
        _isTyping = false;
        _typingCoroutine = null;
        
        // Переходим к следующему индексу
        _currentTextIndex++;
    }
}
