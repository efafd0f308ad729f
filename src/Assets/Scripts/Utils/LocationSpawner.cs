/*
 * Instantiates a list of prefabs at authored positions, rotations and scales, in Awake, in Start
 * or on demand. Each PrefabSpawnData entry remembers its own instance. Respawning an entry
 * therefore destroys the previous instance first, and ClearAllSpawned can remove them all. With
 * both spawn flags on, Start replaces the objects created in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocationSpawner : MonoBehaviour
{
    [Header("Prefabs with Spawn Points")]
    [SerializeField] private List<PrefabSpawnData> prefabsToSpawn = new List<PrefabSpawnData>();

    [Header("Spawn Settings")]
    [SerializeField] private bool spawnOnAwake = false;
    [SerializeField] private bool spawnOnStart = true;
    [SerializeField] private Transform spawnParent;

    private void Awake()
    {
        if (spawnOnAwake)
        {
            SpawnAll();
        }
    }

    private void Start()
    {
        if (spawnOnStart)
        {
            SpawnAll();
        }
    }

    public void SpawnAll()
    {
        foreach (PrefabSpawnData spawnData in prefabsToSpawn)
        {
            SpawnPrefab(spawnData);
        }
    }

    public void SpawnPrefab(int index)
    {
        if (index >= 0 && index < prefabsToSpawn.Count)
        {
            // Out-of-range indices are ignored without any message.
            SpawnPrefab(prefabsToSpawn[index]);
        }
    }

    private void SpawnPrefab(PrefabSpawnData spawnData)
    {
        if (spawnData.prefab == null)
        {
            return;
        }

        if (spawnData.spawnedObject != null)
        {
            // Removed at once rather than at frame end, so the old and new instance never coexist.
            DestroyImmediate(spawnData.spawnedObject);
        }

        // Position and rotation are world values, with rotation given as Euler degrees.
        GameObject spawnedObj = Instantiate(spawnData.prefab, spawnData.position, Quaternion.Euler(spawnData.rotation));
        spawnedObj.transform.localScale = spawnData.scale;
        spawnedObj.name = string.IsNullOrEmpty(spawnData.spawnName) ? spawnData.prefab.name : spawnData.spawnName;

        if (spawnParent != null)
        {
            // SetParent keeps the world pose, so the authored position, rotation and scale stay
            // world-space while the local values change to match.
            spawnedObj.transform.SetParent(spawnParent);
        }

        // PrefabSpawnData is a class, so this writes back into the list entry itself.
        spawnData.spawnedObject = spawnedObj;
    }

    public void ClearAllSpawned()
    {
        foreach (PrefabSpawnData spawnData in prefabsToSpawn)
        {
            if (spawnData.spawnedObject != null)
            {
                DestroyImmediate(spawnData.spawnedObject);
                spawnData.spawnedObject = null;
            }
        }
    }

    public void UpdatePrefabPosition(int index, Vector3 newPosition)
    {
        if (index >= 0 && index < prefabsToSpawn.Count)
        {
            // Changes the stored data and respawns, which replaces the old instance.
            prefabsToSpawn[index].position = newPosition;
            SpawnPrefab(index);
        }
    }

    [System.Serializable]
    public class PrefabSpawnData
    {
        public GameObject prefab;
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale = Vector3.one;
        public string spawnName;

        [HideInInspector]
        public GameObject spawnedObject;
    }
}
