/*
 * Starts a fetch of all data through GoogleDataConnector, ignoring clicks while one runs. The
 * label shows the connector's status, or "Downloading Assets" once the fetch callback has run.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpdateDataButton : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI Text;

	private bool isLoading;

	private bool downloadingAssets = false;

	public void UpdateData()
	{
		if (isLoading)
		{
			return;
		}

		isLoading = true;
		GoogleDataConnector.Instance.GetAllData(() =>
		{
			downloadingAssets = true;
			isLoading = false;
		});
	}

	/// <summary>
	/// Counts seconds since loading stopped; past one second the label is reset to "Update Data".
	/// It starts high so the reset applies on the first frame.
	/// </summary>
	private float timeSinceSucccess = 100f;
	void Update()
	{
		if (!string.IsNullOrEmpty(GoogleDataConnector.Instance.CurrentStatus))
		{
			if (downloadingAssets)
			{
				Text.text = "Downloading Assets";
			}
			else
			{
				Text.text = GoogleDataConnector.Instance.CurrentStatus;
			}
		}

		if (!isLoading)
		{
			timeSinceSucccess += Time.deltaTime;
			if (timeSinceSucccess > 1f)
			{
				Text.text = "Update Data";
			}
		}
		else
		{
			timeSinceSucccess = 0f;
		}
	}
}
