/*
 * Named movement speeds with values from 1 (Crawl) to 10 (Updates).
 */
namespace _Project.Scripts.Gameplay.Features.Player
{
    public enum SpeedType
    {
        Default = 6,
        Updates = 10,
        OneLeg = 4,
        NoLegs = 2,
        Crawl = 1,
        Hop = 3,
        Roll = 5
    }
}
