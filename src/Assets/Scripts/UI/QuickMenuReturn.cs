/*
 * Loads the menu scene when the assigned input action is performed, unless AllowReturn is false.
 * It resets time scale and the cursor first.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Компонент для возврата в главное меню.
/// Загружает сцену Menu при нажатии на указанную кнопку Input System.
/// </summary>
public class QuickMenuReturn : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Название сцены меню")]
    public string MenuSceneName = "Menu";
    
    [Header("Input")]
    [Tooltip("Input Action для возврата в меню")]
    public InputActionReference ReturnToMenuAction;
    
    [Header("Options")]
    [Tooltip("Можно ли возвращаться в меню")]
    public bool AllowReturn = true;
    
    private void OnEnable()
    {
        if (ReturnToMenuAction != null && ReturnToMenuAction.action != null)
        {
            // Subscribing and enabling here lets the action work without a separate enable step;
            // OnDisable only removes the handler.
            ReturnToMenuAction.action.performed += OnReturnToMenu;
            ReturnToMenuAction.action.Enable();
        }
    }
    
    private void OnDisable()
    {
        if (ReturnToMenuAction != null && ReturnToMenuAction.action != null)
        {
            ReturnToMenuAction.action.performed -= OnReturnToMenu;
        }
    }
    
    private void OnReturnToMenu(InputAction.CallbackContext context)
    {
        if (!AllowReturn)
        {
            Debug.Log("[QuickMenuReturn] Возврат в меню запрещён");
            return;
        }
        
        LoadMenu();
    }
    
    /// <summary>
    /// Загружает сцену Menu.
    /// </summary>
    public void LoadMenu()
    {
        Debug.Log($"[QuickMenuReturn] Загрузка сцены: {MenuSceneName}");
        
        // Time.timeScale and the cursor state persist across scene loads, so a paused or
        // cursor-locked scene would otherwise carry them into the menu.
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        
        SceneManager.LoadScene(MenuSceneName);
    }
}
