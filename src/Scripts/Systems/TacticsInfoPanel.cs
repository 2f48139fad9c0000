/*
 * Info panel with a title, a description and an optional icon that fades its CanvasGroup in or out
 * at 3 alpha per second of unscaled time, so a full fade takes a third of a second even while time
 * is scaled. Show sets the content and the visible flag and activates the object. After Hide,
 * Update fades the panel out and deactivates it once it is fully transparent. The static instance
 * is the last panel that awoke.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TacticsInfoPanel : MonoBehaviour
{
    [SerializeField]
    private Image Icon;
    [SerializeField]
    private TextMeshProUGUI Title;
    [SerializeField]
    private TextMeshProUGUI Description;
    [SerializeField]
    private CanvasGroup Group;

    public static TacticsInfoPanel instance;

    private bool isVisible;

    private const float FadeSpeed = 3f;

    public void Show(string title, string description, Sprite icon)
    {
        Title.text = title;
        Description.text = description;
        Icon.gameObject.SetActive(icon != null);
        if (icon)
        {
            Icon.sprite = icon;
        }
        isVisible = true;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        // In both branches the visible flag is cleared; while the object is active, Update carries
        // out the fade and the deactivation.
        if (Group.alpha == 0 && !gameObject.activeSelf)
        {
            Group.alpha = 0f;
            gameObject.SetActive(false);
            isVisible = false;
        }
        else
        {
            isVisible = false;
        }
    }

    private void Awake()
    {
        instance = this;
        // The panel starts transparent so that the first Show fades in from zero.
        Group.alpha = 0f;
        isVisible = false;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private void Update()
    {
        float alpha = Group.alpha;

        if (isVisible)
        {
            alpha += FadeSpeed * Time.unscaledDeltaTime;
        }
        else
        {
            alpha -= FadeSpeed * Time.unscaledDeltaTime;
        }

        alpha = Mathf.Clamp01(alpha);
        Group.alpha = alpha;

        if (!isVisible && alpha == 0f)
        {
            gameObject.SetActive(false);
        }
    }
}
