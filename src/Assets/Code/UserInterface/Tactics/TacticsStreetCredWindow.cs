using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Debriefing window that animates the street cred gauge from the stored value to a new value
/// clamped to -10..10. In the full mode it also lists what caused the change.
/// </summary>
public class TacticsStreetCredWindow : BaseWindowSingleton<TacticsStreetCredWindow>
{
	// Inspector fields --------------------------------------------------------

	[SerializeField] private Transform RankingRoot = null;
	[SerializeField] private RectTransform LineFill = null;
	[SerializeField] private RectTransform PointsRoot = null;
	[SerializeField] private TextMeshProUGUI Points = null;
	[SerializeField] private RectTransform Ranking = null;
	[SerializeField] private Transform ItemsRoot = null;
	[SerializeField] private StreetCredItem ItemTemplate = null;
	[SerializeField] private Button CloseButton = null;

	// Public API --------------------------------------------------------------

	public void Show(Action callback)
    {
		this.closeCallback = callback;
		Open();
		this.RankingRoot.localPosition = new Vector3(0.0f, 110.0f, 0.0f);
		this.CloseButton.gameObject.SetActive(true);
		// The button is enabled again only at the end of ShowItemsCoroutine, so the window cannot
		// be closed while items are still being added.
		this.CloseButton.interactable = false;
		StartCoroutine(UpdatePointsCoroutine(false));
		StartCoroutine(ShowItemsCoroutine());
    }

	/// <summary>
	/// Short mode with no item list and no close button. UpdatePointsCoroutine closes the window
	/// itself once the animation ends.
	/// </summary>
	public void ShowSpecificChange(Action callback)
    {
		this.closeCallback = callback;
		Open();
		this.CloseButton.gameObject.SetActive(false);
		this.RankingRoot.localPosition = new Vector3(0.0f, -110.0f, 0.0f);
		StartCoroutine(UpdatePointsCoroutine(true));
    }

    // Inner workflow ----------------------------------------------------------

	private IEnumerator UpdatePointsCoroutine(bool countSpecific)
    {
		// Snaps the gauge to the stored value before the pause. The ranking arrow starts at 180
		// degrees for negative cred and at 0 otherwise.
		SetPoints(GameManager.State.StreetCred);
		this.currentAngle = (GameManager.State.StreetCred < 0 ? 180.0f : 0.0f);
		Ranking.localRotation = Quaternion.Euler(0.0f, 0.0f, currentAngle);
        
		yield return new WaitForSeconds(1.0f);

		// Short mode counts only the tactics and money-share changes. Full mode counts every
		// objective plus the civilian penalty. OnClose zeroes those sources so the next showing
		// does not count them again.
		int pointsToAdd = 0;
        if (countSpecific)
        {
			pointsToAdd += GameManager.State.Tactics.StreetCred;
			pointsToAdd += GameManager.State.MoneyShareStreetCredChange;
        }
        else
        {
			foreach (ObjectiveState chance in GameManager.State.Tactics.Objectives)
			{
				pointsToAdd += chance.StreetCredChange;
			}
			if (GameManager.State.Tactics.KilledTheLookoutGuyWithoutReason)
            {
				pointsToAdd += GameParametersDatabase.Instance.KillingCiviliansStreetCred;
            }
        }

		// Example: stored 8 plus 5 gives 10, not 13, and the animation runs toward the clamped
		// value.
		int newCred = Mathf.Clamp(GameManager.State.StreetCred + pointsToAdd, -10, 10);
		// A zero change plays the gain sound.
		if (pointsToAdd < 0)
        {
			SoundEffectManager.PlaySound("StreetCredLose");
        }
        else
        {
			SoundEffectManager.PlaySound("StreetCredGain");
        }
		// currentCred is captured once as the start value, and StreetCred is only written after
		// the loop. SmoothStep eases over changeDuration seconds; halfway through, going from 2 to
		// 6 shows 4.
		for (float time = 0.0f, currentCred = GameManager.State.StreetCred; time < changeDuration; time += Time.deltaTime)
		{
			float t = Mathf.SmoothStep(0.0f, 1.0f, time / changeDuration);
			float cred = Mathf.Lerp(currentCred, newCred, t);
			SetPoints(cred);
			yield return null;
		}
		GameManager.State.StreetCred = newCred;
		SetPoints(GameManager.State.StreetCred);

		DoAchievements();

        if (countSpecific)
        {
			yield return new WaitForSeconds(1.0f);
			// Close is only issued once the window reports it is fully open.
			yield return new WaitUntil(() => CompletelyOpen);
			Close();
        }
    }

	/// <summary>
	/// Only the exact extremes unlock, which the clamp makes reachable. OnClose also calls this,
	/// after the sources are reset.
	/// </summary>
	private static void DoAchievements()
    {
		if (GameManager.State.StreetCred == -10)
        {
			AchievementsManager.UnlockAchievement(Achievements.Outcast);
        }
		else if (GameManager.State.StreetCred == 10)
        {
			AchievementsManager.UnlockAchievement(Achievements.FolkHero);
        }

		XBoxOneStatsManager.UpdateStats();
    }

