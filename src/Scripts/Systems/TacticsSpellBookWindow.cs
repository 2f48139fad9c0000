/*
 * Spell-book window. Show opens it, shows the rebel points and gives each inspector-assigned item
 * a callback that records the choice and closes the window. PinPoint and Invisibility are hidden
 * in horde mode. The chosen action executes in OnClose, so closing without a choice executes
 * nothing.
 */
using UnityEngine;
using TMPro;

public class TacticsSpellBookWindow : BaseWindowSingleton<TacticsSpellBookWindow>
{
    [SerializeField]
    private SpellBookItem[] Items;
    [SerializeField]
    private TextMeshProUGUI Points;
    [SerializeField]
    private UIGroupNavigation Navigation;

    private Battle battle;

    private SpellBookItem selectedItem;

    public void Show(Battle battle)
    {
        Open();
        InputManager.CurrentMapCategory = InputMapCategories.Default;

        this.battle = battle;
        // Reset for a plain close; it is set true just before closing after a selection, which
        // picks the other close animation.
        Animator.SetBool("CloseToRight", false);

        Points.text = battle.RebelPoints.ToString();

        // Cleared on each Show so that a choice from an earlier opening is not executed again.
        selectedItem = null;
        for (int i = 0; i < Items.Length; i++)
        {
            SpellBookItem item = Items[i];
            // The lambda captures the loop-local item, so each callback records its own entry.
            item.Initialize(battle, this, () =>
            {
                selectedItem = item;
                Animator.SetBool("CloseToRight", true);
                Close();
            });

            item.gameObject.SetActive(!battle.Mission.IsHordeMode || (item.ItemType != SpellBookActions.PinPoint && item.ItemType != SpellBookActions.Invisibility));
        }

        Navigation.SetDirty();
    }

    protected override void OnClose()
    {
        if (selectedItem != null)
        {
            selectedItem.ItemType.Execute(battle);
        }
    }
}
