/*
 * Each frame casts a ray from the player camera to find an InteractableObject, then shows or hides
 * its prompt text. On an Interact press it calls the target's Interact method and raises
 * onObjectInteracted with it. Update skips the ray, clearing the target and hiding the prompt,
 * while a sword is equipped or a dialogue is running. The dialogue start and end handlers only
 * log, and the end handler also re-enables the Interact action if it was turned off. Awake fills
 * in the camera and weapon switcher when they are left unassigned. OnEnable must run
 * InitializeInput before Update can react to presses.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using TMPro;
using DialogueSystem;
using DialogueSystem.Core;

/// <summary>
/// Менеджер взаимодействия с объектами в сцене.
/// Отвечает за raycast, подсказку и вызов события взаимодействия.
/// </summary>
public sealed class InteractionManager : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Input Action Asset")]
    [SerializeField] private InputActionAsset _inputActions;

    [Tooltip("Transform камеры игрока")]
    [SerializeField] private Transform _playerCamera;

    [Tooltip("Weapon Switcher для проверки оружия")]
    [SerializeField] private WeaponSwitcher _weaponSwitcher;

    [Tooltip("Отображение подсказки")]
    public GameObject InteractionPanel;
    [SerializeField] private TMP_Text _interactionText;

    [Header("Settings")]
    [Tooltip("Дистанция взаимодействия")]
    [SerializeField, Range(1f, 20f)] private float _interactionDistance = 3f;

    [Tooltip("Слой объектов для взаимодействия")]
    [SerializeField] private LayerMask _interactableLayer = ~0;

    [Header("Events")]
    [Tooltip("Событие при нажатии на объект")]
    [SerializeField] private UnityEvent<InteractableObject> _onObjectInteracted;

    /// <summary>
    /// Read-only access to the serialized event so code can add listeners; it fires right after the
    /// target's own Interact call.
    /// </summary>
    public UnityEvent<InteractableObject> onObjectInteracted => _onObjectInteracted;

    // Private fields
    private InputAction _interactAction;
    /// <summary>
    /// Holds the object under the crosshair from the latest raycast, or null; Update,
    /// CheckForInteractable and GetCurrentInteractable all read it.
    /// </summary>
    private InteractableObject _currentInteractable;
    private RaycastHit _hit;

    private void Awake()
    {
        if (_inputActions == null)
        {
            Debug.LogError("InteractionManager: Input Actions не назначены!", this);
        }

        // Автонахождение камеры
        if (_playerCamera == null)
        {
            // GetComponentInChildren also checks this GameObject itself, so a camera on the same
            // object counts.
            var cam = GetComponentInChildren<Camera>();
            if (cam != null)
            {
                _playerCamera = cam.transform;
            }
        }

        // Автонахождение WeaponSwitcher
        if (_weaponSwitcher == null)
        {
            _weaponSwitcher = GetComponent<WeaponSwitcher>();
        }
    }

    private void InitializeInput()
    {
        if (_inputActions == null) return;

        // Passing true makes both lookups throw instead of returning null when the Player map or
        // the Interact action is missing, so a misnamed asset fails at enable time.
        var playerMap = _inputActions.FindActionMap("Player", true);
        _interactAction = playerMap.FindAction("Interact", true);

        Debug.Log($"[InteractionManager] InitializeInput: _interactAction = {_interactAction != null}");

        if (_interactAction != null)
        {
            _interactAction.Enable();
            Debug.Log("[InteractionManager] Interact action включён");
        }
    }
    
    private void OnEnable()
    {
        // The action reference is resolved again on every enable, before the whole asset is
        // enabled below.
        InitializeInput();
        if (_inputActions != null)
        {
            _inputActions.Enable();
            Debug.Log("[InteractionManager] Input Actions включены");
        }
        else
        {
            Debug.LogError("[InteractionManager] _inputActions is null in OnEnable!");
        }
        
        // Подписываемся на события диалога
        DialogueEventManager.OnDialogueEnd += OnDialogueEnded;
        DialogueEventManager.OnDialogueStart += OnDialogueStarted;
    }
    
    private void OnDisable()
    {
        if (_inputActions != null)
        {
            // This disables every action map in the asset, not only the Interact action.
            _inputActions.Disable();
        }
        
        // Отписываемся от событий
        DialogueEventManager.OnDialogueEnd -= OnDialogueEnded;
        DialogueEventManager.OnDialogueStart -= OnDialogueStarted;
    }
    
    /// <summary>
    /// Only logs; interaction is actually suppressed by the IsDialogueRunning check in Update.
    /// </summary>
    private void OnDialogueStarted(DialogueData dialogue)
    {
        Debug.Log("[InteractionManager] Диалог начался, отключаю взаимодействие");
    }
    
    private void OnDialogueEnded(DialogueData dialogue)
    {
        Debug.Log("[InteractionManager] Диалог закончен, проверяю Input Action...");
        
        // Проверяем состояние Input Action
        if (_interactAction != null)
        {
            Debug.Log($"[InteractionManager] _interactAction.enabled = {_interactAction.enabled}");
        }
        
        // Принудительно включаем заново
        if (_interactAction != null && !_interactAction.enabled)
        {
            _interactAction.Enable();
            Debug.Log("[InteractionManager] Принудительно включил _interactAction!");
        }
    }
    
    private void Update()
    {
        // Проверяем, есть ли в руках меч
        if (IsSwordInHand())
        {
            HidePrompt();
            _currentInteractable = null;
            return;
        }

        // Не взаимодействуем, если идёт диалог
        if (DialogueEventManager.IsDialogueRunning)
        {
            HidePrompt();
            _currentInteractable = null;
            return;
        }
        
        // Проверяем, не выключился ли Input Action
        if (_interactAction != null && !_interactAction.enabled)
        {
            Debug.LogWarning("[InteractionManager] Interact action disabled! Включаю...");
            _interactAction.Enable();
        }
        
        // Raycasting before the press check means a press acts on whatever is under the crosshair
        // in this same frame.
        CheckForInteractable();
        
        // Проверяем нажатие Interact через Input Action
        if (_interactAction != null && _interactAction.WasPressedThisFrame() && _currentInteractable != null)
        {
            Debug.Log($"[InteractionManager] Взаимодействие с {_currentInteractable.gameObject.name}");
            _currentInteractable.Interact();
            _onObjectInteracted?.Invoke(_currentInteractable);
        }
        else if (_interactAction != null && _interactAction.WasPressedThisFrame())
        {
            Debug.Log($"[InteractionManager] Нажата кнопка, но _currentInteractable = null");
        }

    }

    /// <summary>
    /// Looks for a switcher in order: the cached reference, then a WeaponSwitcher on this object,
    /// which is cached for later frames. Failing both, any active object tagged Weapon counts as a
    /// sword in hand.
    /// </summary>
    private bool IsSwordInHand()
    {
        if (_weaponSwitcher != null)
        {
            return _weaponSwitcher.IsSwordEquipped;
        }

        // Автонахождение в первую очередь
        var switcher = GetComponent<WeaponSwitcher>();
        if (switcher != null)
        {
            _weaponSwitcher = switcher;
            return _weaponSwitcher.IsSwordEquipped;
        }

        // Если не найден, проверяем наличие объекта Weapon с тегом
        var weaponObj = GameObject.FindGameObjectWithTag("Weapon");
        if (weaponObj != null && weaponObj.activeInHierarchy)
        {
            return true;
        }

        return false;
    }

    private void CheckForInteractable()
    {
        // Writes into the _hit field so the last hit is kept. Only the hit collider's own
        // GameObject is searched for InteractableObject, not its parents.
        if (Physics.Raycast(_playerCamera.position, _playerCamera.forward, out _hit, _interactionDistance, _interactableLayer))
        {
            _currentInteractable = _hit.collider.GetComponent<InteractableObject>();
            
            if (_currentInteractable != null)
            {
                Debug.Log($"[InteractionManager] Найден объект: {_currentInteractable.gameObject.name}, IsOnCooldown={_currentInteractable.IsOnCooldown}");
                ShowPrompt(_currentInteractable.InteractionText);
            }
            else
            {
                Debug.Log($"[InteractionManager] Hit найден, но нет InteractableObject на {_hit.collider.gameObject.name}");
                HidePrompt();
                _currentInteractable = null;
            }
        }
        else
        {
            HidePrompt();
            _currentInteractable = null;
        }
    }

    private void ShowPrompt(string text)
    {
        if (_interactionText != null && InteractionPanel != null)
        {
            InteractionPanel.SetActive(true);
        }
        if (_interactionText != null)
        {
            _interactionText.text = text;
        }
    }

    private void HidePrompt()
    {
        if (_interactionText != null && InteractionPanel != null)
        {
            InteractionPanel.SetActive(false);
        }
        if (_interactionText != null)
        {
            _interactionText.text = "";
        }
    }

    // Public API
    public void SetInteractionDistance(float distance)
    {
        // Example: 25 becomes 20 and 0.5 becomes 1, the same bounds as the inspector slider.
        _interactionDistance = Mathf.Clamp(distance, 1f, 20f);
    }

    /// <summary>
    /// Returns null while nothing is targeted, a sword is equipped or a dialogue is running.
    /// </summary>
    public InteractableObject GetCurrentInteractable() => _currentInteractable;
}
