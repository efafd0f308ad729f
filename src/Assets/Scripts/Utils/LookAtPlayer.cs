using UnityEngine;

/// <summary>
/// Turns this object toward the main camera position every frame. player only decides whether it
/// runs at all.
/// </summary>
public class LookAtPlayer : MonoBehaviour
{
    [Header("Настройки слежения")]
    [Tooltip("Объект игрока. Если не назначен, будет искать по тегу.")]
    public Transform player;

    private Camera _mainCamera;
    
    [Tooltip("Следить только по оси Y (горизонтально)")]
    public bool yAxisOnly = false;
    
    [Tooltip("Зафиксировать ось X (не наклоняться)")]
    public bool xAxisLock = true;

    [Tooltip("Плавность поворота (0 - мгновенный поворот)")]
    [Range(0f, 1f)]
    public float smoothness = 0.5f;

    [Tooltip("Автоматически искать игрока при старте")]
    public bool findPlayerOnStart = true;

    [Header("Настройки смещения")]
    [Tooltip("Смещение цели (например, чтобы смотреть выше головы)")]
    public Vector3 targetOffset = Vector3.zero;
    
    [Tooltip("Дополнительное вращение после расчета")]
    public Vector3 extraRotation = Vector3.zero;

    [Header("Коррекция поворота")]
    [Tooltip("Добавляет +180 градусов к повороту по Y")]
    public bool add180YRotation = true;

    private Quaternion targetRotation;

    void Start()
    {
        // Camera.main is read once, so a camera tagged later is not picked up.
        _mainCamera = Camera.main;

        // Если включен автопоиск, пробуем найти игрока по тегу
        if (findPlayerOnStart)
        {
            FindPlayer();
        }
    }

    /// <summary>
    /// The target is the camera position plus targetOffset, not the player transform, and the
    /// camera's roll has no effect.
    /// </summary>
    void Update()
    {
        // Если игрок не назначен - выходим из Update для оптимизации
        if (player == null) return;

        // Вычисляем направление от триггера (этот объект) к игроку
        // Берем ТОЛЬКО позицию камеры как цель, игнорируя ориентацию
        Vector3 direction = (_mainCamera.transform.position + targetOffset) - transform.position;

        // Если нужно следить только по оси Y (горизонталь)
        if (yAxisOnly)
        {
            direction.y = 0f; // Убираем вертикальную составляющую, чтобы не наклонялся
        }

        // Если направление не нулевое (объект не совпадает с позицией игрока)
        if (direction != Vector3.zero)
        {
            // Вычисляем поворот так, чтобы локальная ось Z смотрела на цель
            // ВАЖНО: Мы не используем up вектор, так что крен (tilt) игрока не влияет сюда
            targetRotation = Quaternion.LookRotation(direction);

            // Применяем корректировки поворота
            if (add180YRotation)
            {
                // Конвертируем кватернион в углы Эйлера, добавляем 180 градусов по Y и конвертируем обратно
                Vector3 eulerAngles = targetRotation.eulerAngles;
                // LookRotation points local +Z at the target. Adding 180 degrees makes local -Z
                // face it instead.
                eulerAngles.y += 180f;
                targetRotation = Quaternion.Euler(eulerAngles);
            }

            if (xAxisLock)
            {
                // Сохраняем текущий X угол
                Vector3 eulerAngles = targetRotation.eulerAngles;
                // Pitch is kept from the current rotation, so with xAxisLock the object never
                // tilts toward the target.
                eulerAngles.x = transform.rotation.eulerAngles.x;
                targetRotation = Quaternion.Euler(eulerAngles);
            }

            // extraRotation is applied last, in the frame of the computed rotation.
            targetRotation *= Quaternion.Euler(extraRotation);

            // smoothness 0 = мгновенный поворот (без сглаживания)
            if (smoothness > 0f)
            {
                // Example: smoothness 0.5 gives t = 5, so at 60 fps each frame covers about 5/60 ≈
                // 0.08 of the remaining angle. smoothness 1 gives t = 0, and the object never
                // turns.
                float t = (1f - smoothness) * 10f;
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, t * Time.deltaTime);
            }
            else
            {
                transform.rotation = targetRotation;
            }
        }
    }

    public void FindPlayer()
    {
        // Only the first object tagged "Player" is used. If none is found, player is left as it
        // was, and Update does nothing while it is null.
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
        else
        {
            Debug.LogWarning("Игрок не найден! Убедитесь, что у игрока есть тег 'Player'", this);
        }
    }

    // Визуализация направления в редакторе (Gizmos)
    private void OnDrawGizmosSelected()
    {
        // _mainCamera is set only in Start, so this line is drawn only during play.
        if (player != null && _mainCamera != null)
        {
            Gizmos.color = Color.red;
            Vector3 target = _mainCamera.transform.position + targetOffset;
            Gizmos.DrawLine(transform.position, target);
            Gizmos.DrawSphere(target, 0.1f);
        }
    }
}
