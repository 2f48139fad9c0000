/*
 * Scrolls a single line of text that is wider than its parent. After startDelay it slides left at
 * Speed until its right end meets the parent's right edge, then waits endDelay. It then moves up
 * while a copy in TextTemp rises from one text height below to take its place, snaps both back and
 * repeats. FadeObjects[0] and [1] are switched for each phase, and both are off when the text
 * fits.
 */
using UnityEngine;

public class TickerString : MonoBehaviour
{
	[SerializeField]
	private RectTransform ParentRectTransform;

	[SerializeField]
	private RectTransform TextRectTransform;

	[SerializeField]
	private TMPro.TextMeshProUGUI Text;

	[SerializeField]
	private RectTransform TextTempRectTransform;

	[SerializeField]
	private TMPro.TextMeshProUGUI TextTemp;

	[SerializeField]
	private GameObject[] FadeObjects;

	[SerializeField]
	private float Speed;

	private string setText;

	private float startDelay = 1f;

	private float endDelay = 1f;

	private bool running;

	/// <summary>
	/// Setting stores the string for OnEnable and forces mesh updates, so preferredWidth matches
	/// the new text on the next Update.
	/// </summary>
	public string text
	{
		get
		{
			return Text.text;
		}
		set
		{
			setText = value;
			Text.text = value;
			Text.ForceMeshUpdate();
			TextTemp.text = value;
			TextTemp.ForceMeshUpdate();
		}
	}

	/// <summary>
	/// Touches four FadeObjects, so the array needs at least that many entries.
	/// </summary>
	public void ResetToStart()
	{
		Vector3 localPosition = TextRectTransform.localPosition;
		TextRectTransform.localPosition = new Vector3(0f, 0f, localPosition.z);
		TextTempRectTransform.localPosition = new Vector3(0f, 0f - TextTemp.preferredHeight, localPosition.z);
		running = false;
		startDelay = 1f;
		endDelay = 1f;
		FadeObjects[0].SetActive(value: false);
		FadeObjects[1].SetActive(value: true);
		FadeObjects[2].SetActive(value: true);
		FadeObjects[3].SetActive(value: true);
	}

	private void Update()
	{
		if (Text.preferredWidth > ParentRectTransform.rect.width)
		{
			// Example: a parent 300 wide and text 500 wide give a threshold of -200, so at Speed
			// 100 the left scroll takes two seconds.
			if (TextRectTransform.localPosition.x < ParentRectTransform.rect.width - Text.preferredWidth)
			{
				if (endDelay < 0f)
				{
					if (TextTempRectTransform.localPosition.y < 0f)
					{
						Vector3 localPosition = TextRectTransform.localPosition;
						TextRectTransform.localPosition = new Vector3(localPosition.x, localPosition.y + Time.deltaTime * Speed, localPosition.z);
						// The copy is kept exactly one preferredHeight below the main text while
						// both rise; once its y reaches zero the else branch resets the cycle.
						TextTempRectTransform.localPosition = new Vector3(0f, localPosition.y - TextTemp.preferredHeight + Time.deltaTime * Speed, localPosition.z);
						FadeObjects[0].SetActive(value: false);
						FadeObjects[1].SetActive(value: false);
					}
					else
					{
						Vector3 localPosition2 = TextRectTransform.localPosition;
						TextRectTransform.localPosition = new Vector3(0f, 0f, localPosition2.z);
						TextTempRectTransform.localPosition = new Vector3(0f, 0f - TextTemp.preferredHeight, localPosition2.z);
						endDelay = 1f;
						running = false;
						FadeObjects[0].SetActive(value: false);
						FadeObjects[1].SetActive(value: true);
					}
				}
				else
				{
					endDelay -= Time.deltaTime;
					FadeObjects[0].SetActive(value: true);
					FadeObjects[1].SetActive(value: false);
				}
			}
			else if (running)
			{
				Vector3 localPosition3 = TextRectTransform.localPosition;
				TextRectTransform.localPosition = new Vector3(localPosition3.x - Time.deltaTime * Speed, localPosition3.y, localPosition3.z);
				TextTempRectTransform.localPosition = new Vector3(0f, localPosition3.y - TextTemp.preferredHeight, localPosition3.z);
			}
			else if (startDelay < 0f)
			{
				running = true;
				startDelay = 1f;
				FadeObjects[0].SetActive(value: true);
				FadeObjects[1].SetActive(value: true);
			}
			else
			{
				startDelay -= Time.deltaTime;
				FadeObjects[0].SetActive(value: false);
				FadeObjects[1].SetActive(value: true);
			}
		}
		else
		{
			FadeObjects[0].SetActive(value: false);
			FadeObjects[1].SetActive(value: false);
		}
	}

	private void OnEnable()
	{
		SetTextAgain();
	}

	private void SetTextAgain()
	{
		// Clearing first makes the second assignment count as a change, so the mesh is rebuilt
		// when the object is enabled.
		Text.text = "";
		Text.text = setText;
		Text.ForceMeshUpdate();
		TextTemp.text = "";
		TextTemp.text = setText;
		TextTemp.ForceMeshUpdate();
	}
}
