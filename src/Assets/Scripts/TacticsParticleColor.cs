/*
 * Tints a particle renderer by the current scene lighting. It registers itself with
 * TacticsLighting in Awake and receives the current light values straight away. On each light
 * change, it multiplies the material's starting _TintColor by the light mix and writes the result
 * into a property block on the renderer.
 */
using UnityEngine;

public class TacticsParticleColor : MonoBehaviour, ITacticsLightChangeListener
{
    [SerializeField]
    private ParticleSystemRenderer ParticleRenderer;

    /// <summary>
    /// Shared shader property ID, looked up once by the first instance to wake; -1 marks it as not
    /// yet looked up.
    /// </summary>
    private static int TintPropertyId = -1;

    private Color initialColor;
    private MaterialPropertyBlock propertyBlock;

    private void Reset()
    {
        ParticleRenderer = GetComponent<ParticleSystemRenderer>();
    }

    private void Awake()
    {
        if (TintPropertyId == -1)
        {
            TintPropertyId = Shader.PropertyToID("_TintColor");
        }

        initialColor = ParticleRenderer.sharedMaterial.GetColor(TintPropertyId);

        TacticsLighting.RegisterListener(this);
    }

    public Color Color {
        get {
            return this.initialColor;
        }
        set {
            initialColor = value;
            // Re-sends the current light values to every listener, so this renderer is re-tinted
            // with the new base colour.
            TacticsLighting.UpdateListeners();
        }
    }

    void ITacticsLightChangeListener.OnLightChanged(float lightIntensity, Color lightColor, Color ambientColor)
    {
        if(ParticleRenderer == null)
        {
            return;
        }

        // Sun light scaled by intensity, plus ambient, divided by 1.5. For example, white light at
        // intensity 1 with ambient 0.5 grey gives (1 + 0.5) / 1.5 = 1, leaving the base tint
        // unchanged; alpha is forced to 1 so the base colour's alpha is kept.
        Color color = (lightColor * lightIntensity + ambientColor) / 1.5f;
        color.a = 1;
        Color tintColor = initialColor * color;

        if(propertyBlock == null)
        {
            propertyBlock = new MaterialPropertyBlock();
        }

        propertyBlock.SetColor(TintPropertyId, tintColor);
        ParticleRenderer.SetPropertyBlock(propertyBlock);
    }
}
