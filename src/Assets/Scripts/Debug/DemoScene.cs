/*
 * Fades the screen in when this scene object starts.
 */
using UnityEngine;

public class DemoScene : MonoBehaviour
{
	private void Start()
	{
		ScreenFade.FadeIn(null);
	}
}
