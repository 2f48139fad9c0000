/*
 * Asks the player how to help at the photo studio and writes the matching street-cred and money
 * reward into tactics state. Show sets the owner message for the normal or snowy studio and fills
 * two paid options and one free option before opening. OnChoice applies the selected option and
 * closes, and closing reports the choice to the caller once.
 */
using UnityEngine;

public class PhotoStudioChoiceWindow : BaseWindowSingleton<PhotoStudioChoiceWindow>
{
    [SerializeField] private TMPro.TextMeshProUGUI Message = null;
    [SerializeField] private TMPro.TextMeshProUGUI Choice1Text = null;
    [SerializeField] private TMPro.TextMeshProUGUI Choice2Text = null;
    [SerializeField] private TMPro.TextMeshProUGUI Choice3Text = null;
    private System.Action<int> callback;
    private int choice;
    /// <summary>
    /// Reward amounts shown in the options and written on selection: 1800 for option 1 and 900 for
    /// option 2.
    /// </summary>
    private int littleMoney = 900;
    private int lotsOfMoneyMoney = 1800;

    public void Show(RiptonMapLocations location, System.Action<int> callback)
    {
        this.callback = callback;
        // Reset so closing without a selection reports 0.
        choice = 0;
        if (location == RiptonMapLocations.PhotoStudio)
        {
            Message.text = TextDatabase.Localize("PhotoStudio_OwnerMessage");
        }
        else
        {
            Message.text = TextDatabase.Localize("PhotoStudioSnowy_OwnerMessage");
        }
        Choice1Text.text = string.Format(TextDatabase.Localize("PhotoStudioHelpForMoney"), GameUtilities.FormatMoney(lotsOfMoneyMoney));
        Choice2Text.text = string.Format(TextDatabase.Localize("PhotoStudioHelpForMoney"), GameUtilities.FormatMoney(littleMoney));
        Choice3Text.text = TextDatabase.Localize("PhotoStudioHelpForFree");
        Open();
    }

    public void OnChoice(int choice)
    {
        this.choice = choice;
        // Option 1 gives 1800 money and -2 street cred; option 3 gives none and +1. Values other
        // than 1 to 3 leave tactics state unchanged but still close.
        switch (choice)
        {
            case 1:
                GameManager.State.Tactics.StreetCred = -2;
                GameManager.State.Tactics.MoneyReward = lotsOfMoneyMoney;
                break;
            case 2:
                GameManager.State.Tactics.StreetCred = 0;
                GameManager.State.Tactics.MoneyReward = littleMoney;
                break;
            case 3:
                GameManager.State.Tactics.StreetCred = 1;
                GameManager.State.Tactics.MoneyReward = 0;
                break;
        }
        Close();
    }

    protected override void OnClose()
    {
        callback?.Invoke(choice);
        // Cleared after the call so the caller is notified only once.
        callback = null;
    }
}
