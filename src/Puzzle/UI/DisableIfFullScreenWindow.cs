/*
 * Each frame, activates Target only while no full-screen window and no story scene is open. It
 * calls SetActive only when that state changes. The previous state starts as false, so if the
 * first computed state is also false, Target keeps its scene setting.
 */
using UnityEngine;

public class DisableIfFullScreenWindow : MonoBehaviour
{
    [SerializeField]
    private GameObject Target;

    private bool previousEnableState;

    private void Update()
    {
        bool newState = !WindowManager.IsFullScreenWindowOpened && !BaseStoryScene.AnyStoryVisible;
        if (newState != previousEnableState)
        {
            Target.SetActive(newState);
        }

        previousEnableState = newState;
    }
}
