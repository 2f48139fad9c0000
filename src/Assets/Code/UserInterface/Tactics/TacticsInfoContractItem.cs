/*
 * Shows one mission contract in the tactics info list. Initialize fills the label and completion
 * badge from the contract data and the battle's objective state. OnClick reopens the contract
 * briefing with the data stored by Initialize, so Initialize must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TacticsInfoContractItem : RingCursorInteractible
{
	[SerializeField] private TextMeshProUGUI Text = null;
	[SerializeField] private Image Background = null;
    [SerializeField] private GameObject CompletedRoot = null;
    [SerializeField] private Image CompletedIcon = null;
    [SerializeField] private TextMeshProUGUI CompletedText = null;
    [SerializeField] private Sprite SuccessfulIcon = null;
	[SerializeField] private Sprite FailedIcon = null;
    [SerializeField] private Color UncompletedColor = Color.white;

	[System.NonSerialized] private MissionContractData data = null;

    public void Initialize(Battle battle, MissionContractData data)
    {
		this.data = data;
		// The short goal is preferred; a null or whitespace-only GoalShort falls back to the full
		// Goal text.
		this.Text.text = !string.IsNullOrWhiteSpace(data.GoalShort) ? data.GoalShort : data.Goal;

		// Set objective state
		ObjectiveState state = battle.Mission.Objectives.GetObjective((ObjectiveTypes)data.Index);
        // Every state other than NoteCompleted counts as finished, and any finished state that is
        // not Successful shows the failed icon and text.
        if (state.State != ObjectiveStates.NoteCompleted)
        {
			this.Background.color = Color.white;
			this.CompletedRoot.SetActive(true);
			this.CompletedIcon.sprite = state.State == ObjectiveStates.Successful ? this.SuccessfulIcon : this.FailedIcon;
			this.CompletedText.text = state.State == ObjectiveStates.Successful ? TextDatabase.Localize("ContractDone") : TextDatabase.Localize("ContractFailed");
		}
        else
        {
			this.CompletedRoot.SetActive(false);
			this.Background.color = this.UncompletedColor;
		}
    }

	public void OnClick()
    {
		BaseWindowSingleton<BriefingContractWindow>.Instance.ShowInTactics(this.data);
	}
}
