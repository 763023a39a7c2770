/*
 * Tracks which body parts the player still has, removes them, attaches buff effects to them, and
 * then pushes the resulting body state to PlayerMovement. A Parts entry is marked as lost by
 * setting its PartType to None, and every lookup searches by PartType, so a removed entry drops
 * out of all later queries. Removing a part and changing an effect both adjust the shared
 * _updateCount sum of Speed effect values and then call UpdateBodyState, which derives a SpeedType
 * and limb flags for the movement component. Losing the head raises OnPlayerDeath, which is wired
 * to GameplayBootstrap.EndGame while the component is enabled.
 */
using System;
using System.Linq;
using _Project.Scripts.Gameplay.Features.Buff;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace _Project.Scripts.Gameplay.Features.Player
{
    /// <summary>
    /// Inspector data for one part: its image and three sprites, the objects hidden on removal, the
    /// prefabs spawned on removal (_parties), and the parts removed along with this one.
    /// </summary>
    [Serializable]
    public class Parts
    {
        [SerializeField] private BodyPart _partType;
        [SerializeField] private Image _partImage;
        [SerializeField] private Sprite _partSpriteNormal;
        [SerializeField] private Sprite _partSpritePositiveEffect;
        [SerializeField] private Sprite _partSpriteNegativeEffect;
        /// <summary>
        /// ApplyEffectToPart sets _currentEffect and _hasEffect together, and RemoveBodyPart clears
        /// them together; UpdateBodyState reads CurrentEffect whenever HasEffect is true.
        /// </summary>
        [SerializeField] private Buff.Effect _currentEffect;
        [SerializeField] private bool _hasEffect;
        [SerializeField] private GameObject[] _partObjects;
        [SerializeField] private BodyPart[] _reliantParts;
        [SerializeField] private GameObject[] _parties;

        /// <summary>
        /// RemoveBodyPart sets this to BodyPart.None to mark the entry as lost, which hides it from
        /// GetPartIndex, CheckPart and CheckPartNotHasEffect.
        /// </summary>
        public BodyPart PartType
        {
            get => _partType;
            set => _partType = value;
        }

        public bool HasEffect
        {
            get => _hasEffect;
            set => _hasEffect = value;
        }

        public Buff.Effect CurrentEffect
        {
            get => _currentEffect;
            set => _currentEffect = value;
        }

        public Sprite PartSpritePositiveEffect => _partSpritePositiveEffect;

        public Sprite PartSpriteNegativeEffect => _partSpriteNegativeEffect;

        public BodyPart[] ReliantParts => _reliantParts;

        public GameObject[] PartObjects => _partObjects;

        public GameObject[] Parties => _parties;
        public Image PartImage => _partImage;
    }
    
    public class PartsController : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField] private Parts[] _availableParts;
        [SerializeField] private PlayerMovement _playerMovement;
        [SerializeField] private PlayerStats _playerStats;
        [SerializeField] private Volume _badVisionVolume;
        [SerializeField] private Color _partDeadColor;
        [SerializeField] private Color _partEffectColor;
        [SerializeField] private Transform _partSpawn;

        #endregion

        #region Private Fields

        /// <summary>
        /// Sum of the Values of Speed effects on parts still present. For example, effects of 0.3
        /// and 0.4 give 0.7, which PlayerMovement turns into a speed of 7 under SpeedType.Updates.
        /// </summary>
        private float _updateCount;
        private bool _isTheHeadOnly;
        private bool _isHeadAndBodyOnly;
        private int _testPartIndex;

        #endregion
        
        #region Public Fields

        /// <summary>
        /// Starts with a no-op handler and is raised only when the head is removed.
        /// </summary>
        public event Action OnPlayerDeath = () => { };
        private GameplayBootstrap _gameplayBootstrap;

        #endregion
        
        #region Public Properties

        public bool IsTheHeadOnly => _isTheHeadOnly;
        public bool IsHeadAndBodyOnly => _isHeadAndBodyOnly;

        #endregion
        
        #region Test

        /// <summary>
        /// Each call removes the next BodyPart by numeric value, so the first call removes
        /// (BodyPart)1 and value 0 is never passed.
        /// </summary>
        public void Test()
        {
            _testPartIndex++;
            RemoveBodyPart((BodyPart)_testPartIndex);
        }

        #endregion

        #region Lifecycle

        private void Awake()
        {
            _gameplayBootstrap = FindAnyObjectByType<GameplayBootstrap>();
        }
        
        /// <summary>
        /// Relies on Awake having found the bootstrap; Unity calls Awake before OnEnable.
        /// </summary>
        private void OnEnable()
        {
            
            OnPlayerDeath += _gameplayBootstrap.EndGame;
        }

        private void OnDisable()
        {
            OnPlayerDeath -= _gameplayBootstrap.EndGame;
        }

        /// <summary>
        /// Returns false when no entry has this PartType. That includes a part already removed,
        /// because its PartType was reset to None.
        /// </summary>
        public bool RemoveBodyPart(BodyPart part)
        {
            var partIndex = GetPartIndex(part);
            if (partIndex == -1) return false;

            var targetPart = _availableParts[partIndex];

            foreach (var obj in targetPart.PartObjects)
            {
                if (obj != null) obj.SetActive(false);
            }

            // Withdraws the part's effect from the stats and, for a Speed effect, from
            // _updateCount, so a lost part stops counting toward the Updates speed.
            if (targetPart.HasEffect && targetPart.CurrentEffect != null)
            {
                _playerStats.DiscardEffect(targetPart.CurrentEffect);
                if (targetPart.CurrentEffect.BuffType == BuffType.Speed)
                {
                    _updateCount -= targetPart.CurrentEffect.Value;
                }

                targetPart.HasEffect = false;
                targetPart.CurrentEffect = null;
            }

            if (targetPart.PartImage != null) targetPart.PartImage.DOColor(_partDeadColor, 0.5f);
            
            foreach (var obj in targetPart.Parties)
            {
                // Spawns each prefab listed in Parties at the spawn point's position and rotation.
                if (obj != null) Instantiate(obj, _partSpawn.position, _partSpawn.rotation);
            }

            // Marking the entry before the recursive calls below makes cycles in ReliantParts
            // terminate: a part reached a second time is no longer found and returns false.
            targetPart.PartType = BodyPart.None;
            // Runs at every level of the recursion, so the last call leaves the movement state
            // matching all removals.
            UpdateBodyState();
            foreach (var reliantPart in targetPart.ReliantParts)
                RemoveBodyPart(reliantPart);

            if (part == BodyPart.EyeLeft || part == BodyPart.EyeRight)
            {
                // Each lost eye adds 0.5 to the volume weight, so losing both eyes brings it to 1.
                _badVisionVolume.weight += 0.5f;
            }
            else if (part == BodyPart.Head)
            {
                // Raised after the reliant parts are removed, so listeners see the final body
                // state.
                OnPlayerDeath?.Invoke();
            }

            return true;
        }

        /// <summary>
        /// Returns false when the part is absent. Otherwise the part ends up holding exactly this
        /// one effect, and any previous effect is first discarded from the stats and from
        /// _updateCount.
        /// </summary>
        public bool ApplyEffectToPart(BodyPart part, Buff.Effect effect)
        {
            var partIndex = GetPartIndex(part);
            if (partIndex == -1) return false;

            var targetPart = _availableParts[partIndex];

            if (targetPart.HasEffect && targetPart.CurrentEffect != null)
            {
                _playerStats.DiscardEffect(targetPart.CurrentEffect);
                if (targetPart.CurrentEffect.BuffType == BuffType.Speed)
                {
                    _updateCount -= targetPart.CurrentEffect.Value;
                }
            }

            targetPart.CurrentEffect = effect;
            if (effect.BuffType == BuffType.Speed)
            {
                _updateCount += effect.Value;
            }

            targetPart.HasEffect = true;

            if (targetPart.PartImage != null)
            {
                // Fades the image out over 0.2 s, switches to the negative sprite when Value is
                // below zero and to the positive sprite otherwise (zero included), then fades back
                // in. The color tween below starts at the same moment.
                targetPart.PartImage.DOFade(0f, 0.2f).OnComplete(() =>
                {
                    targetPart.PartImage.sprite = effect.Value < 0
                        ? targetPart.PartSpriteNegativeEffect
                        : targetPart.PartSpritePositiveEffect;
                    targetPart.PartImage.DOFade(1f, 0.2f);
                });
                targetPart.PartImage.DOColor(_partEffectColor, 0.5f);
            }

            // Stats and body state are updated after the part records the effect, so
            // UpdateBodyState sees it when deciding on SpeedType.Updates.
            _playerStats.ApplyEffect(effect);
            UpdateBodyState();
            return true;
        }

        /// <summary>
        /// Returns the index of the first non-null entry with this PartType, or -1 when none
        /// matches or the array is unset.
        /// </summary>
        public int GetPartIndex(BodyPart part)
        {
            if (_availableParts == null) return -1;
            return Array.FindIndex(_availableParts, a => a != null && a.PartType == part);
        }

        #endregion

        #region Body State

        /// <summary>
        /// Skips everything, including the IsTheHeadOnly and IsHeadAndBodyOnly flags, when either
        /// reference is missing.
        /// </summary>
        private void UpdateBodyState()
        {
            if (_playerMovement == null || _availableParts == null) return;

            bool hasBodyPart = CheckPart(BodyPart.Body);
            bool hasLeftArm = CheckPart(BodyPart.ArmLeft);
            bool hasRightArm = CheckPart(BodyPart.ArmRight);
            bool hasLeftLeg = CheckPart(BodyPart.LegLeft);
            bool hasRightLeg = CheckPart(BodyPart.LegRight);

            // Head only means no limbs, body, ears or eyes. Head and body only is the same test
            // without the body check, so both flags are true once the body is gone too.
            _isTheHeadOnly = !hasLeftArm && !hasRightArm && !hasLeftLeg && !hasRightLeg && !hasBodyPart &&
                             !CheckPart(BodyPart.EarLeft) && !CheckPart(BodyPart.EarRight) &&
                             !CheckPart(BodyPart.EyeLeft) && !CheckPart(BodyPart.EyeRight);
            
            _isHeadAndBodyOnly = !hasLeftArm && !hasRightArm && !hasLeftLeg && !hasRightLeg && 
                             !CheckPart(BodyPart.EarLeft) && !CheckPart(BodyPart.EarRight) &&
                             !CheckPart(BodyPart.EyeLeft) && !CheckPart(BodyPart.EyeRight);
            
            // Counts only the body and limbs, so remaining ears or eyes do not stop PlayerMovement
            // treating the player as head only.
            bool noBodyParts = !hasBodyPart && !hasLeftArm && !hasRightArm && !hasLeftLeg && !hasRightLeg;

            SpeedType speedType;

            // The checks run in order: missing legs outrank a single leg, which outranks speed
            // effects. For example, one leg plus a Speed effect gives OneLeg.
            if (noBodyParts)
            {
                speedType = SpeedType.NoLegs;
            }
            else if (!hasLeftLeg && !hasRightLeg)
            {
                speedType = SpeedType.NoLegs;
            }
            else if (hasLeftLeg != hasRightLeg)
            {
                speedType = SpeedType.OneLeg;
            }
            else if (_availableParts.Any(p => p != null && p.HasEffect && p.CurrentEffect.BuffType == BuffType.Speed))
            {
                speedType = SpeedType.Updates;
            }
            else
            {
                speedType = SpeedType.Default;
            }

            _playerMovement.SetBodyState(
                speedType,
                hasRightLeg,
                hasLeftLeg,
                hasRightArm,
                hasLeftArm,
                noBodyParts,
                _updateCount
            );
        }

        public bool CheckPart(BodyPart part)
        {
            return _availableParts.Any(p => p != null && p.PartType == part);
        }
        
        public bool CheckPartNotHasEffect(BodyPart part)
        {
            // True only when the part is present and carries no effect.
            return _availableParts.Any(p => p != null && p.PartType == part && !p.HasEffect);
        }

        #endregion
    }
}
