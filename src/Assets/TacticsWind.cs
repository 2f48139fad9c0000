/*
 * Copies the wind settings to global shader properties on enable and again every frame, in edit
 * mode too, so inspector changes show at once. A missing noise texture falls back to the built-in
 * white texture. Horizontal variants are derived from the base settings.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TacticsWind : MonoBehaviour
{
    [SerializeField] public float _WindNoiseScale = 0.1f;
    [SerializeField] public float _WindNoiseSpeed = 0.1f;
    [SerializeField] public float _WindNoiseStrength = 0.3f;

    [SerializeField] public Vector4 _Wind_Direction = new Vector4(1f, 0f, 1f, 0f);
    [SerializeField] public float _WindFrequency = 1.5f;
    [SerializeField] public float _WindAmplitude = 0.03f;

    [SerializeField] public float _WindHorizontalFrequencyMultiplier = 1.4f;
    [SerializeField] public float _WindHorizontalAmplitudeMultiplier = 1.2f;

    [SerializeField]
    public Texture NoiseTexture;

    private void OnEnable()
    {
        if (NoiseTexture != null)
        {
            Shader.SetGlobalTexture("_WindNoise", NoiseTexture);
        }
        else
        {
            Shader.SetGlobalTexture("_WindNoise", Texture2D.whiteTexture);
        }

        UpdateShaderParameters();
    }

    private void Update()
    {
        UpdateShaderParameters();
    }

    private void UpdateShaderParameters()
    {
        Shader.SetGlobalFloat("_WindNoiseScale", _WindNoiseScale);
        Shader.SetGlobalFloat("_WindNoiseSpeed", _WindNoiseSpeed);
        Shader.SetGlobalFloat("_WindNoiseStrength", _WindNoiseStrength);

        Shader.SetGlobalVector("_Wind_Direction", _Wind_Direction);

        // The cross product with up gives a perpendicular ground-plane direction: the default (1,
        // 0, 1) yields (-1, 0, 1), and the w component is dropped.
        Shader.SetGlobalVector("_Wind_DirectionHorizontal", Vector3.Cross(_Wind_Direction, Vector3.up));

        Shader.SetGlobalFloat("_WindFrequency", _WindFrequency);
        Shader.SetGlobalFloat("_WindAmplitude", _WindAmplitude);

        Shader.SetGlobalFloat("_WindHorizontalFrequencyMultiplier", _WindHorizontalFrequencyMultiplier);
        Shader.SetGlobalFloat("_WindHorizontalAmplitudeMultiplier", _WindHorizontalAmplitudeMultiplier);

        // With the defaults, the horizontal frequency is 1.5 × 1.4 = 2.1 and the horizontal
        // amplitude is 0.03 × 1.2 = 0.036.
        Shader.SetGlobalFloat("_WindFrequencyHorizontal", _WindFrequency * _WindHorizontalFrequencyMultiplier);
        Shader.SetGlobalFloat("_WindAmplitudeHorizontal", _WindAmplitude * _WindHorizontalAmplitudeMultiplier);
    }
}
