/*
 * Standalone options window that saves settings on close unless it was closed through
 * CloseWithoutSaving. It can also defer a close requested by ShouldBeClosed until the window is
 * fully open and active.
 */
using UnityEngine;

public class OptionsMenu : BaseWindowSingleton<OptionsMenu>
{
	[SerializeField]
	private OptionsPanel OptionsPanel;

	private bool shouldSave;

	private bool shouldBeClosed;

	public override void Open()
	{
		shouldBeClosed = false;
		shouldSave = true;
		base.Open();
		StartCoroutine(OptionsPanel.ShowFirst());
	}

	protected override void Update()
	{
		base.Update();
		// A close requested during the opening animation waits here until CompletelyOpen is true.
		if (CompletelyOpen && base.gameObject.activeSelf && shouldBeClosed)
		{
			shouldBeClosed = false;
			Close();
		}
	}

	public void CloseWithoutSaving()
	{
		shouldSave = false;
		Close();
	}

	public void ShouldBeClosed()
	{
		shouldBeClosed = true;
	}

	protected override void OnClose()
	{
		if (shouldSave)
		{
			GameSettings.Current.Save();
		}
	}
}
