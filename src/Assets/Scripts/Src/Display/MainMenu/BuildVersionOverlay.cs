/*
 * Keeps the overlay's whole root across scene loads when the beta overlay is enabled, and
 * otherwise removes it at Awake.
 */
using UnityEngine;

public class BuildVersionOverlay : MonoBehaviour
{
    private void Awake()
    {
        if (BuildInfo.Instance.ShowBetaOverlay == true)
        {
            DontDestroyOnLoad(this.transform.root.gameObject);
        }
        else
        {
            this.gameObject.SetActive(false);
            Destroy(this.gameObject);
        }
    }
}
