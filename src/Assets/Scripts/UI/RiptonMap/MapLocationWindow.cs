/*
 * Opens a window showing a map pin's location picture, title and description, and runs the given
 * callback after the window closes, but only if it was closed through Proceed.
 */
using UnityEngine;
using TMPro;

public class MapLocationWindow : BaseWindowSingleton<MapLocationWindow>
{
    [SerializeField]
    private UnityEngine.UI.Image Image = null;
    [SerializeField]
    private TextMeshProUGUI Title = null;
    [SerializeField]
    private TextMeshProUGUI Text = null;

    private System.Action proceedCallback = null;
    private bool proceed = false;

    public void Show(RiptonMapPin pin, System.Action proceedCallback)
    {
        Open();

        this.proceedCallback = proceedCallback;

        Image.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Locations, pin.Location + "_IMAGE");
        Title.text = MissionDatabase.Instance[pin.Location].LocationText;
        Text.text = MissionDatabase.Instance[pin.Location].LocationDescriptionText;

        // Reset after Open so a Proceed from an earlier showing cannot fire the new callback.
        proceed = false;
    }

    public void Proceed()
    {
        proceed = true;
        Close();
    }

    protected override void OnClose()
    {
        if (proceed)
        {
            proceedCallback();
        }
    }
}
