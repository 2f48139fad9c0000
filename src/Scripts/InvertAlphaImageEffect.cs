using UnityEngine;

public class InvertAlphaImageEffect : MonoBehaviour
{
    /// <summary>
    /// Created on the first render and reused for every later frame.
    /// </summary>
    private Material material;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Create the Material with the according Shader
        if (material == null)
            material = new Material(Shader.Find("Hidden/MapLightCoockie"));

        // Apply the material to the Camera and make it render.
        Graphics.Blit(source, destination, material);
    }
}
