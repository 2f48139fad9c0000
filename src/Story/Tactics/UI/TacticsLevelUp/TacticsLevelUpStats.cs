/// <summary>
/// Stat choice titled "+1 " plus the characteristic's title, with its description and icon.
/// </summary>
public class TacticsLevelUpStats : LevelUpItemBase<Characteristics>
{
    public override void Initialize(Characteristics type, System.Action callback)
    {
        base.Initialize(type, callback);

        Title.text = "+1 " + type.GetTitle();
        Description.text = type.GetDescription();
        Icon.sprite = type.GetIcon();
    }
}
