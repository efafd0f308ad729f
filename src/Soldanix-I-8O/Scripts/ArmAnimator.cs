/*
 * Plays frame-by-frame sprite clips on a UI Image. Clips are found by name, ignoring case. Update
 * swaps sprites at each clip's frame rate; a looping clip wraps to frame 0, and a non-looping clip
 * holds its last frame, stops, and raises onAnimationEnded with the clip's name. SetActive hides
 * the image and drops the current clip, or shows it and starts the default clip again. While
 * inactive, Play refuses every name except "none".
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class ArmAnimation
{
    [Tooltip("Название анимации")]
    public string name;
    
    [Tooltip("Массив спрайтов для анимации")]
    public Sprite[] sprites;
    
    /// <summary>
    /// Clip length in seconds, for example 6 sprites at 12 frames per second gives 0.5 seconds.
    /// </summary>
    public float Duration => sprites.Length / frameRate;
    
    [Tooltip("Скорость анимации (кадров в секунду)")]
    [Range(1f, 60f)]
    public float frameRate = 12f;
    
    [Tooltip("Зациклить анимацию")]
    public bool loop = true;
}

[Serializable]
public class ArmAnimationEvent : UnityEngine.Events.UnityEvent<string> { }

public sealed class ArmAnimator : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Image _armImage;
    
    [Header("Settings")]
    [SerializeField] private string _defaultAnimationName = "idle";
    
    [Header("Animations")]
    [SerializeField] private ArmAnimation[] _animations;
    
    [Header("Events")]
    public ArmAnimationEvent onAnimationStarted;
    public ArmAnimationEvent onAnimationEnded;
    
    /// <summary>
    /// The clip being shown; it stays set after a stop, so Resume can continue from the same frame.
    /// </summary>
    private ArmAnimation _currentAnimation;
    private int _currentFrameIndex;
    private float _frameTimer;
    private bool _isPlaying;
    private bool _isActive = true;
    
    public string CurrentAnimationName => _currentAnimation?.name ?? "";
    public bool IsPlaying => _isPlaying;
    public bool IsActive => _isActive;
    public ArmAnimation CurrentAnimation => _currentAnimation;
    
    private void Awake()
    {
        if (_armImage == null)
        {
            _armImage = GetComponent<Image>();
        }
    }
    
    private void Start()
    {
        if (!string.IsNullOrEmpty(_defaultAnimationName))
        {
            Play(_defaultAnimationName);
        }
    }
    
    private void Update()
    {
        // A clip with no sprites keeps _isPlaying true but never advances, so it never raises
        // onAnimationEnded.
        if (!_isPlaying || _currentAnimation == null || _currentAnimation.sprites.Length == 0 || !_isActive)
        {
            return;
        }
        
        _frameTimer += Time.deltaTime;
        float frameTime = 1f / _currentAnimation.frameRate;
        
        if (_frameTimer >= frameTime)
        {
            // The timer is reset to zero instead of carrying over the extra time, so at most one
            // frame advances per Update. For example, a 12 fps clip (0.083 s per frame) in a 30
            // fps game advances every third Update, about every 0.1 s.
            _frameTimer = 0f;
            _currentFrameIndex++;
            
            if (_currentFrameIndex >= _currentAnimation.sprites.Length)
            {
                if (_currentAnimation.loop)
                {
                    _currentFrameIndex = 0;
                }
                else
                {
                    _currentFrameIndex = _currentAnimation.sprites.Length - 1;
                    // Stop runs before the event, so a listener can call Play on the same clip
                    // again without hitting the already-playing early return.
                    Stop();
                    onAnimationEnded?.Invoke(_currentAnimation.name);
                    return;
                }
            }
            
            _armImage.sprite = _currentAnimation.sprites[_currentFrameIndex];
        }
    }
    
    public void Play(string animationName)
    {
        if (!_isActive && animationName != "none")
        {
            Debug.LogWarning($"ArmAnimator: Невозможно воспроизвести '{animationName}' - рука отключена. Включите руку сначала.");
            return;
        }
        
        ArmAnimation animation = FindAnimation(animationName);
        
        if (animation == null)
        {
            Debug.LogWarning($"ArmAnimator: Анимация '{animationName}' не найдена!", this);
            return;
        }
        
        // Asking for the clip that is already playing does nothing, so repeated calls do not
        // restart it. A stopped or different clip restarts from frame 0.
        if (_isPlaying && _currentAnimation != null && _currentAnimation.name == animation.name)
        {
            return;
        }
        
        _currentAnimation = animation;
        _currentFrameIndex = 0;
        _frameTimer = 0f;
        _isPlaying = true;
        
        // The first frame is shown at once, so the new clip is visible before the first Update
        // tick.
        if (_currentAnimation.sprites.Length > 0)
        {
            _armImage.sprite = _currentAnimation.sprites[0];
        }
        
        onAnimationStarted?.Invoke(_currentAnimation.name);
    }
    
    public void Stop()
    {
        _isPlaying = false;
    }
    
    /// <summary>
    /// Continues from the stored frame. It does nothing after SetActive(false), because that clears
    /// the current clip.
    /// </summary>
    public void Resume()
    {
        if (_currentAnimation != null && _isActive)
        {
            _isPlaying = true;
        }
    }
    
    public void SetActive(bool active)
    {
        _isActive = active;
        _armImage.enabled = active;
        
        if (!active)
        {
            _isPlaying = false;
            _currentAnimation = null;
        }
        else
        {
            if (!string.IsNullOrEmpty(_defaultAnimationName))
            {
                Play(_defaultAnimationName);
            }
        }
    }
    
    public bool HasAnimation(string animationName)
    {
        return FindAnimation(animationName) != null;
    }
    
    public ArmAnimation GetAnimation(string animationName)
    {
        return FindAnimation(animationName);
    }
    
    public ArmAnimation GetIdleAnimation()
    {
        return FindAnimation(_defaultAnimationName);
    }
    
    private ArmAnimation FindAnimation(string name)
    {
        // Returns the first clip whose name matches, ignoring case, or null if none match.
        return Array.Find(_animations, a => a.name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }
}
