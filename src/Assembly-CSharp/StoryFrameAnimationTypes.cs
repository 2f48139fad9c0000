/// <summary>
/// Frame animation kinds: None as 0, two zooms and four pan directions.
/// </summary>
public enum StoryFrameAnimationTypes
{
    None,
    ZoomIn,
    ZoomOut,
    PanLeft,
    PanRight,
    PanUp,
    PanDown
}
