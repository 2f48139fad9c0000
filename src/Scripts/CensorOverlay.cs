/*
 * Shows the overlay image only when the build's censor flag is set, checked on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CensorOverlay : MonoBehaviour
{
    [SerializeField] private Image Overlay;

    private void Reset()
    {
        Overlay = GetComponent<Image>();
    }

    private void OnEnable()
    {
        Overlay.enabled = BuildInfo.Instance.CensorSexualContent;
    }
}
