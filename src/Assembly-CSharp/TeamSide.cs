/// <summary>
/// Two team sides, Player 0 and Enemy 1.
/// </summary>
public enum TeamSide
{
    Player,
    Enemy
}
