/*
 * Gives a scene object a hover text, a pickup flag and one UnityEvent that Interact fires, with a
 * cooldown measured in game time. The two properties only expose serialized values, and Interact
 * is the one path that changes state.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Объект, с которым игрок может взаимодействовать (подсказка, событие, перезарядка)
/// </summary>
public class InteractableObject : MonoBehaviour
{
    [Header("Взаимодействие")]
    [Tooltip("Текст подсказки при наведении")]
    [SerializeField] private string _interactionText = "Взаимодействовать";

    [Tooltip("Можно ли подобрать объект рукой")]
    [SerializeField] private bool _canPickup;

    [Tooltip("Время перезарядки после взаимодействия (сек)")]
    [SerializeField] private float _cooldown = 1f;

    [Header("События")]
    [Tooltip("Событие при взаимодействии")]
    [SerializeField] private UnityEvent _onInteract = new UnityEvent();

    /// <summary>
    /// Negative infinity makes the cooldown sum negative infinity as well, so the first Interact is
    /// never blocked, whatever _cooldown holds.
    /// </summary>
    private float _lastInteractTime = float.NegativeInfinity;

    public string InteractionText => _interactionText;
    public bool CanPickup => _canPickup;
    /// <summary>
    /// With _cooldown 1 and a last use at Time.time 10, calls are refused until Time.time reaches
    /// 11. A cooldown of 0 or less never blocks a later call.
    /// </summary>
    public bool IsOnCooldown => Time.time < _lastInteractTime + _cooldown;

    public void Interact()
    {
        if (IsOnCooldown)
        {
            Debug.Log($"[InteractableObject] {gameObject.name} на перезарядке");
            return;
        }

        // The time is stored before the event runs, so when _cooldown is positive an Interact made
        // from inside a handler is already refused.
        _lastInteractTime = Time.time;
        _onInteract?.Invoke();
    }
}
