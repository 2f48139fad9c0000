/*
 * Each frame opens an accordion element, or otherwise activates the target, only while the current
 * device is mouse and keyboard. Reset fills the accordion field from a component on this object.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ShowIfMouseKeyboard : MonoBehaviour {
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
			AccordionElement.isOn = InputManager.CurrentDevice == InputDevices.MouseAndKeyboard;
		} else {
			Target.SetActive(InputManager.CurrentDevice == InputDevices.MouseAndKeyboard);
		}
	}
}
