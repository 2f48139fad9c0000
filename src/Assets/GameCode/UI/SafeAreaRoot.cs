/*
 * Scales X and Y to the current SafeArea setting, reapplying only when it differs from the last
 * applied value, which starts at 1.
 */
using UnityEngine;

public class SafeAreaRoot : MonoBehaviour
{
    float safeArea = 1f;

    void Update()
    {
        if (GameSettings.Current == null || GameSettings.Current.SafeArea == safeArea)
        {
            return;
        }

        safeArea = GameSettings.Current.SafeArea;
        this.transform.localScale = new Vector3(safeArea, safeArea, 1f);
    }
}
