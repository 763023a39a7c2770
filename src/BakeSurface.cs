/*
 * Rebuilds the navigation mesh each time the dungeon generator reports a finished dungeon, so
 * agents can walk the new layout.
 */
using _Project.Scripts.Gameplay.Features.Generator.Dungeon;
using Unity.AI.Navigation;
using UnityEngine;

public class BakeSurface : MonoBehaviour
{
    [SerializeField] private NavMeshSurface _navMeshSurface;
    [SerializeField] private DungeonGenerator _dungeonGenerator;

    private void Awake()
    {
        _dungeonGenerator.OnDungeonGenerated += Bake;
    }

    private void Bake()
    {
        _navMeshSurface.BuildNavMesh();
    }
}
