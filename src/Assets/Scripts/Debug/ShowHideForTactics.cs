/*
 * Each time the object is enabled, it checks for a Battle in the scene. If one exists it activates
 * ShowWhenTactics and deactivates HideWhenTactics, and otherwise it does the reverse.
 */
using UnityEngine;

public class ShowHideForTactics : UnityEngine.MonoBehaviour
{
	[SerializeField] private GameObject[] ShowWhenTactics;
	[SerializeField] private GameObject[] HideWhenTactics;

	private void OnEnable()
	{
		bool inBattle = FindObjectOfType<Battle>() != null;

		for (int i = 0; i < ShowWhenTactics.Length; i++)
		{
			ShowWhenTactics[i].SetActive(inBattle);
		}

		for (int i = 0; i < HideWhenTactics.Length; i++)
		{
			HideWhenTactics[i].SetActive(!inBattle);
		}
	}
}
