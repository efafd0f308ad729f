/*
 * Marks a spawn location: it reports its own transform's position and rotation, plus an inspector
 * flag saying whether it may be used.
 */
using UnityEngine;

/// <summary>
/// Точка спавна врагов для WaveManager
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Используется ли точка для спавна")]
    [SerializeField] private bool _isActive = true;

    public bool IsActive => _isActive;

    public Vector3 GetSpawnPosition()
    {
        return transform.position;
    }

    public Quaternion GetSpawnRotation()
    {
        return transform.rotation;
    }
}
