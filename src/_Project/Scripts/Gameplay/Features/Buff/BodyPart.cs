/*
 * Body parts a buff can remove or target; ParasiteController returns None when no listed part
 * qualifies.
 */
namespace _Project.Scripts.Gameplay.Features.Buff
{
    public enum BodyPart
    {
        None = 0,
        Head = 1,
        Body = 2,
        EyeLeft = 3,
        EyeRight = 4,
        EarLeft = 5,
        EarRight = 6,
        ArmLeft = 7,
        ArmRight = 8,
        LegLeft = 9,
        LegRight = 10
    }
}
