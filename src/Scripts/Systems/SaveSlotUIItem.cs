/*
 * Fills one save-slot row with date, time, screenshot and up to CopNames.Length cop surnames. Each
 * name is black when healthy or dead, otherwise in the injury colour, and struck through when
 * dead. One Initialize builds the row from a just-made TacticsSaveState and screenshot and stores
 * no callback. The other reads a TacticsLazyLoader header, loads its screenshot, and keeps the
 * loader and a callback so that clicking hands the loader back.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveSlotUIItem : UIListItem
{
    [SerializeField]
    private RawImage Screenshot;
    [SerializeField]
    private TextMeshProUGUI Date;
    [SerializeField]
    private TextMeshProUGUI Time;
    [SerializeField]
    private TextMeshProUGUI[] CopNames;
    [SerializeField]
    private Color InjuredColor = Color.red;


    private TacticsLazyLoader saveState;
    private Action<TacticsLazyLoader> onClick;

    public void Initialize(TacticsSaveState state, Texture2D screenshot)
    {
        Date.text = state.Time.ToShortDateString();
        Time.text = state.Time.ToLongTimeString();

        Screenshot.texture = screenshot;


        // Labels beyond the number of cops in the phase are blanked.
        for (int i = 0; i < CopNames.Length; i++)
        {
            if (i < state.Phase.Cops.Count)
            {
                CopTacticsState cop = state.Phase.Cops[i];
                CopNames[i].text = TextDatabase.Localize(cop.Id + "_SURNAME");
                // Dead cops stay black even when injured; the strikethrough marks them instead.
                CopNames[i].color = state.Phase.Cops[i].IsDead || cop.Injury == InjuryBodyParts.None ? Color.black : InjuredColor;
                CopNames[i].fontStyle = cop.IsDead ? FontStyles.Strikethrough : FontStyles.Normal;
            }
            else
            {
                CopNames[i].text = "";
            }
        }
    }

    public void Initialize(TacticsLazyLoader saveState, Action<TacticsLazyLoader> onClick)
    {
        this.saveState = saveState;
        this.onClick = onClick;

        Date.text = saveState.HeaderData.Time.ToShortDateString();
        Time.text = saveState.HeaderData.Time.ToLongTimeString();
        saveState.LoadScreenshot();
        // If no screenshot loads, the RawImage keeps whatever texture it already had, which for a
        // reused row can be an earlier slot's.
        if (saveState.Screenshot != null)
        {
            Screenshot.texture = saveState.Screenshot;
        }

        for (int i = 0; i < CopNames.Length; i++)
        {
            // Names come from the current game's cop roster while health comes from the save
            // header, both by the same index. A label is filled only where both have an entry.
            if (i < GameManager.State.Tactics.Cops.Count && i < saveState.HeaderData.NumCops)
            {
                Employee cop = GameManager.State.Tactics.Cops[i];
                CopHealthStates copData = saveState.HeaderData.Cops[i];
                CopNames[i].text = TextDatabase.Localize(cop.Id + "_SURNAME");
                CopNames[i].color = copData == CopHealthStates.Dead || copData == CopHealthStates.Healthy ? Color.black : InjuredColor;
                CopNames[i].fontStyle = copData == CopHealthStates.Dead ? FontStyles.Strikethrough : FontStyles.Normal;
            }
            else
            {
                CopNames[i].text = "";
            }
        }
    }

    protected override void OnClick()
    {
        onClick?.Invoke(saveState);
    }
}
