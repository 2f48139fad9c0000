/*
 * Each frame activates the target only while InputManager's current device equals the chosen
 * device.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowIfInputDevice : MonoBehaviour {
	[SerializeField]
	InputDevices InputDevice;
	[SerializeField]
	GameObject Target;
	
	public void Update()
	{
		Target.SetActive(InputManager.CurrentDevice == InputDevice);
	}
}
