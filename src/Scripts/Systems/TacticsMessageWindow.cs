/*
 * Opens a message window with the given text and runs the stored callback when the window closes.
 * The callback is invoked without a null check, so Show must be given a callback before the window
 * can close.
 */
using TMPro;
using System;

public class TacticsMessageWindow : BaseWindowSingleton<TacticsMessageWindow>
{
    [UnityEngine.SerializeField]
    private TextMeshProUGUI Text;

    private System.Action callback;

    public void Show(string message, System.Action callback)
    {
        Open();

        Text.text = message;
        this.callback = callback;
    }

    protected override void OnClose()
    {
        callback();
    }
}
