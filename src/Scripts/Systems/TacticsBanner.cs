/*
 * Plays turn banners. ShowTurns shows the turn-limit text or the turn number. ShowEnemyTurn shows
 * an override text or the localizer's starting ID, with either the black wave banner or the normal
 * enemy banner. Each show activates the object, marks it visible and stores a callback.
 * OnAnimationEnded hides the object and runs that callback once.
 */
using System;
using TMPro;
using UnityEngine;

public class TacticsBanner : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private TextMeshProUGUI Turns;
    [SerializeField]
    private UITextLocalizer EnemyTurnText;

    public bool IsVisible { get; private set; }

    public string EnemyTurnOverrideText { get; set; }

    private Action endCallback;

    private string enemyTurnDefaultTextId;

    public bool BlackEnemyTurnBanner { get; set; }

    public void ShowTurns(Battle battle, System.Action callback)
    {
        IsVisible = true;
        endCallback = callback;
        gameObject.SetActive(true);

        // A positive TurnsLeft means a turn limit applies, so the mission's limit text is shown;
        // otherwise the localized TacticsTurn label is followed by the turn number.
        if (battle.PhaseController.TurnsLeft > 0)
        {
            Turns.text = battle.Mission.TurnLimitText;
        }
        else
        {
            Turns.text = $"{TextDatabase.Localize("TacticsTurn")} {battle.PhaseController.TurnNumber}";
        }
        Animator.SetTrigger("ShowTurns");
    }

    public void ShowEnemyTurn(System.Action callback)
    {
        IsVisible = true;
        endCallback = callback;
        gameObject.SetActive(true);
        // The starting ID is captured on first use so it can be restored after an override text
        // has replaced it.
        if (enemyTurnDefaultTextId == null)
        {
            enemyTurnDefaultTextId = EnemyTurnText.GetID();
        }
        if (EnemyTurnOverrideText != null)
        {
            EnemyTurnText.OverrideText(EnemyTurnOverrideText);
        }
        else
        {
            EnemyTurnText.SetId(enemyTurnDefaultTextId);
        }

        if (BlackEnemyTurnBanner)
        {
            Animator.SetTrigger("ShowNewWave");
        }
        else
        {
            Animator.SetTrigger("ShowEnemy");
        }
    }

    /// <summary>
    /// Drops the pending callback; the banner still hides when its animation ends, but nothing is
    /// notified.
    /// </summary>
    public void CancelCallbacks()
    {
        endCallback = null;
    }

    private void OnAnimationEnded()
    {
        IsVisible = false;
        gameObject.SetActive(false);
        // The callback is cleared before it runs, so a show started inside it keeps its own new
        // callback.
        Action cb = endCallback;
        endCallback = null;
        cb?.Invoke();
    }
}
