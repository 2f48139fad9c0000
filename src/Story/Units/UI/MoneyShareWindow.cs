/*
 * Offers a choice of how much of a money amount to give away. The share percentages and the
 * street-cred penalty depend on whether the difficulty is Hard. OnChoice applies the chosen share
 * to the game state, unlocks the matching achievement and closes the window. OnClose then reports
 * the choice number to the caller.
 */
using System;
using TMPro;
using UnityEngine;

public class MoneyShareWindow : BaseWindowSingleton<MoneyShareWindow>
{
    [SerializeField] private TextMeshProUGUI MoneyAmountText = null;
    [SerializeField] private TextMeshProUGUI Choice1Text = null;
    [SerializeField] private TextMeshProUGUI Choice2Text = null;
    [SerializeField] private TextMeshProUGUI Choice3Cred = null;

    private Action<int> callback;
    private int choice;
    private int moneyAmount;

    private const float Share1PercentageNormal = 25f;
    private const float Share1PercentageHard = 50f;

    private const float Share2PercentageNormal = 50f;
    private const float Share2PercentageHard = 85f;

    private const int Share3CredNormal = -2;
    private const int Share3CredHard = -3;

    public void Show(int moneyAmount, Action<int> callback)
    {
        this.callback = callback;
        this.moneyAmount = moneyAmount;

        // The choice is reset so that closing without picking reports 0, which changes no money
        // and no street cred.
        choice = 0;
        Open();

        MoneyAmountText.text = GameUtilities.FormatMoney(moneyAmount);

        var hardMode = GameManager.State.Difficulty == GameDifficulties.Hard;

        Choice1Text.text = string.Format(TextDatabase.Localize("MoneyShare1"), hardMode ? Share1PercentageHard : Share1PercentageNormal);
        Choice2Text.text = string.Format(TextDatabase.Localize("MoneyShare2"), hardMode ? Share2PercentageHard : Share2PercentageNormal);
        // The text for choice 3 shows the street-cred change itself, not a percentage.
        Choice3Cred.text = (hardMode ? Share3CredHard : Share3CredNormal).ToString();
    }

    public void OnChoice(int choice)
    {
        var difficulty = GameManager.State.Difficulty;
        this.choice = choice;
        switch (choice)
        {
            case 1:
                switch (difficulty)
                {
                    case GameDifficulties.Hard:
                        // The share is rounded to whole money; for 1001 on normal, 25% is 250.25,
                        // so 250 is deducted.
                        GameManager.State.Money -= Mathf.RoundToInt(moneyAmount * (Share1PercentageHard / 100f));
                        break;
                    default:
                        GameManager.State.Money -= Mathf.RoundToInt(moneyAmount * (Share1PercentageNormal / 100f));
                        break;
                }
                
                break;
            case 2:
                switch (difficulty)
                {
                    case GameDifficulties.Hard:
                        // For 1000, this deducts 850 on Hard and 500 on other difficulties.
                        GameManager.State.Money -= Mathf.RoundToInt(moneyAmount * (Share2PercentageHard / 100f));
                        break;
                    default:
                        GameManager.State.Money -= Mathf.RoundToInt(moneyAmount * (Share2PercentageNormal / 100f));
                        break;
                }

                // Only choice 2 raises street cred; choice 1 leaves the stored change as it was.
                GameManager.State.MoneyShareStreetCredChange = 1;
                
                AchievementsManager.UnlockAchievement(Achievements.RobinHood);
                break;
            case 3:
                // Choice 3 deducts no money and sets a street-cred change of -3 on Hard or -2 on
                // other difficulties.
                GameManager.State.MoneyShareStreetCredChange = (difficulty == GameDifficulties.Hard)
                    ? Share3CredHard
                    : Share3CredNormal;
                
                AchievementsManager.UnlockAchievement(Achievements.Scrooge);
                break;
        }

        Close();
    }

    protected override void OnClose()
    {
        // The callback is cleared after use, so a later close without a new Show reports nothing.
        callback?.Invoke(choice);
        callback = null;
    }
}
