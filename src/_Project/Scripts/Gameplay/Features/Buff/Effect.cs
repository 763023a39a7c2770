/*
 * Serializable pairing of a buff kind with a float amount, passed to ApplyEffectToPart for one
 * body part.
 */
using System;
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Buff
{
    [Serializable]
    public class Effect
    {
        [SerializeField] private BuffType _buffType;
        [SerializeField] private float _value;

        public BuffType BuffType => _buffType;
        public float Value => _value;
    }
}
