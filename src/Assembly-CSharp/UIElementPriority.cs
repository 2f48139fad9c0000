/// <summary>
/// Values run from None at 0 to SystemFullScreenMessage at 13, and the first nine match
/// WindowsLayers by name and number.
/// </summary>
public enum UIElementPriority
{
    None,
    Map,
    Dispatch,
    Default,
    Affairs,
    Top,
    Overlay,
    OverlayTop,
    ExtraLayer,
    ExclusiveFocusHolder,
    StoryScenes,
    PauseMenu,
    DebugOverlay,
    SystemFullScreenMessage
}
