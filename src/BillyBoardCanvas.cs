/*
 * Keeps a world-space element facing the camera each frame by applying the main camera's rotation
 * on top of its starting local rotation.
 */
using UnityEngine;
using Unity.Burst;

[BurstCompile]
public class BillyBoardCanvas : MonoBehaviour
{
    private Transform camTransform;
    private Quaternion originalRotation;

    void Awake()
    {
        camTransform = Camera.main.transform;
        originalRotation = transform.localRotation;
    }

    void Update()
    {
        transform.rotation = camTransform.rotation * originalRotation;
    }
}
