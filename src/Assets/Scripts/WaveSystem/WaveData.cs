using UnityEngine;
using UnityEngine.Events;

namespace WaveSystem
{
    [CreateAssetMenu(fileName = "NewWave", menuName = "WaveSystem/Wave Data")]
    public class WaveData : ScriptableObject
    {
        [Header("Wave Settings")]
        [SerializeField] private int _waveNumber;
        [SerializeField] private int _enemyCount = 5;
        [SerializeField] private float _spawnDelay = 0.5f;

        [Header("Enemy Settings")]
        [SerializeField] private GameObject _enemyPrefab;

        [Header("Optional Event")]
        [SerializeField] private UnityEvent _onWaveComplete;

        public int WaveNumber => _waveNumber;
        public int EnemyCount => _enemyCount;
        public float SpawnDelay => _spawnDelay;
        public GameObject EnemyPrefab => _enemyPrefab;
        public UnityEvent OnWaveComplete => _onWaveComplete;
    }
}
