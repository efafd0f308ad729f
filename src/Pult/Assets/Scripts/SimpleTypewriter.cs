/*
 * Each time the component is enabled, restarts a coroutine that clears TextField, appends
 * TextToType one character per step and plays an optional sound for each character.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class SimpleTypewriter : MonoBehaviour
{
    [Header("References")]
    public TMP_Text TextField;
    
    [Header("Settings")]
    [Range(10f, 100f)]
    public float CharsPerSecond = 30f;
    
    [Header("Text")]
    [TextArea(4, 8)]
    public string TextToType;
    
    [Header("Audio")]
    public AudioSource TypewriterAudioSource;
    public AudioClip TypewriterSound;
    
    private Coroutine _typingCoroutine;
    
    private void OnEnable()
    {
        if (TextField == null)
        {
            // Falls back to a TMP_Text on the same GameObject when none is assigned in the
            // inspector.
            TextField = GetComponent<TMP_Text>();
        }
        
        if (TextField != null && !string.IsNullOrEmpty(TextToType))
        {
            if (_typingCoroutine != null)
            {
                // Stops a previous run so two coroutines never append into the same field at once.
                StopCoroutine(_typingCoroutine);
            }
            _typingCoroutine = StartCoroutine(TypingCoroutine());
        }
    }
    
    private IEnumerator TypingCoroutine()
    {
        TextField.text = "";
        
        for (int i = 0; i < TextToType.Length; i++)
        {
            TextField.text += TextToType[i];
            
            if (TypewriterAudioSource != null && TypewriterSound != null)
            {
                TypewriterAudioSource.PlayOneShot(TypewriterSound);
            }
            
            // The delay is 1/CharsPerSecond, so the default 30 waits about 0.033 seconds per
            // character.
            yield return new WaitForSeconds(1f / CharsPerSecond);
        }
    }
}
