/*
 * Scales a transform uniformly to a target with DOTween, then back to scale 1 over the same
 * duration.
 */
using UnityEngine;
using DG.Tweening;

public static class TransformExtensions
{
    public static void DOPulseScale(this Transform transform, float targetScale, float duration)
    {
        transform.DOScale(targetScale, duration).OnComplete(() =>
        {
            transform.DOScale(1f, duration);
        });
    }
}
