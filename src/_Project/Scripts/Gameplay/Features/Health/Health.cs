/*
 * Tracks a health value kept between 0 and a maximum, reporting each change as (current, max)
 * through OnHealthChanged and firing OnDeath when it hits 0. ChangeHealth and ChangeMaxHealth both
 * finish in CheckHealth, and ChangeHealthWithDelay applies one pending change after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Health
{
    public class Health : MonoBehaviour
    {
        [SerializeField] private float _maxHealth = 100f;
        [SerializeField] private float _startHealth = 100f;
        public float CurrentHealth => _currentHealth;
        public float MaxHealth => _maxHealth;
        
        public event Action<float, float> OnHealthChanged = delegate { };

        public event Action OnDeath = delegate { };
        
        private Coroutine _changeHealthCoroutine;
        
        private float _currentHealth;

        private void Start()
        {
            // _currentHealth stays 0 until Start copies _startHealth, and this value is not
            // clamped against _maxHealth.
            _currentHealth = _startHealth;
            OnHealthChanged?.Invoke(_currentHealth, _maxHealth);
        }


        public void ChangeHealthWithDelay(float amount, float delaySeconds)
        {
            // Only one delayed change can be pending: a new call cancels the previous one, whose
            // amount is then never applied.
            if (_changeHealthCoroutine != null)
                StopCoroutine(_changeHealthCoroutine);

            _changeHealthCoroutine = StartCoroutine(ChangeHealthDelayedRoutine(amount, delaySeconds));
        }

        private IEnumerator ChangeHealthDelayedRoutine(float amount, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            ChangeHealth(amount);
            _changeHealthCoroutine = null;
        }

        public void ChangeHealth(float amount)
        {
            _currentHealth += amount;
            CheckHealth();
        }

        public void ChangeMaxHealth(float newAmount, bool heal = false)
        {
            _maxHealth = newAmount;
            if (heal)
            {
                _currentHealth = _maxHealth;
            }

            CheckHealth();
        }

        private void CheckHealth()
        {
            if (_currentHealth > _maxHealth)
            {
                _currentHealth = _maxHealth;
            }
            else if (_currentHealth <= 0)
            {
                _currentHealth = 0;
                OnDeath?.Invoke();
            }
            
            OnHealthChanged?.Invoke(_currentHealth, _maxHealth);
        }
    }
}
