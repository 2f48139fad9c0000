/*
 * Represents the sniper support as a selectable card in a unit list. Initialize chooses a
 * location-specific portrait and title and stores the callbacks for highlight and click. Every
 * frame, three checks compare live battle state with cached values and update the visuals only
 * when something changed: availability, whether sniper control is active, and the cooldown
 * counter. Clicks fire the click callback only when the cooldown is zero and no tutorial action,
 * disabled input, non-player turn, ongoing unit action or modal UI blocks it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TacticsSniperCard : ListUIItem
{
	public void Initialize(Battle battle, Action highlightCallback, Action clickCallback)
	{
		this.battle = battle;
		this.highlightCallback = highlightCallback;
		this.clickCallback = clickCallback;
		this.Cooldown.SetActive(false);
		this.Portrait.sprite = ((battle.Mission.Location != RiptonMapLocations.Bank) ? GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, "SNIPERS") : GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, "SNIPERS_BANK"));
		this.Name.text = ((battle.Mission.Location != RiptonMapLocations.Bank) ? TextDatabase.Localize("SniperCardTitle2", true) : TextDatabase.Localize("SniperCardTitle1", true));
	}

	public void SetDynamicColor(Color color)
	{
		for (int i = 0; i < this.DynamicColorObjects.Length; i++)
		{
			this.DynamicColorObjects[i].color = color;
		}
		// The color is remembered so that UpdateSelection can tint the name panel with it while
		// sniper control is active.
		this.targetColor = color;
	}

	public void SetDynamicPaleColor(Color color)
	{
		for (int i = 0; i < this.DynamicPaleColorObjects.Length; i++)
		{
			this.DynamicPaleColorObjects[i].color = color;
		}
	}

	protected override void OnSelect()
	{
		if (this.highlightCallback != null)
		{
			this.highlightCallback();
		}
	}

	/// <summary>
	/// The guards are checked in order, and any one of them swallows the click silently.
	/// </summary>
	protected override void OnClick()
	{
		if (this.battle.InputManager.ExecutingTutorialAction != null || this.battle.InputManager.InputDisabled)
		{
			return;
		}
		if (this.battle.PhaseController.CurrentSide != TeamSide.Player || this.battle.PhaseController.PlayerPhase.IsPrepairing)
		{
			return;
		}
		Cop selectedUnit = this.battle.PhaseController.PlayerPhase.SelectedUnit;
		if (selectedUnit != null && selectedUnit.IsExecutingAction)
		{
			return;
		}
		if (this.battle.InputManager.IsDoingAreaAction || this.battle.TacticsUI.ModalUIExceptUnitListVisible)
		{
			return;
		}
		if (this.battle.PhaseController.SniperCooldownTurns == 0 && this.battle.InputManager.ExecutingTutorialAction == null && this.clickCallback != null)
		{
			this.clickCallback();
		}
	}

	private void Update()
	{
		// Waits for both a bound battle and a fully initialized one, since the checks below read
		// phase and input state.
		if (this.battle == null || !this.battle.Initialized)
		{
			return;
		}
		this.UpdateCard();
		this.UpdateSelection();
		this.UpdateCooldown();
	}

	private void UpdateCooldown()
	{
		// The cached value starts at 0, matching the cooldown badge hidden in Initialize, so
		// nothing changes until a cooldown first appears.
		if (this.currentCooldown == this.battle.PhaseController.SniperCooldownTurns)
		{
			return;
		}
		this.currentCooldown = this.battle.PhaseController.SniperCooldownTurns;
		this.Cooldown.SetActive(this.currentCooldown > 0);
		if (this.currentCooldown > 0)
		{
			this.CooldownText.text = this.currentCooldown.ToString();
		}
	}

	private void UpdateSelection()
	{
		bool isControlling = this.battle.InputManager.SniperControl.IsControlling;
		if (isControlling == this.wasControlling)
		{
			return;
		}
		this.wasControlling = isControlling;
		this.Animator.SetBool(TacticsSniperCard.IsSelectedHash, isControlling);
		// While sniper control is active, the name panel takes the dynamic color; otherwise it
		// returns to the configured normal color.
		this.NamePanel.color = ((!isControlling) ? this.NormalNamePanelColor : this.targetColor);
	}

	private void UpdateCard()
	{
		// The card is usable only at zero cooldown during an active player phase. When it is not,
		// it is dimmed to half alpha and its Button is made non-interactable.
		bool canBeSelected = this.battle.PhaseController.SniperCooldownTurns == 0 && this.battle.PhaseController.PlayerPhase.IsActive;
		if (canBeSelected == this.couldBeSelected)
		{
			return;
		}
		this.couldBeSelected = canBeSelected;
		this.CanvasGroup.alpha = ((!canBeSelected) ? 0.5f : 1f);
		Button component = base.GetComponent<Button>();
		if (component != null)
		{
			component.interactable = canBeSelected;
		}
	}

	private static int IsSelectedHash = Animator.StringToHash("IsSelected");

	[SerializeField]
	private Image Portrait;

	[SerializeField]
	private CanvasGroup CanvasGroup;

	[SerializeField]
	private GameObject Cooldown;

	[SerializeField]
	private TextMeshProUGUI CooldownText;

	[SerializeField]
	private Animator Animator;

	[SerializeField]
	private Image NamePanel;

	[SerializeField]
	private Graphic[] DynamicColorObjects;

	[SerializeField]
	private Graphic[] DynamicPaleColorObjects;

	[SerializeField]
	private TextMeshProUGUI Name;

	[SerializeField]
	private Color NormalNamePanelColor = Color.white;

	private Battle battle;

	private Action highlightCallback;

	private Action clickCallback;

	private Color targetColor;

	private int currentCooldown;

	/// <summary>
	/// Last seen sniper-control state, used so the animator is set only on a change.
	/// </summary>
	private bool wasControlling;

	private bool couldBeSelected;
}
