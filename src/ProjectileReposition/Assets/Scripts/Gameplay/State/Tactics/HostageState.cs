/// <summary>
/// Hostage tactics state: dead and saved flags plus animator state, on top of TacticsObjectState.
/// </summary>
public class HostageState : TacticsObjectState
{
    public bool IsDead { get; set; }
    public bool IsSaved { get; set; }

    public TacticsUnitAnimatorState AnimationState { get; set; } = new TacticsUnitAnimatorState();
}
