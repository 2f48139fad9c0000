/*
 * A keypad window in which the typed string must equal the code passed to Show before Yes works.
 * NumberClick and Erase change the shown text and check the match again. Close plays a failure
 * sound when the code was not accepted and, in location 0, shows a password message instead of
 * closing. OnClose passes the result to the callback once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecurityCodeWindow : BaseWindowSingleton<SecurityCodeWindow>
{
	[SerializeField]
	private Button YesButton;
	[SerializeField]
	private TMPro.TextMeshProUGUI Combination;
	
	private System.Action<bool> callback;

	private string code;
	private bool accepted;

	public void Show(string code, System.Action<bool> callback)
	{
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		this.callback = callback;
		accepted = false;
		YesButton.interactable = false;
		this.code = code;
		Combination.text = "";
		Open();
	}

	public void OnYes()
	{
		if (!YesButton.interactable)
		{
			return;
		}

		accepted = true;
		SoundEffectManager.PlaySound("ElectronicLock_Success", true, false);
		Close();
	}

	public void NumberClick(string number)
	{
		// Input stops at four characters, and the match is an exact string comparison.
		if (Combination.text.Length < 4)
		{
			Combination.text += number;
			YesButton.interactable = Combination.text == code;
		}
	}

	public void Erase()
	{
		// Erasing when the text is already empty does nothing.
		if (Combination.text.Length > 0)
		{
			Combination.text = Combination.text.Remove(Combination.text.Length - 1);
			YesButton.interactable = Combination.text == code;
		}
	}

	public override void Close()
	{
		if (!accepted)
		{
			SoundEffectManager.PlaySound("ElectronicLock_Failure", true, false);
		}

		if (!accepted && GameManager.State.Tactics.Location == 0)
		{
			BaseWindowSingleton<TutorialMessageWindow>.Instance.Show(false, true, () => { 
				BaseWindowSingleton<TutorialMessageWindow>.Instance.CenterText();
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_BankPassword"), TutorialArrows.None,Vector2.zero,false, () => BaseWindowSingleton<TutorialMessageWindow>.Instance.Close());
			});
		}
		else
		{
			base.Close();
		}
	}

	protected override void OnClose()
	{
		if (callback != null)
		{
			// The callback is cleared before it runs, so it fires at most once for each Show.
			System.Action<bool> temp = callback;
			callback = null;
			temp(accepted);
		}
	}
}
