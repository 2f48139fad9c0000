/*
 * Drives a hold-to-confirm end-turn control: pointer presses set a holding flag, and each frame
 * Update turns that flag into a fill amount shown on the overlay image. The player phase ends once
 * the fill reaches full. Mouse-and-keyboard holds complete within the frame, while other devices
 * must hold for about 1/FillSpeed seconds from empty. The same Update also swaps the background to
 * a shine material when no player unit can still act.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EndTurnButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField] private float FillSpeed = 1.0f;
	[SerializeField] private Image Overlay = null;
	[SerializeField] private TacticsScreenUI TacticsUI = null;
	[SerializeField] private Image Background = null;
	[SerializeField] private Material ShineMaterial = null;

	public bool IsPressed { get; private set; }
	private bool holding = false;
	private float fill = 0.0f;
	private bool shiny;

	private void Awake()
	{
		this.fill = 0.0f;
		this.Overlay.fillAmount = 0.0f;
	}

	private void Update()
    {
		// Any of these conditions cancels an active hold and removes the shine; the overlay keeps
		// its last fill because the method returns before writing it.
		if (TacticsUI.Battle == null || !TacticsUI.Battle.Initialized || !TacticsUI.Battle.GameStarted || TacticsUI.ModalUIVisible || TacticsUI.Battle.InputManager.ExecutingTutorialAction != null)
        {
			OnButtonUp();
			ToggleShine(false);
			return;
		}
		PlayerBattlePhase playerPhase = TacticsUI.Battle.PhaseController.PlayerPhase;
		if (playerPhase.IsActive && !playerPhase.AnyUnitExecutingAction && !playerPhase.IsPrepairing)
		{
			if (!holding)
			{
				// Once released, a mouse clears the fill at once while other devices drain it
				// gradually, e.g. at FillSpeed 1 a half-full bar empties in 0.5 seconds.
				if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
                {
					fill = 0.0f;
				}
                else
                {
					fill -= Time.deltaTime * FillSpeed;

				}
			}
			else
			{
				IsPressed = true;
				fill += (Time.deltaTime * FillSpeed);
                if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
                {
					fill = 1.0f;
				}
			}
			// Clamping makes a completed hold land exactly on 1.0, which the equality check below
			// relies on.
			fill = Mathf.Clamp01(fill);
		}
		else
		{
			fill = 0.0f;
		}
		
		Overlay.fillAmount = fill;

        if (playerPhase.IsActive && !playerPhase.IsPrepairing)
        {
            bool showShine = false;
            for (int i = 0; i < playerPhase.UnitsCount; ++i)
            {
                TacticsUnit unit = playerPhase[i];
                if (unit.ActionPoints > 0 && unit.IsConscious)
                {
                    showShine = true;
                    break;
                }
			}
			// Shine is on only when no conscious unit has any action points left.
			ToggleShine(!showShine);
		}
        if (fill == 1.0f)
		{
			fill = 0.0f;
			// The fill is reset before ending the phase so the next player phase starts empty.
			playerPhase.EndPhase();
			ToggleShine(false);
			return;
		}
	}

	private void ToggleShine(bool shine)
    {
        if (shine != this.shiny)
        {
			this.shiny = shine;
			this.Background.material = this.shiny ? ShineMaterial : null;
        }
    }

	public void OnButtonDown()
    {
		holding = true;
	}

	public void OnButtonUp()
	{
		IsPressed = false;
		holding = false;
	}

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
		this.OnButtonDown();
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
		this.OnButtonUp();
    }
}
