/*
 * Marks the selected cop's cell and fades the shader's _Alpha in while shown, then out after Hide,
 * deactivating at zero. Show places it at the given position plus the height captured in Awake,
 * and picks the watched or normal sprite.
 */
using UnityEngine;

public class SelectedCopCell : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer Main;

	[SerializeField]
	private Sprite Normal;

	[SerializeField]
	private Sprite Watched;

	[SerializeField]
	private float FadeSpeed = 5f;

	private float offsetY;

	private Material material;

	/// <summary>
	/// Shared by all instances and looked up lazily on the first Update.
	/// </summary>
	private static int AlphaId = -1;

	private float alpha;

	private bool isVisible;

	public void SetSize(float size)
	{
		base.transform.localScale = new Vector3(size, size, size);
	}

	public void Show(Vector3 position, bool isWatched)
	{
		isVisible = true;
		base.gameObject.SetActive(value: true);
		position.y += offsetY;
		base.transform.position = position;
		Main.sprite = (isWatched ? Watched : Normal);
	}

	public void Hide()
	{
		isVisible = false;
	}

	private void Awake()
	{
		base.gameObject.SetActive(value: false);
		// The marker's starting height, added to each position passed to Show.
		offsetY = base.transform.position.y;
		// Main.material returns an instance, and assigning it back keeps the renderer on it, so
		// alpha changes affect only this marker.
		material = Main.material;
		Main.material = material;
	}

	private void Update()
	{
		UpdateVisiblity();
	}

	private void UpdateVisiblity()
	{
		if (isVisible)
		{
			// With FadeSpeed 5 at 60 fps, alpha rises about 0.083 per frame and reaches 1 after 12
			// frames.
			alpha += Time.deltaTime * FadeSpeed;
			if (alpha > 1f)
			{
				alpha = 1f;
			}
		}
		else
		{
			alpha -= Time.deltaTime * FadeSpeed;
			if (alpha <= 0f)
			{
				alpha = 0f;
				base.gameObject.SetActive(value: false);
			}
		}
		if (AlphaId == -1)
		{
			AlphaId = Shader.PropertyToID("_Alpha");
		}
		material.SetFloat(AlphaId, alpha);
	}
}
