/*
 * Each frame opens an accordion element, or otherwise activates the target, while InputManager
 * reports a gamepad; Reset fills the accordion field from this object.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ShowIfGamepadInput : MonoBehaviour {
	[SerializeField]
	GameObject Target;
	[SerializeField]
	AccordionElement AccordionElement;
	
	void Reset()
	{
		if (AccordionElement == null) {
			AccordionElement = GetComponent<AccordionElement>();
		}
	}
	
	void Update()
	{
		if (AccordionElement != null) {
			AccordionElement.isOn = InputManager.UsingGamepad;
		} else {
			Target.SetActive(InputManager.UsingGamepad);
		}
	}
}
