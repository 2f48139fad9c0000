/*
 * A tab page with its header Button. Clicking the button shows this page, swaps the button to its
 * selected sprite and disables it, and hides the other active tabs under the same parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITab : MonoBehaviour
{
	[SerializeField]
	private Button Button;

	[SerializeField]
	private Sprite ButtonSelectedImage;

	[SerializeField]
	private Sprite ButtonUnselectedSprite;

	private bool initialized;

	private void Awake()
	{
		Initialize();
	}

	public void Initialize()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;

		Button.onClick.AddListener(ActivateTab);
	}

	public void ActivateTab()
	{
		this.gameObject.SetActive(true);
		// Places the page second to last among its siblings, for example at index 3 of 5 children.
		this.transform.SetSiblingIndex(this.transform.parent.childCount - 2);

		Button.GetComponent<Image>().sprite = ButtonSelectedImage;
		Button.interactable = false;

		// Without arguments, GetComponentsInChildren finds only active tabs, so tabs that are
		// already hidden are left as they are.
		foreach (UITab tab in this.transform.parent.GetComponentsInChildren<UITab>())
		{
			if (tab != this)
			{
				tab.DeactivateTab();
			}
		}
	}

	private void DeactivateTab()
	{
		this.gameObject.SetActive(false);
		Button.GetComponent<Image>().sprite = ButtonUnselectedSprite;
		Button.interactable = true;
	}
}
