/*
 * Kinds of stat an Effect can name: damage, health or speed.
 */
namespace _Project.Scripts.Gameplay.Features.Buff
{
    public enum BuffType
    {
        Damage = 0,
        Health = 1,
        Speed = 2
    }
}
