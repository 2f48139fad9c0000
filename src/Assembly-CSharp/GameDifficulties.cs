/// <summary>
/// Difficulty levels Easy, Normal and Hard, numbered 0 to 2.
/// </summary>
public enum GameDifficulties
{
    Easy,
    Normal,
    Hard
}
