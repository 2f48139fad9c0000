/*
 * References a picture and a text label but deactivates its GameObject in Awake, so it stays
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PS4UserInfo : MonoBehaviour
{
    [SerializeField]
    RawImage Picture = null;
    [SerializeField]
    TextMeshProUGUI Text = null;

    void Awake()
    {
        gameObject.SetActive(false);
    }
}
