/*
 * Raises a configured event with the entering object when something on a selected layer enters
 * this trigger, optionally destroying itself afterwards.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventByTrigger : MonoBehaviour
{
    [SerializeField] private UnityEvent<GameObject> _unityEvent;
    [SerializeField] private LayerMask _layerMask;
    [SerializeField] private bool _destroyOnTrigger;

    private void OnTriggerEnter(Collider other)
    {
        // Shift binds tighter than &, so an object on layer 8 tests bit 256 of the mask.
        if ((1 << other.gameObject.layer & _layerMask) != 0)
        {
            _unityEvent?.Invoke(other.gameObject);
            if (_destroyOnTrigger)
            {
                Destroy(gameObject);
            }
        }
    }
}
