/// <summary>
/// Noise kinds Generic, Loud, Quiet and Gunshot, numbered 0 to 3.
/// </summary>
public enum NoiseTypes
{
    Generic,
    Loud,
    Quiet,
    Gunshot
}
