using _Project.Scripts.Gameplay.Features.Buff;
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Player
{
    /// <summary>
    /// Puts effects on the player's attack damage and max health and takes them off again. Speed
    /// effects reach PlayerMovement through PartsController instead.
    /// </summary>
    public class PlayerStats : MonoBehaviour
    {
        [SerializeField] private PlayerCombat _playerCombat;
        [SerializeField] private Health.Health _health;

        public void ApplyEffect(Effect effect)
        {
            ChangeStat(effect.BuffType, effect.Value);
        }

        public void DiscardEffect(Effect effect)
        {
            ChangeStat(effect.BuffType, -effect.Value);
        }

        private void ChangeStat(BuffType buffType, float value)
        {
            switch (buffType)
            {
                case BuffType.Damage:
                    // Attack damage is whole; rounding is symmetric, so a discard undoes an apply.
                    _playerCombat.ChangeAttackDamage(Mathf.RoundToInt(value));
                    break;
                case BuffType.Health:
                    _health.ChangeMaxHealth(_health.MaxHealth + value);
                    break;
            }
        }
    }
}
