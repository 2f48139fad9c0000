/*
 * Shows a confirmation in the label for one second of scaled time, then restores the button's
 * normal text through a coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

internal class ClearCacheButton : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Text;

	public void ClearCache()
	{
		StartCoroutine(ClearCacheCoroutine());
	}

	private IEnumerator ClearCacheCoroutine()
	{
		Text.text = "Cache Cleared";
		yield return new WaitForSeconds(1f);
		Text.text = "Clear Cache";
		yield break;
	}
}