	/// <summary>
	/// Non-optional objectives are grouped into completed and failed rows. Each row appears only
	/// when its contract count is above zero, and rows come half a second apart.
	/// </summary>
	private IEnumerator ShowItemsCoroutine()
    {
		yield return new WaitForSeconds(1.0f);
		if (GameManager.State.Tactics.Objectives.NumCompletedContracts() > 0)
		{
			int streetCredChange = 0;
			foreach (ObjectiveState chance in GameManager.State.Tactics.Objectives)
			{
				if (chance.Objective != ObjectiveTypes.Optional && chance.IsSuccessful)
				{
					streetCredChange += chance.StreetCredChange;
				}
			}
			AddItem(TextDatabase.Localize("ContractsCompleted"), streetCredChange);
			yield return new WaitForSeconds(0.5f);
		}
		if (GameManager.State.Tactics.Objectives.NumFailedContracts() > 0)
        {
			int streetCredChange = 0;
			foreach (ObjectiveState chance in GameManager.State.Tactics.Objectives)
			{
				if (chance.Objective != ObjectiveTypes.Optional && chance.IsFailed)
				{
					streetCredChange += chance.StreetCredChange;
				}
			}
			AddItem(TextDatabase.Localize("ContractsFailed"), streetCredChange);
			yield return new WaitForSeconds(0.5f);
		}
        // The Optional objective is listed under the same label as the lookout penalty, so two
        // rows can share a label.
        var curfewChance = GameManager.State.Tactics.Objectives.GetObjective(ObjectiveTypes.Optional);
        if (curfewChance != null && curfewChance.IsFailed)
        {
            AddItem(TextDatabase.Localize("CiviliansKilled"), curfewChance.StreetCredChange);
            yield return new WaitForSeconds(0.5f);
        }
        if (GameManager.State.Tactics.KilledTheLookoutGuyWithoutReason)
        {
            AddItem(TextDatabase.Localize("CiviliansKilled"), GameParametersDatabase.Instance.KillingCiviliansStreetCred);
			yield return new WaitForSeconds(0.5f);
		}

		this.CloseButton.interactable = true;
	}

	private StreetCredItem AddItem(string text, int points)
    {
		// Items are tracked so OnClose can destroy them. Scale is reset to one after parenting.
		StreetCredItem item = Instantiate(this.ItemTemplate, this.ItemsRoot);
		item.transform.localScale = Vector3.one;
		item.Initialize(text, points);
		items.Add(item);
		return item;
    }

	private void SetPoints(float points)
    {
		// The full width is read once and cached, because LineFill.sizeDelta is overwritten below
		// and a later read would no longer give it.
		if (!this.lineLength.HasValue)
        {
			this.lineLength = this.LineFill.sizeDelta.x;
        }
		float width = this.lineLength.Value;
		this.LineFill.sizeDelta = new Vector2(0.0f, 0.0f);
		// Maps -10..10 onto -width/2..width/2. Example: width 400 and 5 points gives 100.
		float pointsPosition = points / 10.0f * width / 2.0f;
		this.PointsRoot.anchoredPosition = new Vector2(pointsPosition, 0.0f);
		// The label is rounded; the marker position is not.
		this.Points.text = GameUtilities.FormatStreetCred(Mathf.RoundToInt(points));
		this.currentPoints = points;
    }
    
    // BaseWindowSingleton overrides -------------------------------------------

	protected override void Update()
    {
		base.Update();
		int newAngle = (this.currentPoints < 0.0f ? 180 : 0);
		// The arrow eases toward 180 or 0 degrees at a rate of 5 per second. LerpAngle takes the
		// shorter way round.
		currentAngle = Mathf.LerpAngle(currentAngle, newAngle, Time.deltaTime * 5.0f);
		this.Ranking.localRotation = Quaternion.Euler(0.0f, 0.0f, currentAngle);
    }

    protected override void OnClose()
    {
        foreach (StreetCredItem item in this.items)
        {
            Destroy(item.gameObject);
        }
		items.Clear();
		// Clears the per-mission cred sources so no later check or showing counts them again.
		GameManager.State.MoneyShareStreetCredChange = 0;
		GameManager.State.Tactics.StreetCred = 0;
		GameManager.State.Tactics.KilledTheLookoutGuyWithoutReason = false;
		closeCallback?.Invoke();
		closeCallback = null;
		DoAchievements();
    }

    // Private members ---------------------------------------------------------

	private float changeDuration = 1.0f;
	private List<StreetCredItem> items = new List<StreetCredItem>();
	private Action closeCallback = null;
	private float currentAngle = 0.0f;
	private float? lineLength = null;
	private float currentPoints = 0.0f;
}
