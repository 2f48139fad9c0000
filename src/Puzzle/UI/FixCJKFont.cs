/*
 * On enable, swaps a TextMeshPro label's font for Chinese, Japanese or Korean, choosing a cursive
 * or a normal variant loaded from the font asset bundle for the current language. For any other
 * language the label keeps its assigned font.
 */
using UnityEngine;
using TMPro;

public class FixCJKFont : MonoBehaviour
{
    [SerializeField]
    private bool IsCursive = true;
    [SerializeField]
    private TextMeshProUGUI Text;

    private void Reset()
    {
        // Editor Reset hook: wires the label on the same object when the component is first added.
        Text = GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Returns null for languages that have no mapped font; OnEnable never asks for those.
    /// </summary>
    public static TMP_FontAsset GetCursiveFont()
    {
        switch (GameSettings.Current.Language)
        {
            case SystemLanguage.Chinese:
                return GameAssetBundleManager.Load<TMP_FontAsset>(AssetCategory.Fonts, "Chasing The Waves Snow Pen SDF");

            case SystemLanguage.Japanese:
                return GameAssetBundleManager.Load<TMP_FontAsset>(AssetCategory.Fonts, "Dining Message SDF");

            case SystemLanguage.Korean:
                return GameAssetBundleManager.Load<TMP_FontAsset>(AssetCategory.Fonts, "Gaegu-Regular SDF");

            default:
                return null;
        }
    }

    public static TMP_FontAsset GetNormalFont()
    {
        switch (GameSettings.Current.Language)
        {
            case SystemLanguage.Chinese:
                return GameAssetBundleManager.Load<TMP_FontAsset>(AssetCategory.Fonts, "NotoSansCJKsc-Regular SDF");

            case SystemLanguage.Japanese:
                return GameAssetBundleManager.Load<TMP_FontAsset>(AssetCategory.Fonts, "NotoSansCJKjp-Regular SDF");

            case SystemLanguage.Korean:
                return GameAssetBundleManager.Load<TMP_FontAsset>(AssetCategory.Fonts, "NotoSansCJKkr-Regular SDF");

            default:
                return null;
        }
    }

    /// <summary>
    /// Runs on every enable, so a language change takes effect the next time the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        switch (GameSettings.Current.Language)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.Japanese:
            case SystemLanguage.Korean:
                if (IsCursive)
                {
                    Text.font = GetCursiveFont();
                }
                else
                {
                    Text.font = GetNormalFont();
                }
                break;
        }
    }

}
