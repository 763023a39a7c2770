/*
 * Places copies of a prefab at random points on a flat disc around a center and rejects any point
 * where a sphere check hits the obstacle layers. Each copy gets at most _maxSpawnAttempts tries
 * and is skipped if all of them fail, so fewer than _countToSpawn may appear.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [SerializeField]
    private GameObject _objectToSpawn;
    [SerializeField]
    private int _countToSpawn;
    [SerializeField]
    private Transform _spawnPoint;
    [SerializeField]
    private float _spawnRadius;

    [SerializeField]
    private float _objectCheckRadius = 0.5f;
    [SerializeField]
    private LayerMask _obstacleLayers;
    [SerializeField]
    private int _maxSpawnAttempts = 10;
    public GameObject ObjectToSpawn => _objectToSpawn;
    public int CountToSpawn => _countToSpawn;

    public void Spawn()
    {
        if(_objectToSpawn == null)
        {
            return;
        }

        // Uses this object's own position when no spawn point is set.
        Vector3 center = _spawnPoint != null ? _spawnPoint.position : transform.position;

        for (int i = 0; i < _countToSpawn; i++)
        {
            Vector3 spawnPosition = Vector3.zero;

            for (int attempts = 0; attempts < _maxSpawnAttempts; attempts++)
            {
                Vector3 offset = Random.insideUnitSphere * _spawnRadius;
                // Zeroing y keeps every try at the center's height.
                offset.y = 0f; 
                spawnPosition = center + offset;

                if (!Physics.CheckSphere(spawnPosition, _objectCheckRadius, _obstacleLayers))
                {
                    Instantiate(_objectToSpawn, spawnPosition, Quaternion.identity);
                    break;
                }
            }
        }
    }
}
