/*
 * Fires the animator's Show trigger to reveal a selection highlight, except when the current
 * device is mouse and keyboard.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionBorder : MonoBehaviour
{
	static int ShowHash = Animator.StringToHash("Show");
	private Animator animator;
	
	void Awake()
	{
		animator = GetComponent<Animator>();
	}
	
	public void Show()
	{
		if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
        {
            return;
        }

        animator.SetTrigger(ShowHash);
	}
}
