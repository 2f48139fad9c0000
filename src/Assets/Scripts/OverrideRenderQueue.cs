using UnityEngine;

public class OverrideRenderQueue : MonoBehaviour {
    [SerializeField]
    int RenderQueue = 3000;

    [SerializeField]
    Renderer Renderer;

    Material material = null;

    void Reset()
    {
        Renderer = GetComponent<Renderer>();
    }

    /// <summary>
    /// UpdateRenderQueue is called only from here, and Unity invokes OnValidate in the editor.
    /// </summary>
    void OnValidate()
    {
        if (Renderer == null || Renderer.sharedMaterial == null)
            return;
        UpdateRenderQueue();
    }

    void UpdateRenderQueue() 
    {
        // The clone is made once and reused, so later queue changes edit the same instance. Other
        // renderers on the shared material keep their queue.
        if (material == null) {
            // need a new material per-renderer, otherwise things seem to misbehave when enabling/disabling the script component
            material = new Material(Renderer.sharedMaterial);
            Renderer.material = material;
        }
        material.renderQueue = RenderQueue;
    }
}
