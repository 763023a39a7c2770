/*
 * Runs a parasite that gains satiety from feedings and levels up each time satiety reaches a
 * growing threshold. Each GameManager OnEnemyDeath feeds it once. BuyAndApplyBuff feeds it by the
 * buff's price, then removes a body part and applies the buff's effect through PartsController.
 * After _starvationDelay seconds without food, Update damages the player's Health every
 * _damageInterval seconds until it is fed again. Every fifth level asks the viewer to suggest
 * buffs.
 */
using System;
using _Project.Scripts.Gameplay.Features.Buff;
using _Project.Scripts.Gameplay.Features.Health;
using _Project.Scripts.Gameplay.Features.Player;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace _Project.Scripts.Gameplay.Features.Parasite
{
    public class ParasiteController : MonoBehaviour
    {
        [SerializeField] private PartsController _partsController;

        [SerializeField] private Buff.Buff[] _randomEffects;
        
        [SerializeField] private Health.Health _health;

        public int CurrentLevelParasite => _currentLevelParasite;
        [SerializeField] private ParasiteViewer _viewer;
        [SerializeField] private Image _progressImage;
        [SerializeField] private Image _hungerIndicatorImage;
        [SerializeField] private TMP_Text _levelText;

        [SerializeField] private string _levelString;

        /// <summary>
        /// The first level-up needs this much satiety; each level-up then multiplies the threshold.
        /// </summary>
        [SerializeField] private int _initialSatietyThreshold = 50;
        [SerializeField] private float _starvationDelay = 20f;   
        [SerializeField] private float _damageInterval = 1f;     
        [SerializeField] private int _hungerDamage = 5;           

        private GameManager _gameManager;
        private int _currentLevelParasite = 1;
        private int _currentSatietyThresholdParasite;
        private int _currentSatietyParasite;
        private int _feedAmount = 1;

        public int CurrentSatiety => _currentSatietyParasite;
        public int CurrentThreshold => _currentSatietyThresholdParasite;

        private float _timeSinceLastFed;
        private float _damageTimer;
        private bool _isStarving;

        private static readonly int MinThresholdMultiplier = 2;
        /// <summary>
        /// Integer Random.Range excludes its maximum, so each multiplier is 2, 3 or 4, never 5.
        /// </summary>
        private static readonly int MaxThresholdMultiplier = 5;

        public void BuyAndApplyBuff(Buff.Buff chosenBuff)
        {
            if (chosenBuff == null)
                return;
            
            // FeedParasite adds _feedAmount and then sets it back to 1, so the price counts for
            // this one feeding only.
            _feedAmount = chosenBuff.Price;
            
            FeedParasite();
            
            // Only the first listed part that passes CheckPart is removed; the break stops after
            // one removal.
            if (chosenBuff.PartsToLose != null)
            {
                foreach (var part in chosenBuff.PartsToLose)
                {
                    if (_partsController != null && _partsController.CheckPart(part))
                    {
                        _partsController.RemoveBodyPart(part);
                        break;
                    }
                }
            }

            // Two passes over BodyPartsToApply: first a present part with no effect yet, otherwise
            // any present part; the returns limit the effect to one part, and if none qualifies
            // nothing is applied even though the price was already fed.
            if (chosenBuff.Effect != null)
            {
                foreach (var part in chosenBuff.BodyPartsToApply)
                {
                    if (_partsController != null && _partsController.CheckPart(part) && _partsController.CheckPartNotHasEffect(part))
                    {
                        _partsController.ApplyEffectToPart(part, chosenBuff.Effect);
                        return;
                    }
                }
                    
                foreach (var part in chosenBuff.BodyPartsToApply)
                {
                    if (_partsController != null && _partsController.CheckPart(part))
                    {
                        _partsController.ApplyEffectToPart(part, chosenBuff.Effect);
                        return;
                    }
                }
            }
        }

        public void ApplyRandomEffect()
        {
            // Goes through the full purchase, so it also feeds by that buff's price;
            // _randomEffects must not be empty.
            BuyAndApplyBuff(_randomEffects[Random.Range(0, _randomEffects.Length)]);
        }

        public bool CheckBuff(Buff.Buff buff)
        {
            foreach (var part in buff.PartsToLose)
                if (_partsController != null && _partsController.CheckPart(part)) break;
            
            // The result depends on BodyPartsToApply: true when at least one listed part passes
            // CheckPart.
            foreach (var part in buff.BodyPartsToApply)
                if (_partsController != null && _partsController.CheckPart(part))
                    return true;

            return false;
        }
        
        /// <summary>
        /// Uses the same two-pass order as BuyAndApplyBuff's effect step, but checks the parts as
        /// they are now, before any part is lost, returning None when no part qualifies.
        /// </summary>
        public BodyPart GetPartForBuffToApply(Buff.Buff buff)
        {
            foreach (var part in buff.BodyPartsToApply)
            {
                if (_partsController != null && _partsController.CheckPart(part) && _partsController.CheckPartNotHasEffect(part))
                {
                    return part;
                }
            }
            
            foreach (var part in buff.BodyPartsToApply)
            {
                if (_partsController != null && _partsController.CheckPart(part))
                {
                    return part;
                }
            }

            return BodyPart.None;
        }

        private void Awake()
        {
            // Without a GameManager in the scene, enemy deaths don't feed the parasite and only
            // buffs do; OnDestroy removes the handler.
            _gameManager = FindAnyObjectByType<GameManager>();
            if (_gameManager != null)
            {
                _gameManager.OnEnemyDeath += FeedParasite;
            }
            
            // Set before UpdateParasiteInfo, which divides by this threshold.
            _currentSatietyThresholdParasite = _initialSatietyThreshold;
            UpdateParasiteInfo();
        }
        
        private void Update()
        {
            HandleHunger();
        }
        
        private void HandleHunger()
        {
            _timeSinceLastFed += Time.deltaTime;

            if (_timeSinceLastFed >= _starvationDelay)
            {
                if (!_isStarving)
                {
                    _isStarving = true;
                    // The color tween starts only on the switch into starving, not on every frame.
                    AnimateHungerVisual(Color.red, 0.5f);
                }

                _damageTimer += Time.deltaTime;
                // With the defaults, 20 s after the last feeding the player loses 5 health about
                // once a second; resetting to 0 drops any leftover frame time.
                if (_damageTimer >= _damageInterval)
                {
                    ApplyDamageToPlayer();
                    _damageTimer = 0f;
                }
            }
        }
        
        private void ApplyDamageToPlayer()
        {
            if (_health != null)
            {
                _health.ChangeHealth(-_hungerDamage);

                if (_hungerIndicatorImage != null)
                    _hungerIndicatorImage.transform.DOPulseScale(1.1f, 0.15f);
            }
        }

        public void FeedParasite()
        {
            _timeSinceLastFed = 0f;
            _damageTimer = 0f;

            if (_isStarving)
            {
                _isStarving = false;
                AnimateHungerVisual(Color.white, 0.2f);
            }
            
            _currentSatietyParasite += _feedAmount;
            _feedAmount = 1;

            // Example: 48 of 50 plus a price of 10 gives 58, which leaves 8 and evolves once; the
            // loop repeats only while satiety still meets the newly multiplied threshold.
            while (_currentSatietyParasite >= _currentSatietyThresholdParasite)
            {
                _currentSatietyParasite -= _currentSatietyThresholdParasite;
                EvolveParasite();
            }
            
            UpdateParasiteInfo();
        }

        private void AnimateHungerVisual(Color targetColor, float duration)
        {
            if (_hungerIndicatorImage != null)
            {
                // Kills any running tween on the image first, so the starving and fed color tweens
                // never overlap.
                _hungerIndicatorImage.DOKill();
                _hungerIndicatorImage.DOColor(targetColor, duration);
            }
        }

        private void UpdateParasiteInfo()
        {
            if (_progressImage != null)
                _progressImage.DOFillAmount((float)_currentSatietyParasite / _currentSatietyThresholdParasite, 0.2f);

            if (_levelText != null)
                _levelText.text = $"{_levelString}{_currentLevelParasite}";
        }

        private void EvolveParasite()
        {
            _currentLevelParasite++;
            _currentSatietyThresholdParasite *= GetThresholdMultiplier();

            // Levels 5, 10, 15 and so on suggest buffs, once for each multiple of 5 passed in a
            // single feeding.
            if (_currentLevelParasite % 5 == 0)
            {
                _viewer.SuggestBuffs();
            }
        }

        private int GetThresholdMultiplier() => Random.Range(MinThresholdMultiplier, MaxThresholdMultiplier);

        private void OnDestroy()
        {
            if (_gameManager != null)
                _gameManager.OnEnemyDeath -= FeedParasite;
            
            if (_hungerIndicatorImage != null)
                _hungerIndicatorImage.DOKill();
        }
    }
}
