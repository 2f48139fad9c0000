/// <summary>
/// Callback contract for objects that respond when the graphics quality changes.
/// </summary>
public interface IGraphicsQualityListener
{
    void OnGraphicsQualityChanged();
}
