/*
 * Passes the sibling Button's clicks to the overridable OnClick, and each frame clears the
 * EventSystem selection whenever it lands on this object, so the button never keeps focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NoFocusButton : MonoBehaviour
{
    protected Button Button { get; private set;}

    /// <summary>
    /// Overrides must call the base Awake, or the click listener is never added.
    /// </summary>
    protected virtual void Awake()
    {
        Button = GetComponent<Button>();

        if (Button != null)
        {
            Button.onClick.AddListener(OnClick);
        }
    }

    protected virtual void OnClick()
    {
    }

    void Update()
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
