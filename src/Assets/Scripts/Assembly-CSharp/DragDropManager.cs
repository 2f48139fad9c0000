/*
 * Holds the shared drag flag and a pointer position. Under mouse-and-keyboard input the position
 * tracks the real mouse; otherwise it keeps the last value assigned.
 */
using UnityEngine;

public class DragDropManager
{
	private static Vector2 mousePosition;

	public static bool IsDragging { get; set; }

	public static Vector2 MousePosition
	{
		get
		{
			if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
			{
				mousePosition = Input.mousePosition;
			}
			return mousePosition;
		}
		set
		{
			mousePosition = value;
		}
	}
}
