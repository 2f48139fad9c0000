/*
 * Asks the player to confirm an item removal involving another employee. ShowCop fills the
 * localized message with the employee's surname and portrait, resets the answer and opens the
 * window, and the Yes and No handlers record the answer and close.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OtherCopItemConfirmationWindow : BaseWindowSingleton<OtherCopItemConfirmationWindow>
{
    [SerializeField]
    private TextMeshProUGUI Text;
    [SerializeField]
    private Image Portrait;

    private bool accepted;
    private Action<bool> closeCallback;

    public void ShowCop(Employee cop, Action<bool> closeCallback)
    {
        this.closeCallback = closeCallback;
        this.Text.text = string.Format(TextDatabase.Localize("InventoryItemRemovalMessage"), cop.Surname);
        this.Portrait.sprite = cop.Portrait;
        this.accepted = false;
        base.Open();
    }

    public void OnYes()
    {
        this.accepted = true;
        base.Close();
    }

    public void OnNo()
    {
        this.accepted = false;
        base.Close();
    }

    protected override void OnClose()
    {
        if (this.closeCallback != null)
        {
            this.closeCallback(this.accepted);
            // Clearing the callback means a second close does not report the answer again.
            this.closeCallback = null;
        }
    }
}
