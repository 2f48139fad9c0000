/*
 * A yes/no prompt that can exist as its own instance at pause-menu priority; only OnYes marks
 * acceptance, so any other close reports false.
 */
using System;
using TMPro;
using UnityEngine;

public class ConfirmationWindowNonSingleton : BaseWindow
{
    [SerializeField]
    private TextMeshProUGUI Message;

    private bool accepted;
    private Action<bool> callback;

    public override UIElementPriority Priority => UIElementPriority.PauseMenu;

    public void Show(string message, Action<bool> callback)
    {
        this.callback = callback;
        this.Message.text = message;
        this.accepted = false;
        base.Open();
    }

    public void OnYes()
    {
        this.accepted = true;
        base.Close();
    }

    protected override void OnClose()
    {
        if (this.callback != null)
        {
            // Copying and clearing before the call means a callback that reopens this window keeps
            // its new callback.
            Action<bool> closeCallback = this.callback;
            this.callback = null;
            closeCallback(this.accepted);
        }
    }
}
