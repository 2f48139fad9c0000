/*
 * Places the tutorial marker and tooltip for one TutorialAction and keeps them on screen only
 * while the battle view allows it. TacticsTutorial runs Show as a coroutine, which may wait frames
 * for a pin before it sets up the tooltip. Update shows or hides both on every frame, and Hide
 * only clears the flag that Update reads.
 */
using System.Collections;
using UnityEngine;

public class TacticsTutorialHint : MonoBehaviour
{
	[SerializeField]
	public TutorialPointOnGrid Cell;

	private Battle battle;
	private bool isVisible;
	[System.NonSerialized]
	private TutorialAction action;

	public void Initialize(Battle battle)
	{
		this.battle = battle;
	}

	public IEnumerator Show(TutorialAction action)
	{
		this.action = action;

		Vector3 position = CellData.GetCellWorldPos3D(action.X, action.Y);
		Cell.SetPosition(position);

		// The default anchor is 3 units above the cell; a linked pin replaces it with a point 2.3
		// units above the pin.
		Vector3 tooltipPos = position + Vector3.up * 3f;

		// Show after pin appears
		if (action.LinkToPin)
		{
			TacticsObjectPin pin;
			do
			{
				// Refreshes the selected unit's interactive objects on each frame, yielding until
				// a pin appears near the cell.
				battle.InputManager.InteractiveObjects.UpdateForCop(battle.PhaseController.PlayerPhase.SelectedUnit);
				pin = battle.TacticsUI.ObjectPinManager.GetPinNear(position);
				if (pin != null)
				{
					tooltipPos = pin.Position + Vector3.up * 2.3f;
				}
				else
				{
					yield return null;
				}
			}
			while (pin == null);
		}

		battle.TacticsUI.TutorialTooltip.Initialze(battle.CameraController.GameCamera, tooltipPos, 
				action.GetTooltip(), action.GetDescription() );

		isVisible = true;
	}

	public void Hide()
	{
		isVisible = false;
	}

	private void Update()
	{
		if (battle == null || battle.Mission.IsSuccessfull || !battle.GameStarted || action == null)
		{
			return;
		}

		if (isVisible && !battle.CameraController.DoingIntro && !battle.CameraController.DoingOutro && !battle.TacticsUI.ModalUIVisible 
			&& battle.PhaseController.PlayerPhase.SelectedUnit != null && !battle.TacticsUI.ObjectPinManager.AnyPinOpen 
			&& !battle.CameraController.IsDoingZoom)
		{
			bool bHasMarker = UnitOverlayInfoManager.HasPermanentMarker(battle.PhaseController.PlayerPhase.SelectedUnit);
			// A permanent marker on the unit raises the tooltip by 2 units; the grid point still
			// fades in, but its second sprite stays off.
			battle.TacticsUI.TutorialTooltip.Show(bHasMarker ? 2 : 0);

			Cell.Show( !bHasMarker && !action.LinkToPin );
		}
		else
		{
			Cell.Hide();
			battle.TacticsUI.TutorialTooltip.Hide();
		}
	}
}
