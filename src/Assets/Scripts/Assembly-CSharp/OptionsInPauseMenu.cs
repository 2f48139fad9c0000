/*
 * Pause-menu window wrapping the options panel. A normal close saves settings and runs the
 * callback passed to Show; ForceClose closes without doing either.
 */
using System;
using UnityEngine;

public class OptionsInPauseMenu : BaseWindow
{
	[SerializeField]
	private OptionsPanel OptionsPanel;

	private Action callback;

	private bool normalOperation;

	public override UIElementPriority Priority => UIElementPriority.PauseMenu;

	public void Show(Action callback)
	{
		Open();
		Animator.SetBool("Right", value: true);
		StartCoroutine(OptionsPanel.ShowFirst());
		this.callback = callback;
		normalOperation = true;
	}

	public void ForceClose()
	{
		normalOperation = false;
		Close();
	}

	protected override void OnClose()
	{
		if (normalOperation)
		{
			GameSettings.Current.Save();
			callback();
			callback = null;
		}
	}
}
