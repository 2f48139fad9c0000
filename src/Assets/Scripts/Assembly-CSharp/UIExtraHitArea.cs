/*
 * Stores settings for a padded UI hit area; Reset picks 5 units per side and sets IgnoreLayout
 * when a horizontal or vertical layout group exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIExtraHitArea : MonoBehaviour
{
	[SerializeField]
	[Tooltip("The extra hit area from each side.")]
	private RectOffset Padding;

	[SerializeField]
	private RectTransform RectTransform;

	[SerializeField]
	private bool IgnoreLayout;

	private void Reset()
	{
		Padding = new RectOffset(5, 5, 5, 5);
		RectTransform = GetComponent<RectTransform>();
		IgnoreLayout = GetComponent<HorizontalOrVerticalLayoutGroup>() != null;
	}
}
