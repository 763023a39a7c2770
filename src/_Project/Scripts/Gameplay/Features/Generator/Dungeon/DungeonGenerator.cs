/*
 * Builds a grid dungeon by random growth from a START room at cell (0,0). It repeatedly picks a
 * random growable cell and a random direction, and fills each empty neighbor it hits with a random
 * normal prefab, rotated so a door faces back toward the cell it grew from. After growth stops,
 * the NORMAL room furthest from the origin is swapped for the END room. Every room's UpdateDoors
 * then runs against the finished map so door meshes match their neighbors. _roomMap and
 * _spawnedRooms are shared by all steps and must list the same live rooms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Random = UnityEngine.Random;

namespace _Project.Scripts.Gameplay.Features.Generator.Dungeon
{
    public class DungeonGenerator : MonoBehaviour
    {
        [SerializeField] private GameObject _startRoomPrefab;
        [SerializeField] private GameObject[] _roomPrefabs; 
        [SerializeField] private GameObject _endRoomPrefab;

        /// <summary>
        /// This count includes the start room, so 25 yields the start plus 24 normal rooms; one of
        /// those normal rooms later becomes the end room.
        /// </summary>
        [SerializeField] private int _maxRooms = 25;
        [SerializeField] private float _roomSize = 18f; 
        [SerializeField, Range(0f, 1f)] private float _loopChance = 0.4f;
        
        /// <summary>
        /// Maps each occupied grid cell to its room; every adjacency check and UpdateDoors reads
        /// this map.
        /// </summary>
        private Dictionary<Vector2Int, DungeonRoom> _roomMap = new();
        private List<DungeonRoom> _spawnedRooms = new();
        public event Action OnDungeonGenerated = delegate { };
        
        public void GenerateDungeon()
        {
            GenerateDungeonAsync();
        }

        /// <summary>
        /// Task.Yield returns control to GenerateDungeon's caller before OnDungeonGenerated fires,
        /// so listeners never run inside the GenerateDungeon call itself.
        /// </summary>
        private async void GenerateDungeonAsync()
        {
            GenerateDungeonSync(); 
            await Task.Yield();    
            OnDungeonGenerated?.Invoke();
        }

        private void GenerateDungeonSync()
        {
            // Reseeds Unity's global Random on every generation, so each layout differs and later
            // UnityEngine.Random users continue from this seed.
            Random.InitState(DateTime.Now.Millisecond + Guid.NewGuid().GetHashCode());
            // Clearing runs before the prefab check, so missing prefabs leave an empty dungeon,
            // and OnDungeonGenerated still fires afterwards.
            ClearDungeon();
            
            if (_startRoomPrefab == null || _endRoomPrefab == null || _roomPrefabs == null || _roomPrefabs.Length == 0) return;

            Vector2Int startPos = Vector2Int.zero;
            SpawnRoomObject(_startRoomPrefab, startPos, RoomType.START, 0f);

            // Cells that can still grow; a cell leaves this list only after all four of its
            // neighbors are found occupied.
            List<Vector2Int> activeNodes = new();
            activeNodes.Add(startPos);
            int roomsSpawned = 1;

            while (roomsSpawned < _maxRooms && activeNodes.Count > 0)
            {
                // Случайная точка для роста или ответвления
                int nodeIdx = Random.Range(0, activeNodes.Count);
                Vector2Int currentPos = activeNodes[nodeIdx];
                
                // Куда идем
                Direction moveDir = (Direction)Random.Range(0, 4);
                Vector2Int nextPos = GetNextGridPosition(currentPos, moveDir);
            
                // --- ВАРИАНТ 1: КОМНАТЫ НЕТ (Рост / Ветка) ---
                if (!_roomMap.ContainsKey(nextPos))
                {
                    GameObject roomPrefab = _roomPrefabs[Random.Range(0, _roomPrefabs.Length)];
                    // The new room needs a door facing back toward currentPos, the opposite of the
                    // move: moving RIGHT needs a LEFT door.
                    Direction requiredEntry = GetOppositeDirection(moveDir);
                    float bestRotation = FindValidRotation(roomPrefab, requiredEntry);

                    SpawnRoomObject(roomPrefab, nextPos, RoomType.NORMAL, bestRotation);
                    // Every new room becomes a growth point, so branches can start from any room,
                    // not only the newest.
                    activeNodes.Add(nextPos);
                    roomsSpawned++;
                }
                // --- ВАРИАНТ 2: КОМНАТА ЕСТЬ (Петля) ---
                else
                {
                    if (Random.value < _loopChance)
                    {
                        TryConnectExistingRooms(currentPos, nextPos, moveDir);
                    }

                    // ПРОВЕРКА СМЕРТИ
                    if (GetFreeNeighborsCount(currentPos) == 0)
                    {
                        // Removing by nodeIdx is valid because the list has not changed since the
                        // index was drawn.
                        activeNodes.RemoveAt(nodeIdx);
                    }
                }
            }
            
            // Находим самую дальнюю комнату
            Vector2Int finalEndPos = FindFurthestPoint(Vector2Int.zero);
            // Запасной выход, если дальней комнаты нет или комнат слишком мало
            if (finalEndPos == Vector2Int.zero || _roomMap.Count <= 2) finalEndPos = startPos; 
        
            // FindFurthestPoint returns the origin when there is no NORMAL room; in that case, or
            // with two or fewer rooms, the end room replaces the start room at the origin.
            ReplaceWithEndRoom(finalEndPos);

            // Doors are settled only now, after the end room is placed, because each room reads
            // the final map.
            foreach (var room in _spawnedRooms)
            {
                room.UpdateDoors(_roomMap);
            }
        }
        
        private void TryConnectExistingRooms(Vector2Int fromPosition, Vector2Int toPosition, Direction moveDirection)
        {
            DungeonRoom fromRoom = _roomMap[fromPosition];
            DungeonRoom toRoom = _roomMap[toPosition];

            bool canFromOpen = fromRoom.GetWorldDoorDirections().Contains(moveDirection);
            bool canToOpen = toRoom.GetWorldDoorDirections().Contains(GetOppositeDirection(moveDirection));
        }
        
        /// <summary> Проверяет, сколько свободных мест вокруг комнаты </summary>
        private int GetFreeNeighborsCount(Vector2Int position)
        {
            int count = 0;
            for (int i = 0; i < 4; i++)
                if (!_roomMap.ContainsKey(GetNextGridPosition(position, (Direction)i))) count++;
            return count;
        }

        /// <summary> Находит саму дальнюю точку от CENTER </summary>
        private Vector2Int FindFurthestPoint(Vector2Int start)
        {
            // Starting at distance 0 with a strict comparison means only NORMAL rooms away from
            // the origin can win, ties keep the first one enumerated, and START or END rooms are
            // never chosen; (3,4) at distance 5 beats (4,0) at 4.
            Vector2Int furthest = start;
            float maxDistance = 0;

            foreach (var pos in _roomMap.Keys)
            {
                float dist = Vector2Int.Distance(start, pos);
                if (dist > maxDistance && _roomMap[pos].Type == RoomType.NORMAL)
                {
                    maxDistance = dist;
                    furthest = pos;
                }
            }
            return furthest;
        }
        
        private void ReplaceWithEndRoom(Vector2Int position)
        {
            // Destroy only takes effect at frame end, so the room is removed from both collections
            // at once to keep it out of what UpdateDoors reads.
            if (_roomMap.TryGetValue(position, out DungeonRoom oldRoom))
            {
                _spawnedRooms.Remove(oldRoom);
                Destroy(oldRoom.gameObject);
                _roomMap.Remove(position);
            }

            float bestRot = 0f;
            // The end room's door is turned toward the first occupied neighbor in UP, RIGHT, DOWN,
            // LEFT order; with no neighbor the rotation stays 0.
            for (int i = 0; i < 4; i++)
            {
                Vector2Int neighbor = GetNextGridPosition(position, (Direction)i);
                if (_roomMap.ContainsKey(neighbor))
                {
                    bestRot = FindValidRotation(_endRoomPrefab, (Direction)i);
                    break;
                }
            }

            SpawnRoomObject(_endRoomPrefab, position, RoomType.END, bestRot);
        }

        private float FindValidRotation(GameObject prefab, Direction requiredWorldDirection)
        {
            DungeonRoom prefabRoom = prefab.GetComponent<DungeonRoom>();
            List<int> angles = new() { 0, 90, 180, 270 };

            // Fisher-Yates shuffle, so when several angles fit the pick is random; integer
            // Random.Range(0, i + 1) yields 0 through i.
            for (int i = angles.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                int temp = angles[i];
                angles[i] = angles[j];
                angles[j] = temp;
            }

            foreach (int angle in angles)
            {
                int rotSteps = angle / 90;
                // Inverts DungeonRoom's world = (local + steps) % 4: to face world LEFT (3) at 90
                // degrees (1 step), the prefab needs a local DOWN (2) door; the +4 keeps the value
                // non-negative.
                int localNeeded = ((int)requiredWorldDirection - rotSteps + 4) % 4;
                if (prefabRoom.HasLocalDoor((Direction)localNeeded)) return angle;
            }
            // If no angle gives a door in the required direction, the first shuffled angle is
            // returned anyway.
            return angles[0];
        }
        
        private DungeonRoom SpawnRoomObject(GameObject prefab, Vector2Int gridPos, RoomType type, float yRotation)
        {
            // Grid y becomes world z: cell (2,-1) with a room size of 18 lands at (36, 0, -18).
            Vector3 worldPos = new(gridPos.x * _roomSize, 0, gridPos.y * _roomSize);
            GameObject obj = Instantiate(prefab, worldPos, Quaternion.Euler(0, yRotation, 0), transform);
            DungeonRoom room = obj.GetComponent<DungeonRoom>();
            room.Initialize(gridPos, type);
            _spawnedRooms.Add(room);
            // The indexer overwrites any room already in this cell, so callers spawn only into
            // empty cells or after removing the old entry.
            _roomMap[gridPos] = room;
            return room;
        }

        private Vector2Int GetNextGridPosition(Vector2Int current, Direction direction) => direction switch {
            Direction.UP => current + new Vector2Int(0, 1),
            Direction.RIGHT => current + new Vector2Int(1, 0),
            Direction.DOWN => current + new Vector2Int(0, -1),
            Direction.LEFT => current + new Vector2Int(-1, 0),
            _ => current
        };

        /// <summary>
        /// Adds two steps around the clockwise enum: UP(0) pairs with DOWN(2), and RIGHT(1) with
        /// LEFT(3).
        /// </summary>
        private Direction GetOppositeDirection(Direction direction) => (Direction)(((int)direction + 2) % 4);
        

        public void ClearDungeon()
        {
            // The null check skips rooms already destroyed elsewhere.
            foreach (var room in _spawnedRooms) if (room != null) Destroy(room.gameObject);
            _spawnedRooms.Clear();
            _roomMap.Clear();
        }
    }
}
