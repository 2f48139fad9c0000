/*
 * Reports a renderer to TacticsRoomShadowManager, first as registered and then as it enters or
 * leaves camera view. A renderer found at runtime is also counted as visible at once. The calls do
 * nothing unless the manager's Awake has already run.
 */
using UnityEngine;

public class TacticsRoomShadow : MonoBehaviour
{
    [SerializeField]
    private Renderer Renderer;

    private void Reset()
    {
        Renderer = GetComponent<Renderer>();
    }

    private void Awake()
    {
        if (Renderer == null)
        {
            Renderer = GetComponent<Renderer>();
            TacticsRoomShadowManager.RegisterObject(Renderer);
            TacticsRoomShadowManager.OnObjectVisible(Renderer);
        }
        else
        {
            TacticsRoomShadowManager.RegisterObject(Renderer);
        }
    }

    private void OnBecameVisible()
    {
        TacticsRoomShadowManager.OnObjectVisible(Renderer);
    }

    private void OnBecameInvisible()
    {
        TacticsRoomShadowManager.OnObjectInvisible(Renderer);
    }
}
