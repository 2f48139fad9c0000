/*
 * Shows one icon above a unit and cycles it through queued markers. Temporary markers, each with
 * an optional ring fill, are shown once in order, then a pending points value, and then permanent
 * markers rotate, each icon staying for at least 1.5 seconds. Switching sets an Animator trigger.
 * The visual swap waits for a call to OnSwitchIconAnimation, and the queue stays paused until
 * OnSwitchIconAnimationEnded clears the switching flag. Hide plays an exit animation, and
 * ExitAnimationEnded then clears every queue, deactivates the object and hands it back to the
 * manager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitMarker : MonoBehaviour
{
	[SerializeField]
	public RectTransform RectTransform;
	[SerializeField]
	private Image Image;
	[SerializeField]
	private Animator Animator;
	[SerializeField]
	private Image Ring;
	[SerializeField]
	private Sprite[] Rings;
	[SerializeField]
	private GameObject RebelPointsRoot;
	[SerializeField]
	private TextMeshProUGUI RebelPoints;
	[SerializeField]
	private Image PointsIcon;
	[SerializeField]
	private Sprite[] PointSprites;
	private bool isVisible;
	private bool isPulsing;
	private UnitOverlayInfoManager manager;
	private float offset;
	/// <summary>
	/// Animator parameter IDs are hashed once and shared by every marker.
	/// </summary>
	private static int IsVisibleHash = Animator.StringToHash("IsVisible");
	private static int IsPulsingHash = Animator.StringToHash("IsPulsing");
	private static int SwitchHash = Animator.StringToHash("Switch");
	private static int RingFilledHash = Animator.StringToHash("RingFilled");
	private static int ExitHash = Animator.StringToHash("Exit");
	private static int ExitHigherHash = Animator.StringToHash("ExitHigher");
	private List<OverlayMarkers> permaMarkers = new List<OverlayMarkers>();
	/// <summary>
	/// Each entry pairs a marker with its ring notch count, where 0 means no ring.
	/// </summary>
	private List<KeyValuePair<OverlayMarkers, int>> tempMarkers = new List<KeyValuePair<OverlayMarkers, int>>();
	private const float MarkerMinDuration = 1.5f;
	/// <summary>
	/// Counts down in LateUpdate; at zero or below, the queue advances.
	/// </summary>
	private float currentIconTimer;
	private OverlayMarkers currentMarker;
	/// <summary>
	/// Points waiting to be shown after the temporary markers; 0 means nothing is pending.
	/// </summary>
	private int pointsToShow;
	private PointsMarkerIcons pointsIcon;
	/// <summary>
	/// Current position in the round-robin over permaMarkers.
	/// </summary>
	private int permanentMarkerIndex;
	/// <summary>
	/// Picks the higher exit animation when the marker hides right after showing points.
	/// </summary>
	private bool lastOneWasPoints;
	private bool switching;
	private bool ringFilled;
	/// <summary>
	/// Held until OnSwitchIconAnimation applies it.
	/// </summary>
	private Sprite iconToSwitchTo;
	private bool switchingToRebelPoints;
	/// <summary>
	/// Points are not counted, so a marker that shows only points is still empty.
	/// </summary>
	public bool IsEmpty => permaMarkers.Count == 0 && tempMarkers.Count == 0;
	public bool IsHiding { get; private set; }
	public bool IsVisible
	{
		get
		{
			return isVisible;
		}
		set
		{
			isVisible = value;
			Animator.SetBool(IsVisibleHash, value);
		}
	}
	public bool IsPulsing
	{
		get
		{
			return isPulsing;
		}
		set
		{
			isPulsing = value;
			Animator.SetBool(IsPulsingHash, value);
		}
	}
	public Transform Unit { get; private set; }
	/// <summary>
	/// Positions the marker at once instead of waiting for its first LateUpdate.
	/// </summary>
	public void Initialize(Transform unit, UnitOverlayInfoManager manager, float offset)
	{
		gameObject.SetActive(true);
		this.Unit = unit;
		this.manager = manager;
		this.offset = offset;
		UpdatePosition();
	}
	/// <summary>
	/// Duplicates are ignored. Only a marker added to an empty queue is shown immediately without a
	/// switch animation, and later ones just join the rotation. An Alarmed marker makes the icon
	/// pulse.
	/// </summary>
	public void AddPermanentMarker(OverlayMarkers marker)
	{
		if (!permaMarkers.Contains(marker))
		{
			if (IsEmpty)
			{
				IsPulsing = marker == OverlayMarkers.Alarmed;
				gameObject.SetActive(true);
				RebelPointsRoot.SetActive(false);
				Image.enabled = true;
				Image.sprite = TacticsDatabase.Instance.Markers[(int)marker];
				currentIconTimer = MarkerMinDuration;
				currentMarker = marker;
				permanentMarkerIndex = 0;
			}
			permaMarkers.Add(marker);
		}
	}
	/// <summary>
	/// Duplicates are allowed here. ringFillNotches picks Rings[n-1], so 3 uses Rings[2], while 0
	/// leaves the ring unfilled.
	/// </summary>
	public void AddTempMarker(OverlayMarkers marker, int ringFillNotches)
	{
		if (IsEmpty)
		{
			IsPulsing = false;
			gameObject.SetActive(true);
			RebelPointsRoot.SetActive(false);
			Image.enabled = true;
			Image.sprite = TacticsDatabase.Instance.Markers[(int)marker];
			ringFilled = ringFillNotches > 0;
			if (ringFilled)
			{
				Ring.sprite = Rings[ringFillNotches - 1];
			}
			currentIconTimer = MarkerMinDuration;
			currentMarker = marker;
			Animator.SetBool(RingFilledHash, ringFilled);
		}
		tempMarkers.Add(new KeyValuePair<OverlayMarkers, int>(marker, ringFillNotches));
	}
	/// <summary>
	/// On an empty marker the points appear at once, and the zeroed timer makes the next LateUpdate
	/// advance, which hides the marker if nothing else is queued. Otherwise the value waits, and a
	/// later call replaces an earlier pending one.
	/// </summary>
	public void AddPointsMarker(int points, PointsMarkerIcons icon)
	{
		if (IsEmpty)
		{
			gameObject.SetActive(true);
			ShowRebelPoints(points, icon);
			currentIconTimer = 0f;
		}
		else
		{
			pointsToShow = points;
			pointsIcon = icon;
		}
	}
	/// <summary>
	/// Removing the displayed marker switches to the first temporary marker, or else the first
	/// permanent one. If nothing is left, the marker starts hiding.
	/// </summary>
	public void RemovePermanentMarker(OverlayMarkers marker)
	{
		permaMarkers.Remove(marker);
		if (currentMarker == marker && !IsEmpty)
		{
			if (tempMarkers.Count > 0)
			{
				SwitchTo(tempMarkers[0].Key, tempMarkers[0].Value);
			}
			else if (permaMarkers.Count > 0)
			{
				SwitchTo(permaMarkers[0], 0);
			}
		}
		if (IsEmpty)
		{
			Hide();
		}
	}
	/// <summary>
	/// Each removal can start a switch, and the last removal calls Hide.
	/// </summary>
	public void RemoveAllPermanents()
	{
		while (permaMarkers.Count > 0)
		{
			RemovePermanentMarker(permaMarkers[0]);
		}
	}
	public void GetAllPermanentMarkers(List<OverlayMarkers> markers)
	{
		markers.AddRange(permaMarkers);
	}
	public bool HasPermanentMarker(OverlayMarkers marker)
	{
		return permaMarkers.Contains(marker);
	}
	/// <summary>
	/// Unity's null check also catches a destroyed unit, and in that case the marker hides instead
	/// of following it.
	/// </summary>
	private void LateUpdate()
	{
		if (Unit == null)
		{
			Hide();
		}
		else
		{
			UpdatePosition();
			UpdatIconQueue();
		}
	}
	private void UpdatIconQueue()
	{
		// The countdown pauses during a switch or exit animation.
		if (!switching && !IsHiding)
		{
			currentIconTimer -= Time.deltaTime;
			if (currentIconTimer <= 0f)
			{
				// The head temporary marker is dropped only if it is the one on display, so each
				// is shown once for at least MarkerMinDuration. Example: queue [A,B] with A
				// showing; on expiry A is removed and B switched in.
				if (tempMarkers.Count > 0 && currentMarker == tempMarkers[0].Key)
				{
					tempMarkers.RemoveAt(0);
				}
				if (tempMarkers.Count > 0)
				{
					SwitchTo(tempMarkers[0].Key, tempMarkers[0].Value);
				}
				else if (pointsToShow > 0)
				{
					SwitchToRebelPoints();
				}
				else if (permaMarkers.Count > 0)
				{
					// Round-robin: with [X,Y] and X shown, the index goes 0→1 to show Y, then 1→2
					// wraps to 0. With a single marker no switch starts, so the timer stays
					// expired and the check repeats every frame.
					permanentMarkerIndex++;
					if (permanentMarkerIndex >= permaMarkers.Count)
					{
						permanentMarkerIndex = 0;
					}
					OverlayMarkers nextMarker = permaMarkers[permanentMarkerIndex];
					if (nextMarker != currentMarker)
					{
						SwitchTo(nextMarker, 0);
					}
				}
				else
				{
					// Nothing is left to show, so the marker exits, using the higher animation if
					// points were displayed last.
					Hide(lastOneWasPoints);
				}
			}
		}
	}
	/// <summary>
	/// Only stores the new sprite and ring state. The ring is switched off now and gets ringFilled
	/// back when OnSwitchIconAnimation swaps the sprite.
	/// </summary>
	private void SwitchTo(OverlayMarkers marker, int ringFillNotches)
	{
		IsPulsing = marker == OverlayMarkers.Alarmed;
		switching = true;
		ringFilled = ringFillNotches > 0;
		if (ringFilled)
		{
			Ring.sprite = Rings[ringFillNotches - 1];
		}
		currentIconTimer = MarkerMinDuration;
		currentMarker = marker;
		iconToSwitchTo = TacticsDatabase.Instance.Markers[(int)marker];
		Animator.SetTrigger(SwitchHash);
		Animator.SetBool(RingFilledHash, value: false);
		lastOneWasPoints = false;
	}
	private void SwitchToRebelPoints()
	{
		switching = true;
		switchingToRebelPoints = true;
		IsPulsing = false;
		ringFilled = false;
		// A zero timer means the points stay up only until the switch ends, after which the queue
		// advances on the next frame.
		currentIconTimer = 0f;
		Animator.SetTrigger(SwitchHash);
		Animator.SetBool(RingFilledHash, value: false);
		lastOneWasPoints = true;
	}
	/// <summary>
	/// Hides icon and ring and shows the number, so for XP a value of 25 reads "25 XP".
	/// </summary>
	private void ShowRebelPoints(int points, PointsMarkerIcons icon)
	{
		IsPulsing = false;
		Animator.SetBool(RingFilledHash, value: false);
		PointsIcon.sprite = PointSprites[(int)icon];
		Image.enabled = false;
		Ring.enabled = false;
		RebelPointsRoot.SetActive(true);
		RebelPoints.text = points.ToString();
		if (icon == PointsMarkerIcons.XP)
		{
			RebelPoints.text += " XP";
		}
		lastOneWasPoints = true;
	}
	/// <summary>
	/// The guard keeps repeated calls during the exit from retriggering the animation.
	/// </summary>
	public void Hide(bool high = false)
	{
		if (!IsHiding)
		{
			IsPulsing = false;
			IsHiding = true;
			Animator.SetTrigger(high ? ExitHigherHash : ExitHash);
			lastOneWasPoints = false;
		}
	}
	private void UpdatePosition()
	{
		// The manager places the marker from the unit's position, and the marker is raised by 30
		// plus its own offset.
		RectTransform.anchoredPosition = manager.GetMarkerPosition(Unit.position) + new Vector2(0f, 30f + offset);
	}
	/// <summary>
	/// Applies the pending change at the swap point: either the queued points, after which
	/// pointsToShow is cleared, or the stored sprite and ring state.
	/// </summary>
	public void OnSwitchIconAnimation()
	{
		if (switchingToRebelPoints)
		{
			ShowRebelPoints(pointsToShow, pointsIcon);
			pointsToShow = 0;
			switchingToRebelPoints = false;
			return;
		}
		RebelPointsRoot.SetActive(false);
		Image.enabled = true;
		Image.sprite = iconToSwitchTo;
		Animator.SetBool(RingFilledHash, ringFilled);
	}
	public void OnSwitchIconAnimationEnded()
	{
		switching = false;
	}
	/// <summary>
	/// Resets all queue and animation state so the pooled marker starts empty when reused.
	/// </summary>
	public void ExitAnimationEnded()
	{
		IsHiding = false;
		switching = false;
		switchingToRebelPoints = false;
		tempMarkers.Clear();
		permaMarkers.Clear();
		gameObject.SetActive(false);
		manager.ReusePermanentMarker(this);
	}
}
