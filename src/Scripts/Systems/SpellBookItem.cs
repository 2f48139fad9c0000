/*
 * A spell-book entry whose action is set in the inspector. Initialize stores the battle and passes
 * that Action to the base, which calls the override to fill title, description, icon and cost. The
 * entry is made interactable only if the action can be used in this battle.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SpellBookItem : SubmitButtonBase<SpellBookActions>
{
    [SerializeField]
    public SpellBookActions Action;

    [SerializeField]
    protected TextMeshProUGUI Cost;

    private Battle battle;

    public void Initialize(Battle battle, UIFocusGroup focusGroup, System.Action submitCallback)
    {
        // Must be set before the base call, because that call runs the override, which reads
        // battle.
        this.battle = battle;

        base.Initialize(Action, focusGroup, submitCallback);
    }

    /// <summary>
    /// The type argument is not read; the serialized Action field is used instead, and the
    /// description varies in horde mode.
    /// </summary>
    protected override void Initialize(SpellBookActions type)
    {
        Title.text = Action.GetTitle();
        Description.text = Action.GetDescription(battle.Mission.IsHordeMode);
        Icon.sprite = Action.GetIcon();
        Cost.text = Action.GetCost(battle).ToString();
        Interactable = Action.CanBeUsed(battle);
    }
}
