/*
 * Holds the player's tactics items plus flags for the bought extra inventory and the trailer park
 * medkit. InitializeDayOne fills Items from the ShopDatabase starting sets, adjusted by
 * difficulty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Inventory
{
    public bool BoughtExtraInventory { get; set; }
    public bool GotTrailerParkMedkit { get; set; }
    /// <summary>
    /// Cop item slot cap is 6 once extra inventory is bought, otherwise 3.
    /// </summary>
    public int MaxCopItemSlots => BoughtExtraInventory ? 6 : 3;
    public List<TacticsItems> Items { get; set; } = new List<TacticsItems>();

    public void InitializeDayOne(GameDifficulties difficulty)
    {
        // Entry 0 is the base starting set for every difficulty, and entry 1 is the Easy extra
        // set.
        var data = ShopDatabase.Instance.Items[0];
        Items.AddRange(data.Items);

        // Assisted mode starts with extra items
        if (difficulty == GameDifficulties.Easy)
        {
            var extra = ShopDatabase.Instance.Items[1];
            Items.AddRange(extra.Items);
        }

        // Hard mode loses a few random items
        if (difficulty == GameDifficulties.Hard)
        {
            // Three PopRandomItem calls on the list just filled from entry 0.
            for (var i = 0; i < 3; i++)
                Items.PopRandomItem();
        }
    }
}
