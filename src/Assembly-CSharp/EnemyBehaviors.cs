/// <summary>
/// Five enemy behavior modes, with Normal as the zero default.
/// </summary>
public enum EnemyBehaviors
{
    Normal,
    Fortifying,
    Panicking,
    Civilian,
    GoesToPost
}
