/*
 * Fires inspector-assigned UnityEvents when a collider with a chosen tag enters or leaves this
 * object's collider, optionally only on the first entry. A private flag records that the enter
 * event has fired. ResetTrigger clears it so a one-time trigger can fire again, and the editor
 * gizmo turns red once it is set.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class TriggerEvent : MonoBehaviour
{
    [Header("Настройки триггера")]
    [Tooltip("Определяет, какой объект может активировать триггер")]
    [SerializeField] private string playerTag = "Player";
    [Tooltip("Если включено, триггер сработает только один раз")]
    [SerializeField] private bool oneTimeOnly = true;
    
    [Header("Событие при входе в триггер")]
    [SerializeField] private UnityEvent onTriggerEnterEvent;
    
    [Header("Событие при выходе из триггера")]
    [SerializeField] private UnityEvent onTriggerExitEvent;
    
    [Header("Дополнительные опции")]
    [Tooltip("Показать визуальную подсказку в редакторе")]
    [SerializeField] private bool showDebug = true;
    
    private bool _hasTriggered = false;


    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;
            
        // Only the enter path is gated, so exit events still fire on every exit even after a
        // one-time trigger is spent.
        if (oneTimeOnly && _hasTriggered)
            return;
        
        onTriggerEnterEvent?.Invoke();
        // Set even when oneTimeOnly is off; in that case it only drives the gizmo colour.
        _hasTriggered = true;
        
        if (showDebug)
        {
            Debug.Log($"Триггер активирован объектом: {other.gameObject.name}", this);
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;
        
        onTriggerExitEvent?.Invoke();

        if (showDebug)
        {
            Debug.Log($"Объект вышел из триггера: {other.gameObject.name}", this);
        }
    }
    
    /// <summary>
    /// Сброс состояния триггера (можно вызвать из других скриптов)
    /// </summary>
    public void ResetTrigger()
    {
        _hasTriggered = false;
    }
    
    private void OnDrawGizmos()
    {
        if (!showDebug)
            return;
            
        Collider col = GetComponent<Collider>();
        if (col == null)
            return;
            
        Gizmos.color = _hasTriggered ? Color.red : Color.green;
        
        // Only box, sphere and capsule shapes get a gizmo. A capsule is drawn as one sphere of its
        // radius, the sphere shapes use world position plus center without rotation or scale, and
        // the box uses the full local-to-world matrix.
        if (col is BoxCollider box)
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(box.center, box.size);
        }
        else if (col is SphereCollider sphere)
        {
            Gizmos.DrawWireSphere(transform.position + sphere.center, sphere.radius);
        }
        else if (col is CapsuleCollider capsule)
        {
            Gizmos.DrawWireSphere(transform.position + capsule.center, capsule.radius);
        }
    }

    /// <summary>
    /// Runs when the component is added or reset in the editor; setting isTrigger is what makes
    /// Unity send OnTriggerEnter and OnTriggerExit instead of collision callbacks.
    /// </summary>
    private void Reset()
    {
        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.isTrigger = true;
        }
    }
}
