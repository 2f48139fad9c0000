/// <summary>
/// Gives a mission a typed State. SaveState stores a shallow copy in the save's Mission slot.
/// LoadFromState stops coroutines, copies the saved state, restores the objectives, and only then
/// replaces State.
/// </summary>
public class BaseTacticsMissionWithState<T> : BaseTacticsMission where T : BaseTacticsMissionState, new()
{

    public T State { get; set; } = new T();

    public override void Initialize(Battle battle)
    {
        base.Initialize(battle);
    }

    public override void SaveState(TacticsSaveState state)
    {
        base.SaveState(state);
        T newState = new T();
        ReflectionUtils.ShallowCopy(State, newState);

        state.Mission = newState;
    }

    public override void LoadFromState(TacticsSaveState state)
    {
        StopAllCoroutines();

        T newState = new T();
        ReflectionUtils.ShallowCopy(state.Mission, newState);

        base.LoadFromState(state);

        State = newState;
    }
}
