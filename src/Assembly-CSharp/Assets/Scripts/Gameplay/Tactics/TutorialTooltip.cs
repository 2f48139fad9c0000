/*
 * Places a world-anchored tutorial tooltip on the UI and sizes its background. Initialze stores
 * the camera, the world point and the texts, and LateUpdate turns that point into a UI offset on
 * every frame. Animator parameters drive visibility and the description panel. Root's size is
 * blended between the title size and the description size, in edit mode too through OnValidate.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class TutorialTooltip : MonoBehaviour
{
	private static int IsVisibleHash = Animator.StringToHash("IsVisible");

	[SerializeField]
	private RectTransform RectTransform;
	[SerializeField]
	private RectTransform ItemsRoot;
	[SerializeField]
	private RectTransform Root;
	[SerializeField]
	private RectTransform TextRoot;
	[SerializeField]
	private TextMeshProUGUI Text;
	[SerializeField]
	private RectTransform DescriptionRoot;
	[SerializeField]
	private TextMeshProUGUI Description;
	[SerializeField]
	private Animator Animator;
	/// <summary>
	/// 0 sizes Root like the title, 1 like the description, and 0.5 lands halfway between them.
	/// </summary>
	[SerializeField, Range(0, 1)]
	private float DescriptionSizeBlend;

	private bool hasDescription;
	private Camera gameCamera;
	private Vector3 position;
	private float verticalOffset;

	public void Initialze(Camera gameCamera, Vector3 position, string text, string description)
	{
		this.gameCamera = gameCamera;
		this.position = position;

		Text.text = text;

		hasDescription = !string.IsNullOrEmpty(description);
		if (hasDescription)
		{
			Description.text = description;
			Description.ForceMeshUpdate();

			// Limit width of description
			if (Description.preferredHeight < 60)
			{
				DescriptionRoot.sizeDelta = new Vector2(Description.preferredWidth, Description.preferredHeight);
			}
			else
			{
				DescriptionRoot.sizeDelta = new Vector2(500, Description.preferredHeight);
			}
		}

		// Each new tooltip starts with its description collapsed, through both the bool and the
		// trigger.
		HideDescription();

		Animator.SetTrigger("HideDescription");
	}

	public void Hide()
	{
		Animator.SetBool(IsVisibleHash, false);
	}

	public void Show(float verticalOffset)
	{
		Animator.SetBool(IsVisibleHash, true);
		this.verticalOffset = verticalOffset;
	}

	public void ShowDescription()
	{
		if (!hasDescription)
		{
			return;
		}

		Animator.SetBool("DescriptionVisible", true);
	}

	public void HideDescription()
	{
		Animator.SetBool("DescriptionVisible", false);
	}

	private void OnValidate()
	{
		UpdateTextLayout();
	}

	private void UpdateTextLayout()
	{
		Vector2 textSize = TextRoot.sizeDelta;
		Vector2 descriptionSize = DescriptionRoot.sizeDelta;
		Root.sizeDelta = Vector2.Lerp(textSize, descriptionSize, DescriptionSizeBlend);
	}

	private void LateUpdate()
	{
		UpdateTextLayout();

		// Before the first Initialze there is no camera, so only the layout is updated.
		if (gameCamera == null)
			return;

		RectTransform.anchoredPosition = GetOverlayPosition(position);
	}

	private Vector2 GetOverlayPosition(Vector3 position)
	{
		position.y += verticalOffset;

		Vector3 overlaySpace = gameCamera.WorldToScreenPoint(position);

		// For example, on a 1920x1080 camera the screen point (1440, 540) becomes (0.25, 0); if
		// ItemsRoot is 1600 wide, the result is (400, 0), measured from the rect's centre.
		overlaySpace.x = (overlaySpace.x / (float)gameCamera.pixelWidth) - 0.5f;
		overlaySpace.y = (overlaySpace.y / (float)gameCamera.pixelHeight) - 0.5f;

		overlaySpace.x *= ItemsRoot.rect.width;
		overlaySpace.y *= ItemsRoot.rect.height;

		return overlaySpace;
	}
}
