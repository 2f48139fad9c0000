/*
 * A singleton window that shows a dispatcher text message, plays its own open sound and runs an
 * optional callback once when it is closed.
 */
using System;
using TMPro;
using UnityEngine;

public class DispatchMessageWindow : BaseWindowSingleton<DispatchMessageWindow>
{
    [SerializeField] private TextMeshProUGUI Message;

    private Action closeCallback;

    public void Show(string text, Action closeCallback = null)
    {
        this.closeCallback = closeCallback;

        Message.text = text;
        Open();
    }

    protected override void PlayOpenSound()
    {
        SoundEffectManager.PlaySound("DispatcherMessage", true, true);
    }

    protected override void OnClose()
    {
        closeCallback?.Invoke();
        // Cleared after use so that a later close, with no new Show in between, does not run the
        // callback again.
        closeCallback = null;
    }
}
