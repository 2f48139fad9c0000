/*
 * Drives the top strip of the tactics HUD: unit cards, the sniper card, rebel and save point
 * counters, horde-mode counters and the spell book and info buttons. Initialize must run first to
 * store the battle and hide elements that do not apply to the location or mode. InitializeCards
 * then builds the cards once. Each frame, Update polls battle and game state: it fades the panel,
 * toggles the button animation, and rewrites counters only when their values change, using -1 as a
 * "never shown" marker. Colours shift smoothly between normal and alarm palettes as the alarm is
 * raised or cleared, and are pushed to this panel, the cards and the bottom panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TacticsTopPanel : MonoBehaviour
{	
	[SerializeField] private Animator Animator;
	[SerializeField] private CanvasGroup CanvasGroup;
	[SerializeField] private CanvasGroup SniperCooldownCanvasGroup;

	[SerializeField] private TacticsUnitCard CardTemplate;
	[SerializeField] private Transform CardsRoot;
	[SerializeField] private TacticsSniperCard SniperCard;
	
	[SerializeField] private Graphic[] DynamicColorObjects;
	[SerializeField] private GameObject SaveIcon;
	[SerializeField] private TMPro.TextMeshProUGUI SavePoints;
	[SerializeField] private GameObject InfinityIcon;
	[SerializeField] private GameObject RebelPointsIcon;
	[SerializeField] private TMPro.TextMeshProUGUI RebelPoints;
	[SerializeField] public GameObject SpellBookButton;
	[SerializeField] public GameObject TacticsInfoButton;
	[SerializeField] private GameObject TurnsRoot;
	[SerializeField] private TMPro.TextMeshProUGUI TurnsCount;
	[SerializeField] private GameObject WavesRoot;
	[SerializeField] private TMPro.TextMeshProUGUI WaveCount;
	[SerializeField] private GameObject CriminalsRoot;
	[SerializeField] private TMPro.TextMeshProUGUI CriminalsCount;	

	public bool IsVisible { get; set; }

	private Battle battle;
	private List<TacticsUnitCard> cards = new List<TacticsUnitCard>();
	private bool initializedCards;
	private bool sniperSelected;
	/// <summary>
	/// The -1 starting values force the first Update to write each counter, even when the real
	/// value is 0.
	/// </summary>
	private int turns = -1;
	private int waves = -1;
	private int criminals = -1;
	private int previousRebelPointa = -1;
	private int previousSavePoints = -1;

	public void Initialize(Battle battle)
	{
		this.battle = battle;
		// Snaps the colour straight to the current alarm state instead of fading from normal.
		alarmColorFactor = battle.PhaseController.AlarmIsRaised ? 1 : 0;
		SetDynamicColor();
		if (battle.Mission.Location == RiptonMapLocations.Clifton)
		{
			SaveIcon.SetActive(false);
			RebelPointsIcon.SetActive(false);
			SavePoints.gameObject.SetActive(false);
			RebelPoints.gameObject.SetActive(false);
			SpellBookButton.SetActive(false);
			TacticsInfoButton.SetActive(false);
		}
		// Horde mode hides the info button and save counter; the turn, wave and criminal counters
		// stay hidden until UpdateTurns, UpdateWaves and UpdateCriminals see values above 0.
		if (battle.Mission.IsHordeMode)
		{
			TacticsInfoButton.SetActive(false);
			SaveIcon.SetActive(false);
			SavePoints.gameObject.SetActive(false);
		}
		TurnsRoot.SetActive(false);
		WavesRoot.SetActive(false);
		CriminalsRoot.SetActive(false);
	}

	/// <summary>
	/// Runs only once per panel. The sniper card's first callback does nothing and its second
	/// starts sniper control. One card is made per player-phase unit; the "as Cop" cast yields null
	/// for any unit that is not a Cop.
	/// </summary>
	public void InitializeCards()
	{
		if(initializedCards)
		{
			return;
		}
		initializedCards = true;
		if(GameManager.State.Tactics.HasSniper)
		{
			SniperCard.gameObject.SetActive(true);
			SniperCard.Initialize(battle, delegate ()
			{
			}, delegate ()
			{
				battle.InputManager.SniperControl.StartSniperControl();
			});
		}
		else
		{
			SniperCard.gameObject.SetActive(false);
		}

		for (int i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
		{
			TacticsUnitCard card = Instantiate(CardTemplate);
			card.transform.SetParent(CardsRoot, false);
			Cop cop = battle.PhaseController.PlayerPhase[i] as Cop;
			card.Initialize(cop, null, null, OnCardSelected);
			cards.Add(card);
		}
		// Reapplies the colour after the cards exist, so the new cards get the current palette.
		alarmColorFactor = battle.PhaseController.AlarmIsRaised ? 1 : 0;
		SetDynamicColor();
		UpdatePoints();
	}

	/// <summary>
	/// Adds one card for a cop joining after the initial cards were built, using the same setup and
	/// recolouring as InitializeCards.
	/// </summary>
	public void AddAdditionalCopCard(Cop cop)
	{
		TacticsUnitCard card = Instantiate(CardTemplate);
		card.transform.SetParent(CardsRoot, false);
		card.Initialize(cop, null, null, OnCardSelected);
		cards.Add(card);
		alarmColorFactor = battle.PhaseController.AlarmIsRaised ? 1 : 0;
		SetDynamicColor();
		UpdatePoints();
	}

	public void UpdateAfterLoad()
	{
		IsVisible = true;
	}

	public void ShowSpellBook()
	{
		if (battle == null || !battle.Initialized)
		{
			return;
		}
		// Opening the spell book is refused outside the player's turn, during preparation, while
		// input is disabled, at Clifton, or while it is already open.
		if (battle.PhaseController.CurrentSide != TeamSide.Player || battle.PhaseController.PlayerPhase.IsPrepairing || battle.InputManager.InputDisabled)
		{
			return;
		}
		if (battle.Mission.Location != RiptonMapLocations.Clifton && !BaseWindowSingleton<TacticsSpellBookWindow>.AnyIsOpen)
		{
			BaseWindowSingleton<TacticsSpellBookWindow>.Instance.Show(battle);
		}
	}

	public void ShowTacticsInfo()
	{
		if (battle.Mission.Location != RiptonMapLocations.Clifton && !BaseWindowSingleton<TacticsInfoWindow>.AnyIsOpen)
		{
			BaseWindowSingleton<TacticsInfoWindow>.Instance.Show(battle);
		}
	}

	private void OnCardSelected(TacticsUnitCard card)
	{
		
		Cop previous = battle.PhaseController.PlayerPhase.SelectedUnit;
		battle.PhaseController.PlayerPhase.SelectUnit(card.Cop);
		Cop copNow = battle.PhaseController.PlayerPhase.SelectedUnit;
		// If the selection did not change (for example, the already selected cop's card was
		// clicked again), the camera recentres on that cop, offset by the radial menu's centre.
		if(previous == copNow)
		{
			battle.CameraController.SetTarget(copNow.transform, null, 0.9f, -battle.TacticsUI.RadialMenu.CenterOffset);
		}
		SetCopOutlines();
	}

	/// <summary>
	/// Outlines every living cop outside the safe zone. The selected cop is white and others use
	/// the "with action points" colour, but 0 action points overrides both, including for the
	/// selected cop.
	/// </summary>
	private void SetCopOutlines()
	{
		Battleground battleground = battle.Battleground;
		Cop selectedCop = battle.PhaseController.PlayerPhase.SelectedUnit;
		for (int i = 0; i < battleground.Cops.Count; i++)
		{
			TacticsUnit cop = battleground.Cops[i];
			if (!cop.IsDead && !cop.IsInSafeZone)
			{				
				Color color = (cop == selectedCop) ? Color.white : TacticsDatabase.Instance.CopWithActionPointsOutlineColor;
				if(cop.ActionPoints == 0)
				{
					color = TacticsDatabase.Instance.CopWithoutActionPointsOutlineColor;
				}
				if (cop.CarryingUnit != null)
				{
					OutlineEffectManager.SetOutline(cop.gameObject, cop.CarryingUnit.gameObject, color, handledManually: false);
				}
				if (cop.CarryingLoot != null)
				{
					OutlineEffectManager.SetOutline(cop.gameObject, cop.CarryingLoot.gameObject, color, handledManually: false);
				}
				else
				{
					OutlineEffectManager.SetOutline(cop.gameObject, null, color, handledManually: false);
				}
			}
		}
	}

	private static int ButtonsVisibleHash;

	private void Awake()
	{
		// Caches the animator parameter hash; the static field is shared by all instances.
		ButtonsVisibleHash = Animator.StringToHash("ButtonsVisible");
	}

	public bool ButtonsVisible
	{
		get
		{
			return buttonsVisible;
		}
		// The animator is only written when the value actually changes.
		set
		{
			if (buttonsVisible == value)
			{
				return;
			}
			buttonsVisible = value;
			Animator.SetBool(ButtonsVisibleHash, value);
		}
	}
	private bool buttonsVisible;

	private void Update()
	{
		// Nothing updates until the battle and the game are both initialized.
		if (battle == null || !battle.Initialized || !GameManager.GameInitialized)
		{
			return;
		}
		UpdateVisibility();
		ButtonsVisible = battle.PhaseController.PlayerPhase.IsActive;
		UpdatePoints();
		UpdateAlarm();
		if (battle.Mission.IsHordeMode)
		{
			UpdateTurns();
			UpdateWaves();
			UpdateCriminals();
		}
	}

	private void UpdateTurns()
	{
		var mission = battle.Mission as HordeModeMission;
		int turnCount = mission.TurnCount;
		if(turns == turnCount)
		{
			return;
		}
		turns = turnCount;
		// A count of 0 hides the whole counter; the text is still updated.
		TurnsRoot.SetActive(turns > 0);
		TurnsCount.text = turns.ToString();
	}

	private void UpdateWaves()
	{
		var mission = battle.Mission as HordeModeMission;
		int newWaves = mission.WaveCount;
		if (waves == newWaves)
		{
			return;
		}
		waves = newWaves;
		WavesRoot.SetActive(waves > 0);
		WaveCount.text = waves.ToString();
	}

	private void UpdateCriminals()
	{
		int newCriminalCount = battle.PhaseController.EnemyPhase.GetNumActiveEnemies(false);
		if (criminals == newCriminalCount)
		{
			return;
		}
		criminals = newCriminalCount;
		CriminalsRoot.SetActive(criminals > 0);
		CriminalsCount.text = criminals.ToString();
	}

	/// <summary>
	/// Text is rewritten only on change. On Easy the save point text is never updated. The infinity
	/// icon shows with unlimited save points outside Clifton, and the numeric save counter hides
	/// with unlimited points, at Clifton or in horde mode.
	/// </summary>
	private void UpdatePoints()
	{
		if(previousRebelPointa != battle.RebelPoints)
		{
			previousRebelPointa = battle.RebelPoints;
			RebelPoints.text = battle.RebelPoints.ToString();
		}
		if(GameManager.State.Difficulty != GameDifficulties.Easy && previousSavePoints != GameManager.State.Tactics.SavePoints)
		{
			previousSavePoints = GameManager.State.Tactics.SavePoints;
			SavePoints.text = GameManager.State.Tactics.SavePoints.ToString();
		}		
		InfinityIcon.SetActive(GameManager.State.HasUnlimitedSavePoints && GameManager.State.Tactics.Location != RiptonMapLocations.Clifton);
		SaveIcon.SetActive(GameManager.State.Tactics.Location != RiptonMapLocations.Clifton && !battle.Mission.IsHordeMode);
		SavePoints.gameObject.SetActive(!GameManager.State.HasUnlimitedSavePoints && GameManager.State.Tactics.Location != RiptonMapLocations.Clifton && !battle.Mission.IsHordeMode);
	}

	private float alpha = 1f;
	private float FadeSpeed = 2f;

	private void UpdateVisibility()
	{
		float target;
		// With FadeSpeed 2, a full fade in or out takes 0.5 s. The panel fades out while hidden,
		// during a tactics cutscene, or when ForceUIOff is set.
		if (IsVisible && !BaseTacticsCutscene.Playing && !TacticsScreenUI.ForceUIOff)
		{
			target = Mathf.Clamp01(alpha + Time.deltaTime * FadeSpeed);
		}
		else
		{
			target = Mathf.Clamp01(alpha - Time.deltaTime * FadeSpeed);
		}
		if (alpha != target)
		{
			alpha = target;
			CanvasGroup.alpha = alpha;
			SniperCooldownCanvasGroup.alpha = alpha;
			SniperCooldownCanvasGroup.blocksRaycasts = IsVisible;
		}
		// Set every frame, not only on alpha changes, so zooming out stops clicks even while the
		// panel stays opaque.
		CanvasGroup.blocksRaycasts = IsVisible && !battle.CameraController.IsZoomedOut;
	}	

	private void UpdateAlarm()
	{
		float factor = alarmColorFactor;
		if (battle.PhaseController.AlarmIsRaised)
		{
			// Moves 1 per second toward the alarm state: 0.3 s after the alarm is raised the
			// factor is 0.3, and it reaches 1 after one second.
			alarmColorFactor = Mathf.Clamp01(alarmColorFactor + Time.deltaTime);
		}
		else
		{
			alarmColorFactor = Mathf.Clamp01(alarmColorFactor - Time.deltaTime);
		}
		// Recolouring runs only while the factor is still moving.
		if(alarmColorFactor != factor)
		{
			SetDynamicColor();
		}
		factor = alarmColorFactor;
	}

	/// <summary>
	/// Needs battle to be set, since it also colours the bottom panel; this is why Initialize
	/// assigns battle before calling it.
	/// </summary>
	private void SetDynamicColor()
	{
		Color color = Color.Lerp(TacticsDatabase.Instance.NormalColor, TacticsDatabase.Instance.AlarmColor, alarmColorFactor);
		Color colorDark = Color.Lerp(TacticsDatabase.Instance.NormalColorDark, TacticsDatabase.Instance.AlarmColorDark, alarmColorFactor);
		Color colorPale = Color.Lerp(TacticsDatabase.Instance.NormalColorPale, TacticsDatabase.Instance.AlarmColorPale, alarmColorFactor);
		battle.TacticsUI.BottomPanel.SmallPanel.SetDynamicColor(color, colorDark);
		for (int i = 0; i < DynamicColorObjects.Length; i++)
		{
			DynamicColorObjects[i].color = color;
		}
		SavePoints.color = color;
		RebelPoints.color = color;
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].SetDynamicColor(color);
		}
		SniperCard.SetDynamicColor(color);
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].SetDynamicPaleColor(colorPale);
		}
		SniperCard.SetDynamicPaleColor(colorPale);

		if(battle.Mission.IsHordeMode)
		{
			TurnsCount.color = color;
			WaveCount.color = color;
			CriminalsCount.color = color;
		}
	}

	/// <summary>
	/// 0 means the normal palette and 1 the alarm palette; values in between blend the two.
	/// </summary>
	private float alarmColorFactor;
}
