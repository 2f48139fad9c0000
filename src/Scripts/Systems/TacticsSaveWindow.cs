/*
 * Save and load window for tactics. Show lists one row per stored tactics slot, reusing hidden
 * rows from a pool, and sets the save-point display and whether saving is allowed. Adding a slot
 * asks for confirmation unless save points are unlimited, then saves through the save callback,
 * appends a row and closes after one second. Clicking a row asks for confirmation and hands that
 * loader to the load callback. doingAction blocks a second request until a confirmation is
 * declined or Show runs again.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TacticsSaveWindow : BaseWindowSingleton<TacticsSaveWindow>
{
    [SerializeField]
    private Transform ItemsRoot;
    [SerializeField]
    private UIGroupNavigation Navigation;
    [SerializeField]
    private SaveSlotUIItem ItemTemplate;
    [SerializeField]
    private Button AddButton;
    [SerializeField]
    private TextMeshProUGUI SavePoints;
    [SerializeField]
    private GameObject InfinityIcon;
    [SerializeField]
    private ScrollRect Scroll;
    [SerializeField]
    private Button CloseButton;

    private List<SaveSlotUIItem> items = new List<SaveSlotUIItem>();
    private List<SaveSlotUIItem> pool = new List<SaveSlotUIItem>();

    private Func<Tuple<TacticsSaveState, Texture2D>> saveCallback;
    private Action<TacticsLazyLoader> loadCallback;

    private bool doingAction;

    public void Show(Battle battle, Func<Tuple<TacticsSaveState, Texture2D>> saveCallback, Action<TacticsLazyLoader> loadCallback)
    {
        Open();
        InputManager.CurrentMapCategory = InputMapCategories.Default;

        this.saveCallback = saveCallback;
        this.loadCallback = loadCallback;
                
        InfinityIcon.SetActive(GameManager.State.HasUnlimitedSavePoints);
        SavePoints.gameObject.SetActive(!GameManager.State.HasUnlimitedSavePoints);
        SavePoints.text = GameManager.State.Tactics.SavePoints.ToString();
        AddButton.interactable = TacticsStateManager.CanSave;
        // The add button is hidden once the mission has ended and only disabled when saving is not
        // allowed.
        AddButton.gameObject.SetActive(!battle.Mission.GameEnded);

        ClearItem();
        foreach (TacticsLazyLoader state in GameSaveManager.GameSave.TacticsSlots)
        {
            SaveSlotUIItem item = AddItem();
            item.Initialize(state, LoadState);
            // The sibling index follows list order, so the newest row sits last, at the end the
            // scroll view is moved to below.
            item.transform.SetSiblingIndex(items.Count - 1);
        }

        Navigation.SetDirty();
        // Focus goes to the add button when it is usable, otherwise to the last row; with neither,
        // nothing is selected.
        if (AddButton.interactable)
        {
            Navigation.SelectObject(AddButton.gameObject);
        }
        else if (items.Count > 0)
        {
            Navigation.SelectObject(items[items.Count - 1].gameObject);
        }

        doingAction = false;
        CloseButton.interactable = true;

        Scroll.horizontalNormalizedPosition = 1f;
    }

    public void AddSaveSlot()
    {
        // Declining clears doingAction. Accepting leaves it set, because the window closes after
        // the save.
        if (doingAction) return;

        doingAction = true;

        if (!GameManager.State.HasUnlimitedSavePoints)
        {
            BaseWindowSingleton<ConfirmationWindow>.Instance.Show(TextDatabase.Localize("TacticsSaveConfirmationMessage"), (bool accept) =>
            {
                if (accept)
                {
                    DoSave();
                    return;
                }
                doingAction = false;
            });
        }
        else
        {
            DoSave();
        }
    }

    private void DoSave()
    {
        // Disabled first so the window cannot be closed by hand during the one-second wait before
        // the automatic close.
        CloseButton.interactable = false;
        var state = saveCallback();

        SaveSlotUIItem item = AddItem();
        item.Initialize(state.Item1, state.Item2);
        item.transform.SetSiblingIndex(items.Count - 1);
        Navigation.SetDirty();

        CoroutineScheduler.Invoke(Close, 1f);
    }

    private void LoadState(TacticsLazyLoader saveState)
    {
        // Accepting calls the load callback and closes at once; declining allows another request.
        if (doingAction) return;

        doingAction = true;

        BaseWindowSingleton<ConfirmationWindow>.Instance.Show(TextDatabase.Localize("TacticsLoadConfirmationMessage"), (bool accept) =>
        {
            if (accept)
            {
                loadCallback(saveState);
                Close();
                return;
            }

            doingAction = false;
        });
    }

    /// <summary>
    /// Pooled rows are already under ItemsRoot; new rows are instantiated there.
    /// </summary>
    private SaveSlotUIItem AddItem()
    {
        SaveSlotUIItem newItem = null;
        if (pool.Count > 0)
        {
            newItem = pool.PopItem();
        }
        else
        {
            newItem = Instantiate(ItemTemplate, ItemsRoot);
        }

        newItem.gameObject.SetActive(true);
        items.Add(newItem);

        return newItem;
    }

    /// <summary>
    /// Rows are hidden and moved to the pool rather than destroyed, so a row keeps its old texts
    /// and texture until it is initialized again.
    /// </summary>
    private void ClearItem()
    {
        foreach (SaveSlotUIItem item in items)
        {
            item.gameObject.SetActive(false);
        }

        pool.AddRange(items);
        items.Clear();
    }
}
