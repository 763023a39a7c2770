using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Generator.Dungeon
{
    /// <summary>
    /// Connectors are given in prefab-local directions. A door opens where the neighbor has a
    /// matching door.
    /// </summary>
    public class DungeonRoom : MonoBehaviour
    {
        [Serializable]
        private class ConnectorData
        {
            [SerializeField] private Direction _direction;
            [SerializeField] private GameObject _doorMesh;
            
            public Direction Direction => _direction;
            public GameObject DoorMesh => _doorMesh;
        }

        [SerializeField] private ConnectorData[] _connectors;
        
        public Vector2Int GridPosition => _gridPosition;
        public RoomType Type => _type; 

        private Vector2Int _gridPosition;
        private RoomType _type;

        public void Initialize(Vector2Int gridPosition, RoomType type)
        {
            _gridPosition = gridPosition;
            _type = type;
        }

        public bool HasLocalDoor(Direction localDir)
        {
            foreach (var conn in _connectors)
            {
                if (conn.Direction == localDir && conn.DoorMesh != null) return true;
            }
            return false;
        }

        public List<Direction> GetWorldDoorDirections()
        {
            List<Direction> worldDirs = new();
            // Assumes the y rotation is a multiple of 90 degrees. A rounded 360 gives 4, which the
            // % 4 below wraps to 0.
            int rotationSteps = Mathf.RoundToInt(transform.eulerAngles.y / 90f);

            foreach (var conn in _connectors)
            {
                if (conn.DoorMesh == null) continue;

                // For example, local RIGHT(1) at 180 degrees gives world LEFT(3).
                int worldIdx = ((int)conn.Direction + rotationSteps) % 4;
                worldDirs.Add((Direction)worldIdx);
            }
            return worldDirs;
        }
        
        public void UpdateDoors(Dictionary<Vector2Int, DungeonRoom> roomMap)
        {
            // Текущий поворот комнаты в первоначальном спавне
            int rotationSteps = Mathf.RoundToInt(transform.eulerAngles.y / 90f);

            foreach (var conn in _connectors)
            {
                if (conn.DoorMesh == null) continue;

                // Вычисляем, в какую сторону смотрит этот коннектор ПОСЛЕ поворота
                Direction worldConnectDir = (Direction)(((int)conn.Direction + rotationSteps) % 4);
                
                // Вычисляем координаты соседа в этом глобальном направлении
                Vector2Int neighborPos = GridPosition + worldConnectDir switch
                {
                    Direction.UP => new Vector2Int(0, 1),
                    Direction.RIGHT => new Vector2Int(1, 0),
                    Direction.DOWN => new Vector2Int(0, -1),
                    Direction.LEFT => new Vector2Int(-1, 0),
                    _ => Vector2Int.zero
                };

                bool needToClose = true; // Изначально дверь закрыта, пока не найдем комнату

                if (roomMap.TryGetValue(neighborPos, out DungeonRoom neighborRoom))
                {
                    // Сосед есть! Проверяем, смотрит ли его дверь к нам?
                    // Чтобы соединиться, соседняя дверь должна быть в ПРОТИВОПОЛОЖНОМ направлении (UP <-> DOWN, LEFT <-> RIGHT)
                    Direction expectedNeighborDir = (Direction)(((int)worldConnectDir + 2) % 4);
                    
                    // Проверяем, есть ли у соседа дверь в этом направлении (в его текущих глобальных координатах)
                    if (neighborRoom.GetWorldDoorDirections().Contains(expectedNeighborDir))
                    {
                        needToClose = false; // Идеально! Открываем проход
                    }
                }

                // An active door mesh means the door is closed. Hiding it opens the passage.
                conn.DoorMesh.SetActive(needToClose);
            }
        }
    }
}
