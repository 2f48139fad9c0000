/*
 * Pressing Tab while an InputField is selected trims that field's text and moves selection to the
 * selectable below it, or above it if there is none below. When the target is also an InputField,
 * a synthetic pointer click activates it for typing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputFieldTabNavigation : MonoBehaviour
{
    private EventSystem system;

    private void Start()
    {
        system = EventSystem.current;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            var selected = system.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }

            var input = selected.GetComponent<InputField>();
            if (input == null)
            {
                return;
            }

            input.text = input.text.Trim();

            // InputField derives from Selectable, so this lookup on the selected field finds a
            // component.
            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (next == null)
            {
                next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
            }

            if (next != null)
            {
                var nextField = next.GetComponent<InputField>();
                if (nextField != null)
                {
                    // Selecting alone does not start text editing; the simulated click does.
                    nextField.OnPointerClick(new PointerEventData(system));
                }

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }
    }
}
