/*
 * Scatters props once at start: picks a count, then fills distinct spawn points with prefabs,
 * chosen either randomly or in list order, with optional random rotation, uniform scale and
 * parenting.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropsGenerator : MonoBehaviour
{
    [SerializeField] private Transform[] _prefabs;
    [SerializeField] private Transform[] _spawnPoints;
    [SerializeField] private int _minSpawnCount = 1;
    [SerializeField] private int _maxSpawnCount = 5;
    [SerializeField] private bool _preventDuplicates;
    [SerializeField] private bool _spawnRandomly = true;
    [SerializeField] private bool _randomRotation;
    [SerializeField] private bool _rotateX;
    [SerializeField] private bool _rotateY = true;
    [SerializeField] private bool _rotateZ;
    [SerializeField] private bool _randomScale;
    [SerializeField] private float _minScale = 0.8f;
    [SerializeField] private float _maxScale = 1.2f;
    [SerializeField] private bool _parentToGenerator = true;

    private void Start()
    {
        SpawnProps();
    }

    private void SpawnProps()
    {
        if (_prefabs == null || _prefabs.Length == 0 || _spawnPoints == null || _spawnPoints.Length == 0)
            return;

        List<Transform> availablePrefabs = new List<Transform>(_prefabs);

        // Integer Random.Range excludes its maximum, hence the +1: the defaults give 1 to 5.
        int spawnCount = Random.Range(_minSpawnCount, _maxSpawnCount + 1);
        int spawnedCount = 0;

        // Points are removed as used, so each is filled at most once and no more props spawn than
        // there are points.
        List<Transform> availableSpawnPoints = new List<Transform>(_spawnPoints);

        while (spawnedCount < spawnCount && availableSpawnPoints.Count > 0)
        {
            // With duplicates prevented, random mode stops once every prefab has been used once.
            if (_preventDuplicates && _spawnRandomly && availablePrefabs.Count == 0)
                break;

            // In order mode, index 0 after each removal walks the points in list order.
            int spawnPointIndex = _spawnRandomly ? Random.Range(0, availableSpawnPoints.Count) : 0;
            Transform spawnPoint = availableSpawnPoints[spawnPointIndex];
            availableSpawnPoints.RemoveAt(spawnPointIndex);

            // A null point is used up without counting toward spawnCount.
            if (spawnPoint == null) continue;

            Transform selectedPrefab = null;
            if (_spawnRandomly)
            {
                int prefabIndex = Random.Range(0, availablePrefabs.Count);
                selectedPrefab = availablePrefabs[prefabIndex];
                if (_preventDuplicates)
                {
                    availablePrefabs.RemoveAt(prefabIndex);
                }
            }
            else
            {
                // Order mode cycles the prefab list regardless of _preventDuplicates: 3 prefabs
                // over 5 spawns give 0, 1, 2, 0, 1.
                selectedPrefab = _prefabs[spawnedCount % _prefabs.Length];
            }

            // A null prefab also uses up its point without counting.
            if (selectedPrefab == null) continue;

            Vector3 spawnPosition = spawnPoint.position;
            Quaternion spawnRotation = spawnPoint.rotation;
            
            if (_randomRotation)
            {
                // Axes not randomized keep the spawn point's own angle.
                float rotX = _rotateX ? Random.Range(0f, 360f) : spawnRotation.eulerAngles.x;
                float rotY = _rotateY ? Random.Range(0f, 360f) : spawnRotation.eulerAngles.y;
                float rotZ = _rotateZ ? Random.Range(0f, 360f) : spawnRotation.eulerAngles.z;
                spawnRotation = Quaternion.Euler(rotX, rotY, rotZ);
            }

            Transform spawnedProp = Instantiate(selectedPrefab, spawnPosition, spawnRotation);
            spawnedCount++;

            if (_randomScale)
            {
                // One factor for all axes keeps proportions, e.g. 1.1 scales every axis by 1.1.
                float scale = Random.Range(_minScale, _maxScale);
                spawnedProp.localScale = Vector3.one * scale;
            }
            
            if (_parentToGenerator)
            {
                // Parented after placement; SetParent keeps the world position by default.
                spawnedProp.SetParent(transform);
            }
        }
    }
}
