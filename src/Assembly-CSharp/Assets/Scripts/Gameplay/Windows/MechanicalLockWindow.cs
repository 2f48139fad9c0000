/*
 * A lock window in which the player dials a numeric code on CombinationItem wheels. Update
 * rebuilds the dialed number on every frame and enables Yes only on a match. Closing reports the
 * result once, through the callback given to Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class MechanicalLockWindow : BaseWindowSingleton<MechanicalLockWindow>
{
	[SerializeField]
	private Button YesButton;
	[SerializeField]
	private CombinationItem[] Digits;

	[System.NonSerialized]
	private System.Action<bool> callback;

	private int code;
	private bool accepted;

	public void Show(string code, System.Action<bool> callback)
	{
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		this.callback = callback;
		accepted = false;
		YesButton.interactable = false;
		// The code is parsed as a number, so leading zeros in it are dropped.
		this.code = int.Parse(code);
		Open();

		foreach(CombinationItem i in Digits)
		{
			i.Value = 0;
		}
	}

	public void OnYes()
	{
		if (!YesButton.interactable)
		{
			return;
		}

		SoundEffectManager.PlaySound("MechanicalLock_Success", true, false);
		accepted = true;
		Close();
	}

	protected override void Update()
	{
		int currentValue = 0;
		int mul = 1;
		for (int i = 0; i < Digits.Length; i++)
		{
			currentValue += Digits[i].Value * mul;
			mul *= 10;
		}

		YesButton.interactable = currentValue == code;
	}

	public override void Close()
	{
		if (!accepted)
		{
			SoundEffectManager.PlaySound("MechanicalLock_Failure", true, false);
		}

		// In location 0, a close without acceptance keeps the window open and shows a password
		// message instead.
		if (!accepted && GameManager.State.Tactics.Location == 0)
		{
			BaseWindowSingleton<TutorialMessageWindow>.Instance.Show(false, true, () => { 
				BaseWindowSingleton<TutorialMessageWindow>.Instance.CenterText();
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_BankPassword"),TutorialArrows.None,Vector2.zero,false, () => BaseWindowSingleton<TutorialMessageWindow>.Instance.Close());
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
			// Clearing the field before the call lets the callback reopen the window without
			// losing its new callback.
			System.Action<bool> temp = callback;
			callback = null;
			temp(accepted);
		}
	}
}
