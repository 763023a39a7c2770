/*
 * Applies a random effect to a ParasiteController found by searching the scene.
 */
using _Project.Scripts.Gameplay.Features.Parasite;
using UnityEngine;

public class Spikes : MonoBehaviour
{

    public void Effect()
    {
        FindAnyObjectByType<ParasiteController>().ApplyRandomEffect();
    }
}
