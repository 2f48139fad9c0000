/*
 * Drives the slide-up unit info panel. The animator is told both whether the panel may appear at
 * all and whether it is currently showing. Each frame, Update decides between three ways of
 * opening it: holding a controller button, moving the mouse to the bottom edge, or a forced
 * request from ShowOtherCop that shows a specific unit. Show fills the CopInfoUI card for the
 * chosen unit, and Hide resets the input mode and clears UI selection. Initialize also wires up
 * the small status strip.
 */
using UnityEngine;

public class TacticsBottomPanel : MonoBehaviour
{
	public Cop OtherCopToShow { get; private set; }

	public bool IsVisible
	{
		get
		{
			return this.isVisible;
		}
		// Only a real change is forwarded to the Animator, so repeated per-frame assignments do
		// not retrigger transitions.
		private set
		{
			if (this.isVisible == value)
			{
				return;
			}
			this.isVisible = value;
			this.Animator.SetBool(TacticsBottomPanel.IsVisibleHash, value);
		}
	}

	public bool CanBeShown
	{
		get
		{
			return this.caneBeShown;
		}
		private set
		{
			if (this.caneBeShown == value)
			{
				return;
			}
			this.caneBeShown = value;
			this.Animator.SetBool(TacticsBottomPanel.CanBeShownHash, value);
		}
	}

	public void Initialize(Battle battle)
	{
		this.battle = battle;
		this.SmallPanel.Initialize(battle);
	}

	/// <summary>
	/// Resetting the timer gives the forced view a 0.5 s grace period before a button release can
	/// close it.
	/// </summary>
	public void ShowOtherCop(Cop cop)
	{
		this.OtherCopToShow = cop;
		this.timeShowingOtherCop = 0f;
		this.Show(TacticsBottomPanel.InputTypes.Forced);
	}

	/// <summary>
	/// Ignored unless the panel is open in forced mode, so it cannot close a panel the player
	/// opened.
	/// </summary>
	public void CancelShowingOtherCop()
	{
		if (!this.IsVisible || this.inputUsed != TacticsBottomPanel.InputTypes.Forced)
		{
			return;
		}
		this.OtherCopToShow = null;
		this.Hide();
	}

	private void Update()
	{
		if (this.battle == null)
		{
			return;
		}
		// Forced mode skips all the visibility conditions below. Only a button release after the
		// grace period ends it.
		if (this.inputUsed == TacticsBottomPanel.InputTypes.Forced)
		{
			this.timeShowingOtherCop += Time.unscaledDeltaTime;
			if (this.timeShowingOtherCop > 0.5f && InputManager.AnyButtonUp)
			{
				this.CancelShowingOtherCop();
			}
			return;
		}
		if (this.battle.Mission.GameEnded || !this.battle.PhaseController.PlayerPhase.IsActive || this.battle.PhaseController.PlayerPhase.IsPrepairing || this.battle.TacticsUI.ModalUIExceptUnitListVisible || this.battle.InputManager.IsDoingAreaAction || this.battle.InputManager.SniperControl.IsControlling || this.battle.PhaseController.PlayerPhase.SelectedUnit == null || this.battle.PhaseController.PlayerPhase.SelectedUnit.IsMoving || this.battle.PhaseController.PlayerPhase.SelectedUnit.IsExecutingAction || BaseTacticsCutscene.Playing || this.battle.InputManager.InputDisabled || TacticsScreenUI.ForceUIOff)
		{
			this.CanBeShown = false;
			if (this.IsVisible)
			{
				this.Hide();
			}
			return;
		}
		this.CanBeShown = true;
		bool button = InputManager.GetButton(InputActions.CopInfoPanel);
		Vector3 mousePosition = InputManager.MousePosition;
		int pixelHeight = this.battle.CameraController.GameCamera.pixelHeight;
		if (!this.IsVisible)
		{
			if (button)
			{
				this.Show(TacticsBottomPanel.InputTypes.Controller);
			}
			// Mouse mode opens when the cursor's y is under 5% of the camera's pixel height and
			// the right mouse button is not held. If the controller button also fired this frame,
			// this second Show overwrites the input mode with Mouse.
			if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard && mousePosition.y < (float)pixelHeight * 0.05f && !InputManager.GetMouseButton(1))
			{
				this.Show(TacticsBottomPanel.InputTypes.Mouse);
			}
		}
		else if (this.inputUsed == TacticsBottomPanel.InputTypes.Forced)
		{
			this.Hide();
		}
		else
		{
			if (this.inputUsed == TacticsBottomPanel.InputTypes.Controller && !button)
			{
				this.Hide();
			}
			// The close threshold of 23% is far above the 5% open threshold, so the panel does not
			// flicker at the edge. For example, at 1080 pixels it opens below 54 and closes only
			// above 248.4.
			if (this.inputUsed == TacticsBottomPanel.InputTypes.Mouse && (mousePosition.y > (float)pixelHeight * 0.23f || InputManager.CurrentDevice != InputDevices.MouseAndKeyboard))
			{
				this.Hide();
			}
		}
	}

	private void Show(TacticsBottomPanel.InputTypes input)
	{
		this.IsVisible = true;
		this.Content.gameObject.SetActive(true);
		this.inputUsed = input;
		Cop cop = null;
		if (input == TacticsBottomPanel.InputTypes.Forced)
		{
			cop = this.OtherCopToShow;
		}
		else
		{
			cop = this.battle.PhaseController.PlayerPhase.SelectedUnit;
			if (cop == null)
			{
				// Falls back to the phase's first unit when nothing is selected.
				cop = (this.battle.PhaseController.PlayerPhase[0] as Cop);
			}
		}
		this.ShowInfo(cop);
		// Switches the input map back to the default category whenever the panel opens.
		InputManager.CurrentMapCategory = InputMapCategories.Default;
	}

	private void Hide()
	{
		this.IsVisible = false;
		this.inputUsed = TacticsBottomPanel.InputTypes.None;
		// Clears the UI selection so that no hidden panel element keeps controller focus.
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
	}

	private void ShowInfo(Cop unit)
	{
		this.CopInfo.gameObject.SetActive(true);
		this.CopInfo.Fill(unit);
	}

	private void HideInfo()
	{
		this.CopInfo.gameObject.SetActive(false);
	}

	private static int IsVisibleHash = Animator.StringToHash("IsVisible");

	private static int CanBeShownHash = Animator.StringToHash("CanBeShown");

	[SerializeField]
	private Animator Animator;

	[SerializeField]
	private CopInfoUI CopInfo;

	[SerializeField]
	private GameObject Content;

	[SerializeField]
	public BottomSmallPanel SmallPanel;

	private bool isVisible;

	private bool caneBeShown;

	private Battle battle;

	private float timeShowingOtherCop;

	/// <summary>
	/// Tracks how the panel was opened, which decides what closes it.
	/// </summary>
	private TacticsBottomPanel.InputTypes inputUsed;

	private enum InputTypes
	{
		None,
		Forced,
		Mouse,
		Touch,
		Controller
	}
}
