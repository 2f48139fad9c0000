/*
 * Fades a two-sprite ground marker in and out by alpha and deactivates it once it is fully
 * transparent; Show reactivates it and Hide only starts the fade out.
 */
using UnityEngine;

public class TutorialPointOnGrid : MonoBehaviour
{
	[SerializeField]
	private float FadeSpeed = 5f;
	[SerializeField]
	private SpriteRenderer Sprite1;
	[SerializeField]
	private SpriteRenderer Sprite2;

	private Color Color = new Color(1f, 1f, 1f, 0);
	private float y;
	private bool isVisible;

	public void SetPosition(Vector3 position)
	{
		// Keeps the height recorded in Awake, so only X and Z follow the given position.
		position.y = y;
		transform.position = position;
	}

	public void Show(bool showLine)
	{
		isVisible = true;
		Sprite2.gameObject.SetActive(showLine);
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		isVisible = false;
	}

	private void Awake()
	{
		Sprite1.color = Color;
		Sprite2.color = Color;
		gameObject.SetActive(false);
		y = transform.position.y;
	}

	private void Update()
	{
		if (isVisible)
		{
			// With a FadeSpeed of 5, a full fade takes 0.2 seconds.
			Color.a += Time.deltaTime * FadeSpeed;
			if (Color.a > 1f)
			{
				Color.a = 1f;
			}

			Sprite1.color = Color;
			Sprite2.color = Color;
		}
		else
		{
			Color.a -= Time.deltaTime * FadeSpeed;
			if (Color.a <= 0f)
			{
				Color.a = 0f;
				gameObject.SetActive(false);
			}

			Sprite1.color = Color;
			Sprite2.color = Color;
		}
	}
}
