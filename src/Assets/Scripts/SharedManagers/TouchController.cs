/*
 * Turns touchscreen gestures into input on a Rewired custom controller. A swipe sets a horizontal
 * or vertical axis to 1 or -1, and a short touch presses a tap button. It follows one finger at a
 * time from where it began. On every Rewired input-source update, it writes fresh values, so each
 * gesture shows for a single update.
 */
using Rewired;
using UnityEngine;

public class TouchController : MonoBehaviour
{
    enum ControllerIds
    {
        Horizontal = 0,
        Vertical = 1,
        Tap = 2,
    }

    CustomController controller;
    [SerializeField]
    float SwipeMinDistance = 10.0f;

    int? previousTouch;
    Vector2 startTouchPos;

    void Start()
    {
        // Uses the custom controller tagged touch on player 0, which can be null.
        controller = ReInput.players.GetPlayer(0).controllers.GetControllerWithTag<CustomController>("touch");
        // Subscribes the handler so it runs on each Rewired input-source update.
        ReInput.InputSourceUpdateEvent += RewiredInputSourceUpdateEvent;
    }

    void RewiredInputSourceUpdateEvent()
    {
        if (controller == null)
        {
            Debug.LogError("Controller is null");
            return;
        }
        var horizontal = 0.0f;
        var vertical = 0.0f;
        var tap = false;

        foreach (var touch in GetTouches())
        {
            if (previousTouch.HasValue)
            {
                if (touch.fingerId == previousTouch)
                {
                    if (touch.phase == TouchPhase.Ended)
                    {
                        var delta = touch.position - startTouchPos;
                        // On release, a total movement below SwipeMinDistance counts as a tap.
                        // Otherwise, the larger axis of the movement decides the swipe direction.
                        if (delta == Vector2.zero || delta.magnitude < SwipeMinDistance)
                        {
                            tap = true;
                        }
                        else if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                        {
                            horizontal = (delta.x > 0) ? 1 : -1;
                        }
                        else
                        {
                            vertical = (delta.y > 0) ? 1 : -1;
                        }

                        previousTouch = null;
                    }
                    else if (touch.phase == TouchPhase.Canceled)
                    {
                        // A cancelled touch is dropped without producing input.
                        previousTouch = null;
                    }
                    else if (touch.phase == TouchPhase.Moved)
                    {
                        // While the finger moves, one update's movement beyond SwipeMinDistance
                        // already fires a swipe. With the default 10, a delta of (12, 5) has
                        // length 13 and gives horizontal 1.
                        var delta = touch.deltaPosition;
                        if (delta.magnitude > SwipeMinDistance)
                        {
                            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                            {
                                horizontal = (delta.x > 0) ? 1 : -1;
                            }
                            else
                            {
                                vertical = (delta.y > 0) ? 1 : -1;
                            }
                        }
                    }
                }
            }
            else if (touch.phase == TouchPhase.Began)
            {
                previousTouch = touch.fingerId;
                startTouchPos = touch.position;
            }
        }

        // The element ids come from ControllerIds and must match the custom controller's axis and
        // button ids.
        controller.SetAxisValueById((int)ControllerIds.Horizontal, horizontal);
        controller.SetAxisValueById((int)ControllerIds.Vertical, vertical);
        controller.SetButtonValueById((int)ControllerIds.Tap, tap);
    }

    private Touch[] GetTouches()
    {
        return Input.touches;
    }
}
