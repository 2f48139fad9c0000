/*
 * Makes the assigned camera render a depth-and-normals texture once the component wakes.
 */
using UnityEngine;

public class CameraDepthEnabler : MonoBehaviour
{
    [SerializeField] private Camera Camera;

    private void Reset()
    {
        Camera = GetComponent<Camera>();
    }

    private void Awake()
    {
        Camera.depthTextureMode = DepthTextureMode.DepthNormals;
    }
}
