/*
 * Each frame, fades a particle material's _TintColor by the alpha of a CanvasGroup and an Image.
 * It can optionally take the Image's colour as the base instead of the starting tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticleTransparencyFromUIAlpha : MonoBehaviour {
    [SerializeField]
    CanvasGroup CanvasGroup = null;

    [SerializeField]
    Image Image = null;

    [SerializeField]
    bool GetColor = false;

    Material material = null;
    Color initialColor;

    void Awake() {
        // .material gives this renderer its own material instance, so the tint changes affect no
        // other renderer.
        material = GetComponent<Renderer>().material;
        initialColor = material.GetColor("_TintColor");
    }

    void Update () {
        var color = initialColor;
        if (GetColor && Image != null) {
            color = Image.color;
        }
        if (CanvasGroup != null) {
            color.a *= CanvasGroup.alpha;
        }
        if (Image != null) {
            color.a *= Image.color.a;
        }
        material.SetColor("_TintColor", color);
    }
}
