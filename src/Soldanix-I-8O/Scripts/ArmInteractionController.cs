/*
 * Links item pickup to arm animation. InteractWith plays the "pickup" clip and, after
 * _interactionDelay seconds, calls Interact on the stored object. The controller listens to the
 * animator's onAnimationEnded from Start until OnDestroy. When a pickup ends while an item is held
 * it switches to "holding"; when any other clip except "holding" ends it returns to the animator's
 * default clip. StartHolding and DropItem set the holding flag.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class ArmInteractionController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ArmAnimator _armAnimator;
    
    [Header("Interaction Settings")]
    [Tooltip("Задержка перед взаимодействием")]
    [SerializeField] private float _interactionDelay = 0.3f;
    
    private InteractableObject _pendingInteractable;
    private bool _isHoldingItem = false;
    
    private void Start()
    {
        if (_armAnimator != null)
        {
            _armAnimator.onAnimationEnded.AddListener(OnAnimationEnded);
        }
    }
    
    private void OnDestroy()
    {
        if (_armAnimator != null)
        {
            _armAnimator.onAnimationEnded.RemoveListener(OnAnimationEnded);
        }
    }
    
    public void InteractWith(InteractableObject interactable)
    {
        if (interactable == null || !interactable.CanPickup)
        {
            return;
        }
        
        // Only one object can be pending. A second call within the delay replaces it, so the first
        // scheduled call interacts with the newer object and the later call finds nothing pending.
        _pendingInteractable = interactable;
        
        _armAnimator.Play("pickup");
        
        Invoke(nameof(ExecuteInteraction), _interactionDelay);
    }
    
    private void ExecuteInteraction()
    {
        if (_pendingInteractable != null)
        {
            _pendingInteractable.Interact();
            _pendingInteractable = null;
        }
    }
    
    public bool IsHoldingItem => _isHoldingItem;
    
    public void PlayAnimation(string animationName)
    {
        if (_armAnimator != null)
        {
            _armAnimator.Play(animationName);
        }
    }
    
    public void SetArmActive(bool active)
    {
        if (_armAnimator != null)
        {
            _armAnimator.SetActive(active);
        }
    }
    
    /// <summary>
    /// Only non-looping clips raise this event. "holding" ending leaves the arm as it is, and a
    /// pickup with no held item falls back to the default clip, or "idle" if the default name is
    /// not found.
    /// </summary>
    private void OnAnimationEnded(string animationName)
    {
        if (animationName == "pickup" && _isHoldingItem)
        {
            _armAnimator.Play("holding");
        }
        else if (animationName != "holding")
        {
            _armAnimator.Play(_armAnimator.GetIdleAnimation()?.name ?? "idle");
        }
    }
    
    public void StartHolding()
    {
        _isHoldingItem = true;
        if (_armAnimator != null)
        {
            _armAnimator.Play("holding");
        }
    }
    
    public void DropItem()
    {
        _isHoldingItem = false;
        if (_armAnimator != null)
        {
            // The flag is already false here, so when this pickup clip ends, OnAnimationEnded
            // sends the arm back to idle instead of to holding.
            _armAnimator.Play("pickup");
        }
    }
}
