/*
 * Shows a localized note, plays a note-opening sound, and on close may run a one-time tutorial
 * that points at the tactics info button. The battle and callback given to Show stay stored until
 * close. OnClose passes the callback to the tutorial step and then clears it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

public class TacticsNoteWindow : BaseWindowSingleton<TacticsNoteWindow>
{
    [SerializeField] private TextMeshProUGUI Text = null;
    
    private Action callback = null;
    private Battle battle = null;

    public void Show(string noteId, Battle battle, Action callback = null)
    {
        this.callback = callback;
        this.battle = battle;
        Text.text = TextDatabase.Localize(noteId);
        Open();
    }

    protected override void PlayOpenSound()
    {
        SoundEffectManager.PlaySound("NoteOpening", true, true);
    }

    protected override void OnClose()
    {
        ShowInfoTutorial(callback);
        callback = null;
    }

    private void ShowInfoTutorial(Action callback)
    {
        // The callback runs right away, with no tutorial, when the tutorial has already been seen,
        // at the special location, without a battle or in horde mode.
        if (GameSettings.Current.Tutorial.NotesTutorial 
            || GameManager.State.Tactics.Location == RiptonMapLocations.Special
            || battle == null
            || battle.Mission.IsHordeMode)
        {
            callback?.Invoke();
            return;
        }

        TutorialMessageWindow.Instance.Show(true, false);

        // Input is limited to the tactics info action until the focused button completes. The
        // completion releases that limit, marks the tutorial as seen and saves the settings.
        InputManager.SetExclusiveActionId(InputActions.TacticsInfo);
        TutorialMessageWindow.Instance.FocusObject(battle.TacticsUI.TopPanel.TacticsInfoButton, false, true, () =>
          {
              InputManager.ReleaseExclusiveActionId();
              GameSettings.Current.Tutorial.NotesTutorial = true;
              GameSettings.Current.Save();
          });


        TutorialMessageWindow.Instance.ShowMessage(TextDatabase.Localize("Tutorial_TacticsInfo"), TutorialArrows.TopLeft, new Vector2(-709f, 473f), false);
    }
}
