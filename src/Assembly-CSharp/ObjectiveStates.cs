/// <summary>
/// Three objective outcomes numbered 0 to 2, with NoteCompleted as 0.
/// </summary>
public enum ObjectiveStates
{
    NoteCompleted,
    Successful,
    Failed
}
