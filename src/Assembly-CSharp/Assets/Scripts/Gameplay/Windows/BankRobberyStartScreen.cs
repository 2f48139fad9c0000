using System.Collections;
using UnityEngine;

public class BankRobberyStartScreen : BaseWindowSingleton<BankRobberyStartScreen>
{
	/// <summary>
	/// Stays fully open for three seconds, then closes. Callers can yield on this.
	/// </summary>
	public IEnumerator Show()
	{
		// Instantly open and wait until loading is complete
		Open();
		yield return new WaitUntil(() => CompletelyOpen);
		yield return new WaitForSeconds(3f);
		Close();
	}

	/// <summary>
	/// Silent open and close.
	/// </summary>
	protected override void PlayOpenSound()
	{
	}

	protected override void PlayCloseSound()
	{
	}
}
