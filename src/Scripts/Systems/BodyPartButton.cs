/*
 * Binds one body-part target button to a tactics action. Initialize stores the action and two
 * callbacks, sets interactability from the action's enabled flag and starts the chance-fill
 * animation. Highlight and click events pass the button itself back to the owning menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BodyPartButton : UIListItem
{
	[SerializeField]
	public InjuryBodyParts BodyPart;
	[SerializeField]
	Image ChanceFill;
	[SerializeField]
	RectTransform ChancePoint;
	
	public TacticsAction Action { get; private set; }
	
	Action<BodyPartButton> highlighted;
	Action<BodyPartButton> clicked;
	
	public void Initialize(TacticsAction action, Action<BodyPartButton> highlighted, Action<BodyPartButton> clicked)
	{
		Action = action;
		this.highlighted = highlighted;
		this.clicked = clicked;
		Interactable = action.IsEnabled;

		StartCoroutine(RadialMenuItem.AnimateChanceUI(ChanceFill, ChancePoint, 37f, action.Chance, 0f));
	}

	protected override void OnHighlight()
	{
		highlighted?.Invoke(this);
	}

	protected override void OnClick()
	{
		clicked?.Invoke(this);
	}
}
