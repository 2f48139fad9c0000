/// <summary>
/// Layers from None 0 to ExtraLayer 8, matching the first nine UIElementPriority values by name and
/// number.
/// </summary>
public enum WindowsLayers
{
    None,
    Map,
    Dispatch,
    Default,
    Affairs,
    Top,
    Overlay,
    OverlayTop,
    ExtraLayer
}
