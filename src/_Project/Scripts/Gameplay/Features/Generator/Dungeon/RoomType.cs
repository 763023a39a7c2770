/*
 * Role of a dungeon room: START at the origin, NORMAL, or END.
 */
namespace _Project.Scripts.Gameplay.Features.Generator.Dungeon
{
    public enum RoomType
    {
        START = 0,
        NORMAL = 1,
        END = 2
    }
}
