using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Компонент для загрузки сцен.
/// Позволяет загружать основную сцену и закрывать лоадер.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Название сцены для загрузки")]
    public string SceneName;
    
    [Tooltip("Индекс сцены в Build Settings")]
    public int SceneIndex = -1;
    
    [Header("Load Settings")]
    [Tooltip("Загружать сцену аддитивно (не выгружая текущую)")]
    public bool LoadAdditive = false;
    
    [Tooltip("Показывать лоадер при загрузке")]
    public bool ShowLoadingScreen = false;
    
    [Tooltip("Минимальное время показа экрана загрузки (секунды)")]
    [Range(0f, 5f)]
    public float MinLoadingTime = 2.5f;
    
    [Header("References")]
    [Tooltip("GameObject лоадера (активируется при загрузке)")]
    public GameObject LoadingScreen;
    
    private void Awake()
    {
        // Прячем лоадер при старте
        if (LoadingScreen != null)
        {
            LoadingScreen.SetActive(false);
        }
    }
    
    /// <summary>
    /// Загружает указанную сцену.
    /// </summary>
    public void LoadScene()
    {
        // The name wins over the index; the default index -1 means unset.
        if (!string.IsNullOrEmpty(SceneName))
        {
            LoadSceneByName(SceneName);
        }
        else if (SceneIndex >= 0)
        {
            LoadSceneByIndex(SceneIndex);
        }
        else
        {
            Debug.LogError("[SceneLoader] Не указано имя или индекс сцены!");
        }
    }
    
    /// <summary>
    /// Загружает сцену по имени.
    /// </summary>
    public void LoadScene(string sceneName)
    {
        LoadSceneByName(sceneName);
    }
    
    /// <summary>
    /// Загружает сцену по индексу.
    /// </summary>
    public void LoadScene(int sceneIndex)
    {
        LoadSceneByIndex(sceneIndex);
    }
    
    /// <summary>
    /// Перезагружает текущую сцену.
    /// </summary>
    public void ReloadScene()
    {
        // Forces a single-mode load so the active scene is replaced instead of duplicated. The
        // coroutine receives the flag by value, so restoring it right after does not affect a
        // delayed load.
        var currentScene = SceneManager.GetActiveScene();
        // Перезагрузка заменяет сцену, а не добавляет её копию
        bool loadAdditive = LoadAdditive;
        LoadAdditive = false;
        LoadSceneByName(currentScene.name);
        LoadAdditive = loadAdditive;
    }
    
    /// <summary>
    /// Выгружает текущую сцену (для аддитивной загрузки).
    /// </summary>
    public void UnloadCurrentScene()
    {
        var currentScene = SceneManager.GetActiveScene();
        SceneManager.UnloadSceneAsync(currentScene.name);
    }
    
    /// <summary>
    /// Загружает сцену по имени.
    /// </summary>
    private void LoadSceneByName(string sceneName)
    {
        if (ShowLoadingScreen && LoadingScreen != null)
        {
            LoadingScreen.SetActive(true);
            // LoadAdditive is captured now; changing it during the wait has no effect on this
            // load.
            StartCoroutine(LoadSceneWithDelay(sceneName, LoadAdditive));
        }
        else if (LoadAdditive)
        {
            SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
        
        Debug.Log($"[SceneLoader] Загрузка сцены: {sceneName}");
    }
    
    /// <summary>
    /// Загружает сцену по индексу.
    /// </summary>
    private void LoadSceneByIndex(int sceneIndex)
    {
        if (ShowLoadingScreen && LoadingScreen != null)
        {
            LoadingScreen.SetActive(true);
            StartCoroutine(LoadSceneWithDelay(sceneIndex, LoadAdditive));
        }
        else if (LoadAdditive)
        {
            SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Additive);
        }
        else
        {
            SceneManager.LoadScene(sceneIndex);
        }
        
        Debug.Log($"[SceneLoader] Загрузка сцены по индексу: {sceneIndex}");
    }
    
    /// <summary>
    /// Загружает сцену с задержкой для отображения лоадера.
    /// </summary>
    private System.Collections.IEnumerator LoadSceneWithDelay(string sceneName, bool additive)
    {
        // unscaledDeltaTime keeps the wait running even when timeScale is 0. The scene load starts
        // only after the wait, so the total time is MinLoadingTime plus the load itself (for
        // example, 2.5 s plus load).
        float elapsedTime = 0f;
        
        // Ждём минимальное время показа лоадера
        while (elapsedTime < MinLoadingTime)
        {
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }
        
        if (additive)
        {
            SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }
    
    /// <summary>
    /// Загружает сцену с задержкой для отображения лоадера (по индексу).
    /// </summary>
    private System.Collections.IEnumerator LoadSceneWithDelay(int sceneIndex, bool additive)
    {
        float elapsedTime = 0f;
        
        // Ждём минимальное время показа лоадера
        while (elapsedTime < MinLoadingTime)
        {
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }
        
        if (additive)
        {
            SceneManager.LoadSceneAsync(sceneIndex, LoadSceneMode.Additive);
        }
        else
        {
            SceneManager.LoadScene(sceneIndex);
        }
    }
}
