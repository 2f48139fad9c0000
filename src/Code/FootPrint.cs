/*
 * Fades a footprint's material alpha linearly from 1 to 0 over ten seconds, then deactivates and
 * destroys its object. At 2.5 seconds the alpha is 0.75.
 */
using UnityEngine;

public class FootPrint : MonoBehaviour
{
  [SerializeField]
  private MeshRenderer Mesh;

  private Material material;
  private Color color;
  private float time;
  private const float Life = 10f;

  private void Awake()
  {
    // Renderer.material gives this renderer its own material instance, so fading one footprint
    // does not touch others.
    material = Mesh.material;
    color = material.color;
  }

  private void OnEnable()
  {
    time = 0;
  }

  private void Update()
  {
    time += Time.deltaTime;
    if (time > Life)
    {
      gameObject.SetActive(false);
      Destroy(gameObject);
      return;
    }
    var c = color;
    c.a = Mathf.Lerp(1, 0, time / Life);
    material.color = c;
  }
}
