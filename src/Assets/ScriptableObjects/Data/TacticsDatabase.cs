/*
 * A tactics tuning asset holding colours, marker sprites, action icons, ranges and hit chance
 * curves. It is loaded or created on demand and cached in a static field. Preload lets callers
 * load it before first use, and Instance goes through Preload on every read.
 */
using UnityEngine;

public class TacticsDatabase : ScriptableObject
{
    public Color NormalColor;
    public Color NormalColorDark;
    public Color NormalColorPale;
    public Color AlarmColor;
    public Color AlarmColorDark;
    public Color AlarmColorPale;
    public Color AlarmColorPin;
    public Color[] NormalPinColors;
    public Color[] ImportantPinColors;
    public Color[] DoorWindColors;
    public Color CopWithActionPointsOutlineColor;
    public Color CopWithoutActionPointsOutlineColor;

    [Space]
    public Sprite[] Markers;
    public TacticsActionData[] Actions;

    [Space]
    public int MaxTaserRange;
    public int MaxThrowClipRange;
    public AnimationCurve ShotChance;
    public AnimationCurve EnemyShotChance;
    public AnimationCurve TaserChance;

    private const string AssetName = "TacticsDatabase";
    private static TacticsDatabase instance;

    public static TacticsDatabase Instance
    {
        get
        {
            Preload();
            return instance;
        }
    }

    public static void Preload()
    {
        if (instance == null)
        {
            instance = DataAssetManager.LoadOrCreateDataAsset<TacticsDatabase>(AssetName);
        }
    }

    public static Sprite GetActionIcon(TacticsActions action)
    {
        // This is a linear search where the first entry whose Action matches wins, so a later
        // duplicate entry's icon is never returned. The result is null when no entry matches.
        foreach (TacticsActionData data in Instance.Actions)
        {
            if (data.Action == action)
            {
                return data.Icon;
            }
        }
        return null;
    }
}
