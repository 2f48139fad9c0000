/*
 * A singleton window that asks a yes/no question and reports the answer through the callback when
 * the window closes. The callback gets true only when OnYes caused the close; any other close
 * reports false.
 */
using UnityEngine;
using System;
using TMPro;

public class ConfirmationWindow : BaseWindowSingleton<ConfirmationWindow>
{
    [SerializeField]
    private TextMeshProUGUI Message;

    private Action<bool> callback;
    private bool accepted;

    public void Show(string message, Action<bool> callback)
    {
        this.callback = callback;
        Message.text = message;
        accepted = false;
        Open();
    }

    public void OnYes()
    {
        accepted = true;
        Close();
    }

    protected override void OnClose()
    {
        // The callback is cleared before it is invoked, so it runs once per Show even if closing
        // happens again.
        var temp = callback;
        if (temp != null)
        {
            callback = null;
            temp(accepted);
        }
    }
}
