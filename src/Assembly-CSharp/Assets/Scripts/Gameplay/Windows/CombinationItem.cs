/*
 * One digit wheel of a combination lock, stepping through 0 to 9 with wraparound. Up and Down set
 * the new Value, then put the old digit in Digit1 and the new one in Digit2 for the roll
 * animation. OnAnimationEnded restores Digit1 and unlocks input, so each step must finish before
 * the next one starts.
 */
using UnityEngine;
using TMPro;

public class CombinationItem : ListUIItem
{
	[SerializeField]
	private Animator Animator;
	[SerializeField]
	private TextMeshProUGUI Digit1;
	[SerializeField]
	private TextMeshProUGUI Digit2;

	private int value;
	private bool doingAnimation;

	public int Value
	{
		get
		{
			return value;
		}
		set
		{
			this.value = value;
			Digit1.text = GameUtilities.ShortNumberToString(value);
			Digit2.text = GameUtilities.ShortNumberToString(value);
		}
	}

	public bool CanAcceptInput
	{
		get
		{
			// With a gamepad, only the selected wheel responds.
			return !doingAnimation && (!InputManager.UsingGamepad || IsSelected);
		}
	}

	public void UpPressed()
	{
		if (!CanAcceptInput)
		{
			return;
		}

		int prev = Value;
		int next = Value + 1;
		// Going up from 9 gives 0.
		if (next > 9)
		{
			next = 0;
		}

		Value = next;

		Digit1.text = GameUtilities.ShortNumberToString(prev);
		Digit2.text = GameUtilities.ShortNumberToString(next);

		Animator.SetTrigger("GoUp");
		doingAnimation = true;

		SoundEffectManager.PlaySound("MechanicalLock_ChoosingNumber", true, true);
	}
	
	public void DownPressed()
	{
		if (!CanAcceptInput)
		{
			return;
		}

		int prev = Value;
		int next = Value - 1;
		// Going down from 0 gives 9.
		if (next < 0)
		{
			next = 9;
		}

		Value = next;

		Digit1.text = GameUtilities.ShortNumberToString(prev);
		Digit2.text = GameUtilities.ShortNumberToString(next);

		Animator.SetTrigger("GoDown");
		doingAnimation = true;

		SoundEffectManager.PlaySound("MechanicalLock_ChoosingNumber", true, true);
	}

	public void OnAnimationEnded()
	{
		Digit1.text = GameUtilities.ShortNumberToString(Value);
		doingAnimation = false;
	}

	private void Update()
	{
		if (!CanAcceptInput)
		{
			return;
		}

		float value = InputManager.GetAxisRaw(InputActions.Vertical);
		// Holding the stick repeats one step each time an animation ends, because input is blocked
		// while it plays.
		if (value > 0.5f)
		{
			UpPressed();
		}
		else if (value < -0.5f)
		{
			DownPressed();
		}
	}
}
