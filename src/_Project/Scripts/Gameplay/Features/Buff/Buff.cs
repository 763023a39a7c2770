/*
 * Serializable buff definition edited in the inspector. It holds display data and a price, which
 * ParasiteController adds as satiety when the buff is bought. It also lists the body parts that
 * may be lost, and an effect with the body parts it may be applied to.
 */
using System;
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Buff
{
    [Serializable]
    public class Buff
    {
        [SerializeField] private string _title;
        [SerializeField] private Sprite _icon;
        [SerializeField] private string _description;
        [SerializeField] private int _price;
        [SerializeField] private BodyPart[] _partsToLose;
        [SerializeField] private Effect _effect;
        [SerializeField] private BodyPart[] _bodyPartsToApply;

        public string Title => _title;
        public Sprite Icon => _icon;
        public string Description => _description;
        public int Price => _price;
        public BodyPart[] PartsToLose => _partsToLose;
        public BodyPart[] BodyPartsToApply => _bodyPartsToApply;
        public Effect Effect => _effect;
    }
}
