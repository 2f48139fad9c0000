using UnityEngine;

// The button that skips a story scene; shown only while the scene can be skipped.
public class SkipButton : MonoBehaviour
{
    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
