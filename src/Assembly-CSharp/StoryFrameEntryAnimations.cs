/// <summary>
/// Entry animations with Fade as 0; None comes last at 3 rather than first.
/// </summary>
public enum StoryFrameEntryAnimations
{
    Fade,
    Vertical,
    Horizontal,
    None
}
