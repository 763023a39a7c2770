/*
 * ScriptableObject asset, created from the editor's asset menu, holding an inspector-edited array
 * of buffs.
 */
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Buff
{
    [CreateAssetMenu(fileName = "PricesConfig", menuName = "_Project/Configs/PricesConfig")]
    public class PricesConfig : ScriptableObject
    {
        [SerializeField] private Buff[] _buffPrices;

        public Buff[] BuffPrices => _buffPrices;
    }
}
