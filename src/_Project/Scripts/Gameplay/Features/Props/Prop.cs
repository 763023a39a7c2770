/*
 * Breakable prop whose rigidbody pieces stay kinematic, with colliders off, until the first
 * TakeDamage. At that point each piece gets physics and an upward impulse with random spin. Each
 * piece then shrinks after a delay and is destroyed. The prop object itself is destroyed just
 * after the last fade ends.
 */
using DG.Tweening;
using UnityEngine;

namespace _Project.Scripts.Gameplay.Features.Props
{
    public class Prop : MonoBehaviour
    {
        [SerializeField] private float explosionForce = 5f;
        [SerializeField] private float torqueForce = 200f;
        [SerializeField] private float delayBeforeFade = 2f;
        [SerializeField] private float fadeDuration = 1f;

        [SerializeField] private Rigidbody[] propParts;
        
        private bool _isDestroyed = false;

        void Awake()
        {
            TogglePartsPhysics(false);
        }

        public void TakeDamage()
        {
            // _isDestroyed makes every later hit do nothing.
            if (_isDestroyed) return;
            _isDestroyed = true;
            Explode();
        }

        private void Explode()
        {
            // Turns off the prop's own collider, if it has one, before the pieces take over.
            if (TryGetComponent(out Collider col))
                col.enabled = false;

            TogglePartsPhysics(true);
            
            foreach (var part in propParts)
            {
                if (part == null) continue;
                
                Vector3 dir = Random.insideUnitSphere.normalized;
                // Raising y to at least 0.5 before renormalizing points every push upward: (0.6,
                // -0.8, 0) becomes (0.6, 1.3, 0), then about (0.42, 0.91, 0).
                dir.y = Mathf.Abs(dir.y) + 0.5f;
                dir = dir.normalized;

                part.AddForce(dir * explosionForce, ForceMode.Impulse);
                Vector3 randomTorque = new Vector3(
                    Random.Range(-torqueForce, torqueForce),
                    Random.Range(-torqueForce, torqueForce),
                    Random.Range(-torqueForce, torqueForce)
                );
                part.AddTorque(randomTorque);
                
                part.transform.DOScale(Vector3.zero, fadeDuration).SetDelay(delayBeforeFade)
                    .SetEase(Ease.InBack).OnComplete(() => Destroy(part.gameObject));
            }
            
            // With the defaults this is 2 + 1 + 0.1 = 3.1 s, after every piece's shrink tween has
            // ended.
            Destroy(gameObject, delayBeforeFade + fadeDuration + 0.1f);
        }

        private void TogglePartsPhysics(bool state)
        {
            foreach (var part in propParts)
            {
                if (part == null) continue;

                part.isKinematic = !state;

                if (part.TryGetComponent(out Collider col))
                    col.enabled = state;
            }
        }
    }
}
