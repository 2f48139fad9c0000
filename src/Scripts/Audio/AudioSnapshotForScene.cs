/*
 * Fades to the target snapshot on Start and back to default on destroy, over BlendTime.
 */
using UnityEngine;

public class AudioSnapshotForScene : AudioSnapshotBlender
{
    [SerializeField] private float BlendTime = 1;

    private void Start()
    {
        FadeToTarget(BlendTime);
    }
    private void OnDestroy()
    {
        FadeToDefault(BlendTime);
    }
}
