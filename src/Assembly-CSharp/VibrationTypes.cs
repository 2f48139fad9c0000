/// <summary>
/// Twelve vibration patterns, from BigHit at 0 to PerkUsed at 11.
/// </summary>
public enum VibrationTypes
{
    BigHit,
    MediumHit,
    SmallHit,
    LowFrequency,
    HighFrequency,
    HeartBeat,
    CarEngine,
    Stress,
    SmallHit2,
    LightNotice,
    HardNotice,
    PerkUsed
}
