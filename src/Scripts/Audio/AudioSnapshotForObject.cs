/*
 * Fades to the target snapshot while enabled and back to default when disabled, over BlendTime.
 */
using UnityEngine;

public class AudioSnapshotForObject : AudioSnapshotBlender
{
    [SerializeField] private float BlendTime = 1;

    private void OnEnable()
    {
        FadeToTarget(BlendTime);
    }
    private void OnDisable()
    {
        FadeToDefault(BlendTime);
    }
}
