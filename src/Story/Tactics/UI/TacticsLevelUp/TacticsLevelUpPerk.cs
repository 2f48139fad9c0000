/// <summary>
/// Perk choice that fills its icon, name and description from the action that its TacticsSkills
/// value maps to.
/// </summary>
public class TacticsLevelUpPerk : LevelUpItemBase<TacticsSkills>
{
    public override void Initialize(TacticsSkills type, System.Action callback)
    {
        base.Initialize(type, callback);

        var action = type.GetAction();

        Icon.sprite = TacticsDatabase.GetActionIcon(action);
        Title.text = action.GetName();
        Description.text = action.GetDescription();
    }
}
