/*
 * Writes the build's version number into a text label when the object awakes.
 */
using UnityEngine;
using TMPro;

public class VersionNumberObject : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI Text;
    private void Awake()
    {
        Text.text = "Version: " + BuildInfo.Instance.VersionNumber;
    }
}
