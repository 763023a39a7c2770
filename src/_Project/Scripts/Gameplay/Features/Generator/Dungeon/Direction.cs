/*
 * Grid directions numbered clockwise from 0, so the opposite and rotation arithmetic can use
 * (value + n) % 4.
 */
namespace _Project.Scripts.Gameplay.Features.Generator.Dungeon
{
    public enum Direction
    {
        UP = 0,
        RIGHT = 1,
        DOWN = 2,
        LEFT = 3
    }
}
