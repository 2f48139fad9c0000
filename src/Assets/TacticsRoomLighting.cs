/*
 * Maintains global shader inputs for room lighting: a light map with one texel per grid cell, a
 * room light color scaled by RoomColorMultiplier, an attenuation texture, and eight flicker values
 * refreshed every frame. In the light map, cells of lit rooms hold RoomLightColor and all others
 * hold black. Initialize must run before ChangeLight or IsLightOn, because it sizes the per-room
 * flags and builds the map. Room ids index roomLights directly, so valid ids run from 0 through
 * the grid's MaxRoomId.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TacticsRoomLighting : MonoBehaviour
{

    [SerializeField]
    private Color RoomLightColor = Color.white;
    [SerializeField]
    private float RoomColorMultiplier = 1;

    [SerializeField]
    private Texture2D AttenuationTexture;

    private Battleground battleground;

    private bool[] roomLights;
    private Texture2D lightMap;

    /// <summary>
    /// One phase offset per entry of the _Noise array, so each value flickers out of step with the
    /// others.
    /// </summary>
    private float[] noiseOffsets = new float[8] { 0f, 0.6f, 0.15f, 0.3f, 0.9f, 0.45f, 0.8f, 0.7f };
    private float[] noiseArray = new float[8];
    private const float NoiseFrequency = 1;

    private const float BlinkingThreshold = 0.5f;

    private static int attenuationLightId = -1;
    private static int noiseId = -1;

    private float noiseTime;

    public void Initialize(Battleground battleground)
    {
        this.battleground = battleground;

        roomLights = new bool[battleground.Grid.MaxRoomId + 1];

        InitializeTexture();
    }

    public void ChangeLight(int roomId, bool isOn)
    {
        // An unchanged state skips the full-grid scan and the texture upload.
        if (roomLights[roomId] == isOn)
        {
            return;
        }

        roomLights[roomId] = isOn;

        var battleGrid = battleground.Grid;

        var lightColor = isOn ? RoomLightColor : Color.black;

        // Scans every cell and paints those of this room; Apply then uploads all the edited texels
        // at once.
        for (int x = 0; x < battleGrid.gridSizeX; x++)
        {
            for (int y = 0; y < battleGrid.gridSizeY; y++)
            {
                int roomIndex = battleGrid.GetCellIndex(x, y);
                if (battleGrid.CellRoomIds[roomIndex] == roomId)
                {
                    lightMap.SetPixel(x, y, lightColor);
                }
            }
        }
        lightMap.Apply();
    }

    public bool IsLightOn(int roomId)
    {
        return roomLights[roomId];
    }

    private void OnValidate()
    {
        UpdateRoomLightColor();
    }

    private void UpdateRoomLightColor()
    {
        // Example: white with a multiplier of 2 sends (2, 2, 2, 2), so values above 1 can brighten
        // past the base color.
        Shader.SetGlobalVector("_RoomLightColor", RoomLightColor * RoomColorMultiplier);
    }

    private void Awake()
    {
        if (!Application.isPlaying)
        {
            Shader.SetGlobalTexture("_LightMap", Texture2D.blackTexture);
            // In edit mode only a black light map and the attenuation texture are bound;
            // OnValidate supplies the room color there.
            DisableLightAttenuation();
            return;
        }

        UpdateRoomLightColor();
    }

    private void OnDestroy()
    {
        if (lightMap != null)
        {
            Destroy(lightMap);
        }

        lightMap = null;
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            // Rebound every edit-mode frame so the global keeps pointing at this component's
            // texture.
            DisableLightAttenuation();
        }

        UpdateNoise();
    }

    private void DisableLightAttenuation()
    {
        if (attenuationLightId == -1)
        {
            attenuationLightId = Shader.PropertyToID("_MyLightTexture");
        }

        Shader.SetGlobalTexture(attenuationLightId, AttenuationTexture);
    }

    private void InitializeTexture()
    {
        var width = battleground.Grid.gridSizeX;
        var height = battleground.Grid.gridSizeY;

        // No mipmaps, point filtering and clamping keep each cell's color sharp and stop the edges
        // from wrapping.
        lightMap = new Texture2D(width, height, TextureFormat.RGB24, false);
        lightMap.wrapMode = TextureWrapMode.Clamp;
        lightMap.filterMode = FilterMode.Point;
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                lightMap.SetPixel(i, j, Color.black);
            }
        }
        lightMap.Apply();

        Shader.SetGlobalTexture("_LightMap", lightMap);

        DisableLightAttenuation();
    }

    private void UpdateNoise()
    {
        // Time advances by NoiseFrequency units per second, here one.
        noiseTime += NoiseFrequency * Time.deltaTime;

        for (int i = 0; i < noiseArray.Length; i++)
        {
            noiseArray[i] = CalculateNoise(noiseTime + noiseOffsets[i]);
        }

        if (noiseId == -1)
        {
            noiseId = Shader.PropertyToID("_Noise");
        }

        Shader.SetGlobalFloatArray(noiseId, noiseArray);
    }

    private float CalculateNoise(float t)
    {
        // Three Perlin octaves at 1x, 2x and 4x speed are averaged, shifted up by 0.5, clamped to
        // [0, 1] and then mapped into [0.5, 1]: an average of 0.2 gives 0.7 and then 0.85.
        var p = Mathf.PerlinNoise(t, 0f);
        var p2 = Mathf.PerlinNoise(0.5f + t * 2f, 0f);
        var p3 = Mathf.PerlinNoise(0.25f + t * 4f, 0f);

        return ((Mathf.Clamp01((p + p2 + p3) / 3f + 0.5f) + 1f) * 0.5f);
    }
}
