/*
 * Shows one shared tooltip next to a hovered UI transform. Its text comes from a tactics skill,
 * from localized item texts with an owner line and a loaded flag, or, for shop items, from the
 * description alone after a scheduled delay. Visibility is set through the CanvasGroup alpha
 * rather than by enabling objects, and the last enabled instance is reachable through Instance.
 * Each show records the target transform so that Hide ignores requests for any other transform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemToolTip : MonoBehaviour
{
	public static ItemToolTip Instance { get; private set; }

	[SerializeField]
	private CanvasGroup CanvasGroup = null;
	[SerializeField]
	private TextMeshProUGUI Title = null;
	[SerializeField]
	private TextMeshProUGUI Description = null;
	[SerializeField]
	private TextMeshProUGUI Owner = null;
	[SerializeField]
	private RectTransform RootRect = null;
	[SerializeField]
	private GameObject Loaded = null;
	[SerializeField]
	private GameObject NotLoaded = null;

	Transform item = null;
	Vector2? overrideOffset = null;
	Coroutine ShowWithDelay = null;
	const float distance = 125;

	public void ShowPerk(Transform item, TacticsSkills skill, Vector2? overrideOffset = null)
	{
		CanvasGroup.alpha = 1;
		this.item = item;
		this.overrideOffset = overrideOffset;
		SetPosition();

		Title.text = TacticsSkillsExtensions.GetAction(skill).GetName();
		Description.text = TacticsSkillsExtensions.GetAction(skill).GetDescription();

		if(Owner != null)
			Owner.gameObject.SetActive(false);
		Loaded.SetActive(false);
		NotLoaded.SetActive(false);
	}

	public void ShowItem(Transform item, string itemId, string ownerId, bool? loaded , Vector2? overrideOffset = null)
	{
		CanvasGroup.alpha = 1;
		this.item = item;
		this.overrideOffset = overrideOffset;
		SetPosition();

		Title.text = TextDatabase.Localize(itemId + "_ItemName");
		Description.text = TextDatabase.Localize(itemId + "_ItemDescription");

		if (string.IsNullOrEmpty(ownerId))
			Owner.gameObject.SetActive(false);
		else
		{
			Owner.gameObject.SetActive(true);
			Owner.text = TextDatabase.Localize("ItemTooltipOwner") + " " + TextDatabase.Localize(ownerId + "_SURNAME");
		}
		// A null loaded hides both markers; true or false shows only the matching one.
		Loaded.SetActive(loaded == true);
		NotLoaded.SetActive(loaded == false);
	}

    public void ShowShopItem( Transform item , string itemId)
    {
		try
		{
			this.item = item;
			Description.text = TextDatabase.Localize(itemId + "_ItemDescription");

			// The handle is kept so HideShopItem can cancel a show that has not run yet.
			ShowWithDelay = CoroutineScheduler.Invoke(() =>
			{
				CanvasGroup.alpha = 1;
				SetPositionShop();
			} ,1);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	void SetPosition()
	{
		transform.position = item.position;

		Vector3 pos = transform.localPosition;
		// Steps the tooltip 125 units right, or left when within 400 of the root rect's right
		// edge, and applies the same rule vertically; with xMax 960, a local x of 300 becomes 425
		// while 700 becomes 575.
		if (pos.x < RootRect.rect.xMax - 400)
			pos.x += distance;
		else
			pos.x -= distance;

		if (pos.y < RootRect.rect.yMax - 400)
			pos.y += distance;
		else
			pos.y -= distance;

		// An override offset replaces the computed shift and is added to the unshifted local
		// position.
		if (overrideOffset.HasValue)
			pos = transform.localPosition + (Vector3)overrideOffset.Value;

		transform.localPosition = pos;
	}

	void SetPositionShop()
    {
		if (item == null)
			return;

		transform.position = item.position;

		Vector3 pos = transform.localPosition;
		if (pos.x < RootRect.rect.xMax - 400)
			pos.x += 380;
		else
			pos.x -= 380;


		transform.localPosition = pos;
	}

	public void Hide(Transform item)
	{
		// A late hide from a previously hovered transform must not close the tooltip now shown for
		// another one.
		if (this.item != item)
			return;
		this.item = null;
		CanvasGroup.alpha = 0;
	}

	public void HideShopItem()
	{
		if( ShowWithDelay != null)
			CoroutineScheduler.KillCoroutine(ShowWithDelay);
		item = null;
		CanvasGroup.alpha = 0;
	}
	void OnEnable()
	{
		CanvasGroup.alpha = 0;
		Instance = this;
	}

	void OnDisable()
	{
		CanvasGroup.alpha = 0;
		if (Instance == this)
			Instance = null;
	}

}
