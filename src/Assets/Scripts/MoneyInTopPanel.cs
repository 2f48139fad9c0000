/*
 * Shows the player's money and, when the amount changes, plays an animated delta label coloured by
 * its sign. Update polls the game state each frame but pauses while the game is uninitialised, the
 * screen is fading or the animation runs; OnAnimationFinished turns polling back on.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class MoneyInTopPanel : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Money = null;
	[SerializeField]
	private TextMeshProUGUI Change = null;
	[SerializeField]
	private Animator Animator = null;
	[SerializeField]
	private Color PositiveColor;
	[SerializeField]
	private Color NegativeColor;

	int previousMoney = -1;
	float animationDelayCounter = 0;
	float animationDelay = 0.5f;
	bool playingAnimation = false;
	[SerializeField]
	private ScreenBlurEffect blurEffect;

	public void OnChange()
	{
		var money = GameManager.State.Money;
		Money.text = GameUtilities.FormatMoney(money);
	}

	public void OnAnimationFinished()
	{
		playingAnimation = false;
		Animator.enabled = false;
	}

	void OnEnable()
	{
		Animator.enabled = false;
		playingAnimation = false;
		if (!GameManager.GameInitialized)
		{
			// -1 marks that no baseline amount has been read yet.
			previousMoney = -1;
			return;
		}

		var money = GameManager.State.Money;
		Money.text = GameUtilities.FormatMoney(money);
		previousMoney = money;
	}

	void Update()
	{
		if (!GameManager.GameInitialized || ScreenFade.IsFading || playingAnimation)
			return;

		UpdateMoney();
	}

	void UpdateMoney()
	{
		var currentMoney = GameManager.State.Money;
		if (currentMoney == previousMoney)
			return;

		// With a blur effect assigned, a change is shown only after 0.5 s of unblurred time has
		// built up, and any blurred frame restarts the wait.
		if (blurEffect != null)
		{
			if (animationDelayCounter < animationDelay)
			{
				if (!blurEffect.IsBlurred)
					animationDelayCounter += Time.deltaTime;
				else
					animationDelayCounter = 0;

				return;
			}
			else
				animationDelayCounter = 0;
		}

		var change = currentMoney - previousMoney;

		// Going from 1000 to 750 gives change -250, shown as "-" plus the formatted 250 in
		// NegativeColor.
		Change.text = (change >= 0 ? "+" : "-") + GameUtilities.FormatMoney(Mathf.Abs(change));
		Change.color = change >= 0 ? PositiveColor : NegativeColor;
		Animator.enabled = true;
		Animator.SetTrigger("Play");
		previousMoney = currentMoney;

		playingAnimation = true;
	}
}
