/*
 * Lets the player pick a difficulty and returns it through a callback on close; closing without
 * picking passes null, which callers treat as a cancel.
 */
using System;
using UnityEngine;

public class DifficultyChoiceWindow : BaseWindowSingleton<DifficultyChoiceWindow>
{
    [SerializeField]
    private UIGroupNavigation Navigation;

    private GameDifficulties? choice;
    private Action<GameDifficulties?> callback;

    public void Show(Action<GameDifficulties?> callback)
    {
        this.callback = callback;
        this.choice = null;
        this.Open();
        // Set after Open, so the second child (index 1) starts highlighted every time the window
        // is shown.
        this.Navigation.SelectedChildIndex = 1;
    }

    public void StartAssistedMode()
    {
        this.choice = GameDifficulties.Easy;
        this.Close();
    }

    public void StartNormalMode()
    {
        this.choice = GameDifficulties.Normal;
        this.Close();
    }

    public void StartHardMode()
    {
        this.choice = GameDifficulties.Hard;
        this.Close();
    }

    protected override void OnClose()
    {
        this.callback(this.choice);
    }
}
