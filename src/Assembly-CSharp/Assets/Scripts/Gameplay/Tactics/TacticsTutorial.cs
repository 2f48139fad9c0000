/*
 * Runs a step-by-step tactics tutorial from a serialized list of TutorialAction steps. Initialize
 * must supply the Battle first. Start then localizes the ground texts, waits until play is ready
 * and activates step 0. Each step goes to the input manager with two callbacks: one hides the
 * hint, the other moves to the next step or, after the last step, ends the tutorial.
 * TacticsTutorialHint places the marker and tooltip for the step, and Update opens or closes the
 * tooltip's description.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class TutorialAction
{
	/// <summary>
	/// Update treats zero as the sniper case, which checks the cursor against a tutorial room
	/// instead of the grid cell X, Y.
	/// </summary>
	public int CopIndex;
	public int X;
	public int Y;
	public TacticsActions AllowedAction;
	public int TooltipId;
	public bool FakeExecution;
	public bool ForceEndTurn;
	/// <summary>
	/// If set, the tooltip anchor will be the pin on the click point
	/// </summary>
	public bool LinkToPin;
	// Runtime state
	public bool Successful = true;

	/// <summary>
	/// Keys are built from TooltipId; a TooltipId of 5 gives "TacticsTutorial5" here and
	/// "TacticsTutorial5Description" below.
	/// </summary>
	public string GetTooltip()
	{
		return TextDatabase.Localize("TacticsTutorial" + TooltipId);
	}
	public string GetDescription()
	{
		return TextDatabase.Localize("TacticsTutorial" + TooltipId + "Description");
	}
}

public class TacticsTutorial : MonoBehaviour
{
	[SerializeField]
	private TacticsTutorialHint TutorialHint;
	[SerializeField]
	private TutorialAction[] Actions;
	[SerializeField]
	private Animator[] Tutorials;
	[SerializeField]
	private TMPro.TextMeshPro[] TutorialsTexts;

	private Battle battle;
	private bool endedTurn;
	private bool aimedShot;
	private bool enemyRunAway;

	/// <summary>
	/// -1 means no step is active yet; Update ignores any value outside 0 to Actions.Length - 1.
	/// </summary>
	int currentIndex = -1;
	int tutorialIndex = -1;

	public void Initialize(Battle battle)
	{
		this.battle = battle;
		battle.TacticsUI.TutorialTooltip.gameObject.SetActive(true);
		TutorialHint.Initialize(battle);
	}

	public void StopTutorial()
	{
		StopAllCoroutines();
		// Moving past the last step makes Update stop changing the tooltip description.
		currentIndex = Actions.Length;
		battle.InputManager.ClearTutorialAction();
		TutorialHint.Hide();
	}

	IEnumerator Start()
	{
		for (int i = 0; i < TutorialsTexts.Length; i++)
		{
			TutorialsTexts[i].text = TextDatabase.Localize("TacticsTutorialText" + i);
		}

		// Polls once per frame, so nothing starts until Initialize has run, play has begun, the
		// camera intro has ended and no modal UI is open.
		while (battle == null || !battle.GameStarted || battle.CameraController.DoingIntro || battle.TacticsUI.ModalUIVisible)
		{
			yield return 0;
		}

		SetTutorialAction(0);
	}

	private void Update()
	{
		if (battle == null || !battle.GameStarted || battle.Mission.GameEnded)
		{
			return;
		}

		if (currentIndex < 0 || currentIndex >= Actions.Length)
		{
			return;
		}

		TutorialAction action = Actions[currentIndex];

		if (action.CopIndex == 0)
		{
			// Sniper
			if (battle.InputManager.SniperControl.CursorOverTutorialRoom)
			{
				battle.TacticsUI.TutorialTooltip.ShowDescription();
			}
			else
			{
				battle.TacticsUI.TutorialTooltip.HideDescription();
			}
		}
		else if (battle.InputManager.SelectedCell != null && battle.InputManager.SelectedCell.PositionX == action.X && battle.InputManager.SelectedCell.PositionY == action.Y)
		{
			battle.TacticsUI.TutorialTooltip.ShowDescription();
		}
		else
		{
			battle.TacticsUI.TutorialTooltip.HideDescription();
		}
	}

	private void SetTutorialAction(int index)
	{
		currentIndex = index;

		// When step 38 becomes current, the mission's enemy shoot-out starts before the step is
		// handed to input.
		if (currentIndex == 38)
		{
			(battle.Mission as BankMission).StartEnemyShootOut();
		}

		battle.InputManager.SetTutorialAction(Actions[index],
									   TutorialHint.Cell.transform,
									   () => TutorialHint.Hide(),
									   () =>
									   {
										   // The closure captured index, so ++index advances its
										   // own copy before recursing; step 40 first shows a
										   // message window and advances only after that window is
										   // dismissed.
										   if (index < Actions.Length - 1)
										   {
											   if (currentIndex == 40)
											   {
												   BaseWindowSingleton<TutorialWithIconWindow>.Instance.ShowSingle(null, "Bank_DispatchMessage1", "ChanceIcon", () => {
												   	SetTutorialAction(++index);
												   });
											   }
											   else
											   {
												   SetTutorialAction(++index);
											   }
										   }
										   else
										   {
											   StopTutorial();
										   }
									   });

		StartCoroutine(TutorialHint.Show(Actions[index]));
	}

	/// <summary>
	/// Hides the current ground hint, waits half a second, then waits until the player phase is
	/// active and not preparing, then half a second more, and then shows the next animator.
	/// </summary>
	private IEnumerator ShowNextHintOnGround()
	{
		if (tutorialIndex >= 0 && tutorialIndex < Tutorials.Length)
		{
			Tutorials[tutorialIndex].SetBool("IsVisible", false);
		}

		yield return new WaitForSeconds(0.5f);

		// Wait until the player makes the first turn
		PlayerBattlePhase playerPhase = battle.PhaseController.PlayerPhase;
		yield return new WaitWhile(() => !playerPhase.IsActive || playerPhase.IsPrepairing);
		yield return new WaitForSeconds(0.5f);

		tutorialIndex++;
		if (tutorialIndex < Tutorials.Length)
		{
			Tutorials[tutorialIndex].SetBool("IsVisible", true);
		}
	}
}
